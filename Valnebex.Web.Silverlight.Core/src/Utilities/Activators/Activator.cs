using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;

namespace Valnebex.Web.Silverlight.Core.Utilities.Activators
{
    /// <summary>
    /// An abstract base class for activators
    /// </summary>
    public abstract class Activator
    {
        /// <summary>
        /// Defines the delegate for events raised when acivation is complete
        /// </summary>
        public delegate void ActivatedEventHandler(bool bResult);

        /// <summary>
        /// Event raised when activation is complete
        /// </summary>
        public event ActivatedEventHandler Activated;

        /// <summary>
        /// Raises the Activated event 
        /// </summary>
        protected void RaiseActivated(bool bResult)
        {
            if (Activated != null)
                Activated(bResult);
        }

        /// <summary>
        /// Arranges the activation of the activator
        /// </summary>
        public abstract void Activate();

        /// <summary>
        /// Adds an operation to the MasterViewModel
        /// </summary>
        /// <param name="sDescription">Description</param>
        protected void AddOperation(string sDescription)
        {
            // When no master view is current, operations and errors are silently dropped.
            MasterViewModel model = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            if (model != null)
            {
                model.AddOperation(this, sDescription);
            }
        }

        /// <summary>
        /// Removes an operation from the MasterViewModel
        /// </summary>
        protected void RemoveOperation()
        {
            MasterViewModel model = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            if (model != null)
            {
                model.RemoveOperation(this);
            }
        }

        /// <summary>
        /// Adds an error to the MasterViewModel
        /// </summary>
        /// <param name="sDescription">Description</param>
        protected void AddError(string sDescription)
        {
            MasterViewModel model = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
            if (model != null)
            {
                model.AddError(sDescription);
            }
        }
    }
}
