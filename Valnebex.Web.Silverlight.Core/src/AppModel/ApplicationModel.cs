/*
 * Holds the current master view model, which the actions reach through ApplicationDataManager to
 * report operations and errors.
 */
using System.ComponentModel;
using Valnebex.Web.Silverlight.Core.Data;

namespace Valnebex.Web.Silverlight.Core.AppModel
{
    public class ApplicationModel : NotifyPropertyChangedBase
    {
        private MasterViewModel _currentMasterViewModel;

        public MasterViewModel CurrentMasterViewModel
        {
            get
            {
                return _currentMasterViewModel;
            }
            set
            {
                // Raises the change notification on every assignment, even when the same model is
                // set again.
                _currentMasterViewModel = value;
                OnPropertyChanged("CurrentMasterViewModel");
            }
        }
    }
}
