/*
 * Negates a value for WPF bindings whose target is bool. Convert maps null to true, a bool to its
 * negation, and a string to the negation of Boolean.Parse, with empty text counting as false.
 * ConvertBack negates a bool and throws for any other value; both throw
 * ArgumentOutOfRangeException for a non-bool target type.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace CommonWPF
{
    public sealed class NotConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        Object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(System.Boolean))
                throw new ArgumentOutOfRangeException("targetType", "NotConverter can only convert to Boolean");

            bool val = false;
            if (value == null) val = true;
            if (value is bool) val = !(bool)value;
            // "True" gives false and "" gives true, while text that is not a boolean throws
            // FormatException. Values of other types skip all three tests and return false.
            if (value is string) val = !(!String.IsNullOrEmpty((string)value) && Boolean.Parse((String)value));

            return val;
        }

        Object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is bool))
                throw new ArgumentOutOfRangeException("value", "NotConverter can only convert from Boolean");

            if (targetType == typeof(System.Boolean)) return !(bool)value;
            throw new ArgumentOutOfRangeException("targetType", "NotConverter can only convert to Boolean");
        }

        #endregion
    }
}
