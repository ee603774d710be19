/*
 * Defines what a drop target implements: toggling its highlight, tracking the cursor over the
 * control during a drag, and handling the drop.
 */
using System.Windows;
using Valnebex.Web.Silverlight.Core.DomainModel;

namespace Valnebex.Web.Silverlight.Core.Behaviors
{
    public interface IDropHighlight
    {
        void DoHighlight(bool makeHighlight);
        void SendMousePositionAccordingToContol(Point cursorCoordinates, DragEventArgs args);
        void DropExecute(object sender, DragDropEndEventArgs e);
    }
}
