/*
 * Closes the context menu that hosts the clicked menu item, then hands the item's data context and
 * its SecondsBack offset to QuickPlaybackActivator. The activator adds a playback camera to the
 * application's video matrix.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.Actions;

namespace Valnebex.Web.Silverlight.Core.Actions
{
   // Summary:
    //      This class implemente an action that allows activate quick playback and change current video matrix item
    public class ActivateMenuQuickPlaybackAction : TriggerAction<MenuItem>
    {
        /// <summary>
        /// This is a plain property, not a dependency property, so it defaults to 0 and can only be
        /// set as a fixed value in markup. At 0, playback starts at the camera's last frame time,
        /// or at the current time.
        /// </summary>
        public int SecondsBack { get; set; }

        #region Protected Overriden Methods

        protected override void Invoke(object parameter)
        {
            // close the context menu
            ContextMenu contextMenu = this.AssociatedObject.Parent as ContextMenu;
            // Parent is a ContextMenu only when the item sits directly in one; otherwise no menu
            // is closed and activation still runs.
            if (contextMenu != null)
            {
                contextMenu.IsOpen = false;
            }

            QuickPlaybackActivator activator = new QuickPlaybackActivator();
            activator.Activate(this.SecondsBack, this.AssociatedObject.DataContext, this.AssociatedObject);
        }

        #endregion
    }
}
