/*
 * Named root node of the playback tree. It owns a site collection created together with the root;
 * callers can change the contents of that collection, but the collection object itself cannot be
 * replaced.
 */
using Valnebex.Web.Silverlight.Core.Localization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    public class PlaybackRoot : NotifyPropertyChangedBase
    {
        private string _name;
        private PlaybackSiteCollection _playbackTreeSites = new PlaybackSiteCollection();

        public PlaybackSiteCollection PlaybackSites
        {
            get { return _playbackTreeSites; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }
    }
}
