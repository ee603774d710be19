/*
 * Clears the current error on the active master view model, and does nothing when no master view
 * model is set.
 */
using System.Windows;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.Interactivity;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    public class ClearErrorAction : TriggerAction<FrameworkElement>
    {

        protected override void Invoke(object parameter)
        {
            // The master view model is read at invoke time, so the error is cleared on whichever
            // screen is current.
            MasterViewModel mvm = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            if (mvm != null)
            {
                mvm.RemoveError();
            }
        }
    }
}
