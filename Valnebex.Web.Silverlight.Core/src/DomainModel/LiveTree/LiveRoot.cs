/*
 * A named top node of the live tree that owns a LiveSiteCollection with no setter. Name notifies
 * on every set and starts null, unlike the empty-string defaults elsewhere.
 */
namespace Valnebex.Web.Silverlight.Core.DomainModel.LiveTree
{
    public class LiveRoot : NotifyPropertyChangedBase
    {
        public LiveSiteCollection LiveTreeSites 
        {
            get
            {
                return _liveTreeSites;
            }
        }

        public string Name 
        { 
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged( "Name" );
            }
            
        }
        private LiveSiteCollection _liveTreeSites = new LiveSiteCollection();
        private string _name;
    }
}
