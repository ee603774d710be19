/*
 * Opens a ContextMenu on right click, building it on each click by passing the element's
 * DataContext through MenuConverter. The right-button press is swallowed. On release, the menu is
 * shown at the pointer only when AllowMenu is true, a converter is set and the converter returns a
 * ContextMenu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Valnebex.Web.Silverlight.Core.Interactivity;

namespace Valnebex.Web.Silverlight.Core.Behaviors
{
    public class ContextMenuBehavior : Behavior<FrameworkElement>
    {
        private static readonly System.Type s_ThisType = typeof(ContextMenuBehavior);

        /// <summary>
        /// These are registered as ordinary properties of the behavior, not attached ones, so they
        /// are set on the behavior instance. The defaults of null and false keep the menu from
        /// opening until both are configured.
        /// </summary>
        public static readonly DependencyProperty MenuConverterProperty =
        DependencyProperty.Register("MenuConverter", typeof(IValueConverter), s_ThisType, new PropertyMetadata(null));

        public static readonly DependencyProperty AllowMenuProperty =
        DependencyProperty.Register("AllowMenu", typeof(bool), s_ThisType, new PropertyMetadata(false));

        public IValueConverter MenuConverter
        {
            get { return (IValueConverter)GetValue(MenuConverterProperty); }
            set
            {
                SetValue(MenuConverterProperty, value);
            }
        }

        public bool AllowMenu
        {
            get
            {
                return (bool)GetValue(AllowMenuProperty);
            }

            set
            {
                SetValue(AllowMenuProperty, value);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseRightButtonDown += OnAssociatedMouseRightButtonDown;
            AssociatedObject.MouseRightButtonUp += OnAssociatedMouseRightButtonUp;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseRightButtonDown -= OnAssociatedMouseRightButtonDown;
            AssociatedObject.MouseRightButtonUp -= OnAssociatedMouseRightButtonUp;
            base.OnDetaching();
        }

        public void OnAssociatedMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press as handled lets Silverlight raise MouseRightButtonUp for the
            // element instead of showing its own right-click menu.
            e.Handled = true;
        }

        private void OnAssociatedMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!AllowMenu)
            {
                return;
            }

            if (MenuConverter == null)
            {
                return;
            }
            // The converter receives only the DataContext, with ContextMenu as the target type and
            // null parameter and culture. Any result that is not a ContextMenu ends the handler
            // without a menu.
            ContextMenu menu = MenuConverter.Convert(AssociatedObject.DataContext, typeof(ContextMenu), null, null) as ContextMenu;
            if (menu == null)
            {
                return;
            }
            // GetPosition(null) gives the pointer relative to the root visual, and these
            // coordinates become the menu's offsets.
            menu.HorizontalOffset = e.GetPosition(null).X;
            menu.VerticalOffset = e.GetPosition(null).Y;
            menu.IsOpen = true;
        }


        private static void OnMenuChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

        }

        private static void OnAllowMenuChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
