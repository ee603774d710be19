/*
 * An observable list of Group objects whose XML root element is named ClusterCollection, with no
 * namespace.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Groups
{
    [XmlRoot("ClusterCollection", Namespace = "")]
    public class GroupsCollection : ObservableCollection< Group >
    {
    }
}
