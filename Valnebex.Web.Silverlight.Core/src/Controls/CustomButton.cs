using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    /// <summary>
    /// CustomButton removes events (MouseLeftButtonDown and MouseLeftButtonUp) 
    /// Handled flag which prevents wpf ListBox or ListView 
    /// from forcing focus to this control (from scrolling etc.)
    /// </summary>
    public class CustomButton : Button
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // This is reset after the base call because Button sets Handled there, so the press
            // keeps bubbling to the containing list.
            e.Handled = false;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Same as the press: cleared after base so the release also reaches the list.
            e.Handled = false;
        }
    }
}
