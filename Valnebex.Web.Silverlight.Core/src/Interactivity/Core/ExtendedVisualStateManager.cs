using System.Windows;

namespace Valnebex.Web.Silverlight.Core.Interactivity.Core
{
    /// <summary>
    /// Visual state manager of the controls here; GoToElementState moves an element that has no
    /// control template of its own (its state groups sit on the element itself).
    /// </summary>
    public class ExtendedVisualStateManager : VisualStateManager
    {
    }
}
