/*
 * Converts a column collection and a parent width into that width, and as a side effect sets the
 * Width of each enabled, non-fixed column. The width left after the fixed or disabled columns is
 * split evenly among those columns.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using CommonWPF;

namespace JalvoRa.DataGridView
{
    class SubColumnUniformWidthSizeConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double parentActualWidth;
            // values[0] must be a GridViewColumnCollection and values[1] must parse as a number;
            // otherwise the converter returns 0.0 and resizes nothing.
            if (values != null && values[0] != null && double.TryParse(values[1].ToString(), out parentActualWidth) ) {

                double remainingWidth = 0;
                int enabledColumnCount = 0;
                foreach (DataGridViewColumn column in ((GridViewColumnCollection)values[0]))
                {
                    if (!LayoutManager.FixedColumn.IsFixedColumn(column) && column.IsEnabled)
                    {
                        enabledColumnCount++;
                    }
                    else
                    {
                        remainingWidth += column.ActualWidth;						
					}
				}

				// For example, a parent width of 500 with 100 used by fixed columns and 4 flexible
				// columns gives each flexible column 100.
				double width = parentActualWidth - remainingWidth;
				// With no flexible columns the quotient is infinite or NaN, but no column is
				// assigned it.
				double value = width / enabledColumnCount;
                foreach (DataGridViewColumn column in ((GridViewColumnCollection)values[0]))
                {
                    if (!LayoutManager.FixedColumn.IsFixedColumn(column) && column.IsEnabled)
                    {
						// The 0.1 floor keeps widths positive when fixed columns already exceed
						// the parent width.
						column.Width = Math.Max(0.1, value);
                    }
                }
				
				// This returns the parent width unchanged; the cast requires values[1] to be a
				// boxed double.
				return (double)values[1];
            }

            return 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
