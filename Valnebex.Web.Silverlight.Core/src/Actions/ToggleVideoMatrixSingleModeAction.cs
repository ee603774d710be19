/*
 * Switches the nearest enclosing VideoMatrix between single view and its previous layout.
 */
using System.Windows;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Controls;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.Interactivity;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    public class ToggleVideoMatrixSingleModeAction : TriggerAction<FrameworkElement>
    {
        protected override void Invoke(object parameter)
        {
            VideoMatrix matrix = VisualHelpers.FindVideoMatrix(AssociatedObject);
            if (matrix == null)
            {
                return;
            }

            // A size of 1 counts as single mode, so a matrix at size 4 goes to 1, and a matrix at
            // 1 goes back to whatever PreviousSize holds.
            if (matrix.Size == 1)
            {
                matrix.Size = matrix.PreviousSize;
            }
            else
            {
                matrix.Size = 1;
            }
        }
    }
}
