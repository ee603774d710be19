/*
 * Observable list of playback devices that serializes under a PlaybackDevices root element with no
 * XML namespace.
 */
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    [XmlRoot("PlaybackDevices", Namespace = "")]
    public class PlaybackDeviceCollection : ObservableCollection<PlaybackDevice>
    {
    }
}
