/*
 * Converter contract that combines several source values into one target value. ConvertBack splits
 * one value into an array with one entry per target type.
 */
using System;

namespace Valnebex.Web.Silverlight.Core.MultiBinding
{
    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture);
    }
}
