/*
 * Binding converter that negates a bool in both directions; the unboxing cast throws on null or
 * non-bool values.
 */
using System.Globalization;

namespace Zentatec;

public class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
}
