/*
 * An observable list of LiveSite objects whose XML root element is named Sites, with no namespace.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.LiveTree
{
    [XmlRoot( "Sites", Namespace = "" )]
    public class LiveSiteCollection : ObservableCollection< LiveSite >
    {
    }
}
