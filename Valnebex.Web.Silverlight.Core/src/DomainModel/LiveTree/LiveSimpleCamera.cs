/*
 * Marks a live camera type that uses the live video template and the simple controller template,
 * and is flagged as drag-and-drop capable.
 */
using Valnebex.Web.Silverlight.Core.Behaviors;
using Valnebex.Web.Silverlight.Core.Presentation;

namespace Valnebex.Web.Silverlight.Core.DomainModel.LiveTree
{
    [DataTemplate("LiveVideoTemplate")]
    [ControllerDataTemplate("SimpleControllerTemplate")]
    [CanDragDropDevice(true)]
    public class LiveSimpleCamera : LiveCamera
    {
    }
}
