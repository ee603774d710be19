/*
 * Observable list of playback roots that raises change events when roots are added or removed.
 */
using System.Collections.ObjectModel;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    public class PlaybackRootCollection : ObservableCollection<PlaybackRoot>
    {
    }
}
