using System;
using System.Globalization;
using System.Windows.Data;

namespace Valnebex.Web.Silverlight.Core.Behaviors
{
    /// <summary>
    /// This converter reads the value from CanDragDropDeviceAttribute in order to return true or false whether the device can be draged and dropped
    /// </summary>
    public class CanDragDropConverter : IValueConverter
    {
        /// <summary>
        /// The value must be non-null, because its runtime type is inspected. Types without
        /// CanDragDropDeviceAttribute report false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool retVal = false;

            var canDragDropAttribute = (CanDragDropDeviceAttribute)System.Attribute.GetCustomAttribute(value.GetType(), typeof(CanDragDropDeviceAttribute));
            if (canDragDropAttribute != null)
            {
                retVal = canDragDropAttribute.CanDragDrop;
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
