/*
 * Converts a bound Color into a new SolidColorBrush for WPF bindings, one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace CommonWPF.Visuals
{
    [ValueConversion(typeof(Color), typeof(SolidColorBrush))]
    class ColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the value is null or is not a Color.
            Color color = (Color)value;
            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Reverse conversion just returns null.
            return null;
        }
    }
}
