/*
 * Observable list of playback sites that serializes under a Sites root element with no namespace.
 */
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace Valnebex.Web.Silverlight.Core.DomainModel
{
    [XmlRoot("Sites", Namespace= "")]
    public class PlaybackSiteCollection : ObservableCollection<PlaybackSite>
    {
    }
}
