/*
 * Folds the values of a WPF multi-binding into one Boolean: it returns true at the first value
 * that reads as true, and false when none does.
 */
namespace CommonWPF
{
    #region Using Directives

    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    #endregion

    /// <summary>
    /// a multi value converter that returns true when any input evaluates to true
    /// </summary>
    public sealed class OrConverter : IMultiValueConverter
    {
        #region ValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any target type other than bool throws instead of converting.
            if (targetType != typeof (bool))
                throw new ArgumentOutOfRangeException("targetType", "NotConverter can only convert to Boolean");

            foreach (object o in values)
            {
                // Each value starts as false, so nulls and values that are neither bool nor string
                // never make the result true, and an empty array gives false. A string counts only
                // when bool.Parse reads it as true.
                bool state = false;
                if (o == null)
                    state = false;
                if (o is bool)
                    state = (bool) o;
                if (o is string) state = !string.IsNullOrEmpty((string) o) && bool.Parse((string) o);

                if (state)
                    return true;
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
