/*
 * Switches one live camera tile to playback. It finds the VideoMatrix that contains the button,
 * takes the LiveCamera from the button's data context and asks the matrix to activate playback for
 * it. If either the matrix or the camera is missing, the click does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Controls;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    /// <summary>
    ///     This action allow activate the machinery to change from live to playback for one camera
    /// </summary>
    /// <seealso cref="System.Windows.Interactivity.TriggerAction"/>
    public class ActivatePlaybackForLiveDeviceAction: TriggerAction<Button>
    {
        #region Protected Methods

        protected override void Invoke(object parameter)
        {
            // The search starts from the button itself, so only a matrix reachable from the
            // button's place in the visual tree is found.
            VideoMatrix videoMatrix = VisualHelpers.FindVideoMatrix(this.AssociatedObject);
            if (videoMatrix == null)
            {
                return;
            }


            // Any other data context, such as a playback item, is silently ignored.
            LiveCamera liveCamera = this.AssociatedObject.DataContext as LiveCamera;
            if (liveCamera == null)
            {
                return;
            }

            videoMatrix.ActivatePlaybackForLiveDevice(liveCamera);
        }
        #endregion
    }
}
