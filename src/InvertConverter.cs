/*
 * Negates a boolean for data binding in both directions. A null or non-bool value makes the
 * unboxing cast throw.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DaltaRen
{
    public class InvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
