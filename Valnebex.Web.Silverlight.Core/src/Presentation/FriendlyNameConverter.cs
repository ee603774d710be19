/*
 * Turns a bound enum value into display text by looking up the enum field whose name matches the
 * value's ToString() and reading that field's FriendlyName attribute; a value with no matching
 * field or attribute is shown as its ToString() text.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using Valnebex.Web.Silverlight.Core.DomainModel.Alarms;

namespace Valnebex.Web.Silverlight.Core.Presentation
{
    /// <summary>
    /// Shows an enum value by the text of its FriendlyName attribute; a value without one shows its name.
    /// </summary>
    public class FriendlyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A combined or undefined value has no single field of that name (an undefined 5
            // prints "5"), so field is null and the raw text is shown.
            FieldInfo field = value.GetType().GetField(value.ToString());
            FriendlyNameAttribute friendlyName = field == null ? null : (FriendlyNameAttribute)Attribute.GetCustomAttribute(field, typeof(FriendlyNameAttribute));
            return friendlyName != null ? friendlyName.Name : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
