/*
 * Marks a live camera type that uses the live video template and the PTZ controller template, and
 * is flagged as drag-and-drop capable.
 */
using Valnebex.Web.Silverlight.Core.Behaviors;
using Valnebex.Web.Silverlight.Core.Presentation;
using Valnebex.Web.Silverlight.Core.DomainModel.PTZ;
using Valnebex.Web.Silverlight.Core.DomainModel.Video;

namespace Valnebex.Web.Silverlight.Core.DomainModel.LiveTree
{
    [DataTemplate("LiveVideoTemplate")]
    [ControllerDataTemplate("PtzControllerTemplate")]
    [CanDragDropDevice(true)]
    public class LivePtzCamera : LiveCamera
    {
    }
}
