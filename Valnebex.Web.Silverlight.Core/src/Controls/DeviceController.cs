/*
 * Keeps one selected device of any type as a bindable dependency property, so derived controls can
 * read it when they act on that device. The change callback does nothing, and the value stays null
 * until it is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    public class DeviceController : ContentControl
    {
        public object SelectedDevice
        {
            get
            {
                return GetValue(SelectedDeviceProperty);
            }
            set
            {
                SetValue(SelectedDeviceProperty, value);
            }
        }

        private static void SelectedDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        
        #region Static Properties

        /// <summary>
        /// This is declared before SelectedDeviceProperty because static initializers run in text
        /// order. If it were moved below, the owner type passed to Register would still be null.
        /// </summary>
        private static System.Type s_thisType = typeof(DeviceController);

        // Using a DependencyProperty as the backing store for SelectedDevice.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedDeviceProperty =
            DependencyProperty.Register("SelectedDevice", typeof(object), s_thisType, new PropertyMetadata(new PropertyChangedCallback(SelectedDeviceChanged)));
        #endregion
    }
}
