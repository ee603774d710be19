// Stands in for Hardcodet.NotifyIcon.Wpf (namespace Hardcodet.Wpf.TaskbarNotification), which no
// registry serves: its TaskbarIcon, with the members the project uses, passed on to an icon of the
// served H.NotifyIcon.Wpf.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using H.NotifyIcon.Core;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// The icon shown beside a balloon tip.
    /// </summary>
    public enum BalloonIcon
    {
        Info,
        Error
    }

    /// <summary>
    /// A notification-area icon with a tooltip, a context menu and a popup, created when the
    /// element is loaded.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private readonly H.NotifyIcon.TaskbarIcon icon = new H.NotifyIcon.TaskbarIcon();

        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
            "IconSource", typeof(ImageSource), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).icon.IconSource = (ImageSource)e.NewValue));

        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
            "ToolTipText", typeof(string), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).icon.ToolTipText = (string)e.NewValue));

        public static readonly DependencyProperty TrayPopupProperty = DependencyProperty.Register(
            "TrayPopup", typeof(UIElement), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).icon.TrayPopup = (UIElement)e.NewValue));

        public static readonly RoutedEvent TrayPopupOpenEvent = EventManager.RegisterRoutedEvent(
            "TrayPopupOpen", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public static readonly RoutedEvent TrayContextMenuOpenEvent = EventManager.RegisterRoutedEvent(
            "TrayContextMenuOpen", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public TaskbarIcon()
        {
            icon.TrayPopupOpen += (sender, e) => RaiseEvent(new RoutedEventArgs(TrayPopupOpenEvent, this));
            icon.TrayContextMenuOpen += (sender, e) => RaiseEvent(new RoutedEventArgs(TrayContextMenuOpenEvent, this));
            Loaded += (sender, e) =>
            {
                icon.ContextMenu = ContextMenu;
                icon.ForceCreate(false);
            };
        }

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        public UIElement TrayPopup
        {
            get { return (UIElement)GetValue(TrayPopupProperty); }
            set { SetValue(TrayPopupProperty, value); }
        }

        public event RoutedEventHandler TrayPopupOpen
        {
            add { AddHandler(TrayPopupOpenEvent, value); }
            remove { RemoveHandler(TrayPopupOpenEvent, value); }
        }

        public event RoutedEventHandler TrayContextMenuOpen
        {
            add { AddHandler(TrayContextMenuOpenEvent, value); }
            remove { RemoveHandler(TrayContextMenuOpenEvent, value); }
        }

        /// <summary>
        /// Shows a balloon tip with a title, a message and one of the standard icons.
        /// </summary>
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            icon.ShowNotification(title, message, symbol == BalloonIcon.Error ? NotificationIcon.Error : NotificationIcon.Info);
        }

        /// <summary>
        /// Removes the icon from the notification area.
        /// </summary>
        public void Dispose()
        {
            icon.Dispose();
        }
    }
}
