using System.Windows;
using System.Windows.Media;

namespace Valnebex.Web.Silverlight.Core
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The nearest element of type T above this one in the visual tree, or null.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return (T)parent;
        }
    }
}
