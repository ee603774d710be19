/*
 * Observable list of TxSite items that serializes under a TxSites root element with no namespace.
 */
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    [XmlRoot("TxSites", Namespace = "")]
    public class TxSiteCollection : ObservableCollection<TxSite>
    {
    }
}
