using System;
using System.Windows;
using System.Windows.Data;

namespace CommonWPF
{
    public sealed class VisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// true, or any value that is neither null nor an empty string, gives Visible; false, null
        /// and "" give Collapsed.
        /// </summary>
        Object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool visible = value is bool ? (bool)value : value != null && !(value is string && ((string)value).Length == 0);
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        Object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
