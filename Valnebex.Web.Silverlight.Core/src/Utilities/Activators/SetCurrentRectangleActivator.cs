/*
 * Selects rectangle RequestedCurrentRectangle in the "_videoMatrix" video matrix, then reports
 * success.
 */
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.Controls;
using System.Windows;

namespace Valnebex.Web.Silverlight.Core.Utilities.Activators
{
    public class SetCurrentRectangleActivator : Activator
    {
        public int RequestedCurrentRectangle { get; set; }

        public override void Activate()
        {
            var videoMatrix = VisualHelpers.FindElementByName(Application.Current.RootVisual as FrameworkElement, "_videoMatrix") as VideoMatrix;
            if (videoMatrix != null)
            {
                videoMatrix.SetCurrentRectangle(RequestedCurrentRectangle);
            }
            // Success is reported even when no matrix was found and nothing changed.
            RaiseActivated(true);
        }
    }
}
