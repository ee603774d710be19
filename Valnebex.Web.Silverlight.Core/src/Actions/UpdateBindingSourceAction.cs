/*
 * Finds the element named ElementName by walking up the visual tree from the associated element,
 * then pushes that TextBox's or PasswordBox's value into its binding source.
 */
using System.Windows;
using System.Windows.Media;
using Valnebex.Web.Silverlight.Core.Interactivity;
using System.Windows.Controls;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    public class UpdateBindingSourceAction : TriggerAction<FrameworkElement>
    {
        public string ElementName { get; set; }

        protected override void Invoke(object parameter)
        {
            DependencyObject element = AssociatedObject;
            // The loop moves to the parent before testing, so the associated element itself is
            // never matched by name. Each ancestor is checked by its own Name first and then
            // through FindName in its name scope.
            while ((element = VisualTreeHelper.GetParent(element)) != null)
            {
                var frameworkElement = element as FrameworkElement;
                if (frameworkElement != null)
                {
                    if (frameworkElement.Name == ElementName)
                    {
                        UpdateBindingSource(frameworkElement);
                        return;
                    }

                    object obj = frameworkElement.FindName(ElementName);
                    if (obj != null)
                    {
                        frameworkElement = obj as FrameworkElement;
                        if (frameworkElement != null)
                        {
                            UpdateBindingSource(frameworkElement);
                        }
                        // The first FindName hit ends the search, even when it is not a
                        // FrameworkElement.
                        return;
                    }                  
                }
            }
        }

        private void UpdateBindingSource(FrameworkElement element)
        {
            // Only TextBox text and PasswordBox password are pushed; any other element type is
            // left alone.
            if (element is TextBox)
            {
                TextBox textBox = (TextBox)element;
                textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
            else if (element is PasswordBox)
            {
                PasswordBox passwordBox = (PasswordBox)element;
                passwordBox.GetBindingExpression(PasswordBox.PasswordProperty).UpdateSource();
            }
        }
    }
}
