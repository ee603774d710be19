using System.Xml.Serialization;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;

namespace Valnebex.Web.Silverlight.Core.Services.ServiceModel
{
}
