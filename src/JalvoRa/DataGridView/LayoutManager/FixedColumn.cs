using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace JalvoRa.DataGridView.LayoutManager
{
	/// <summary>
	/// Layout column with a fixed pixel width, stored in the attached Width property. It cannot be
	/// constructed and is used only through its static helpers.
	/// </summary>
	public class FixedColumn : LayoutColumn
	{
		/// <summary>
		/// An attached property, so the width can be set on any GridViewColumn from XAML or code.
		/// </summary>
		public static readonly DependencyProperty WidthProperty =
					DependencyProperty.RegisterAttached("Width", typeof(double),
							  typeof(FixedColumn));
		public static double GetWidth(DependencyObject obj)
		{
			return (double)obj.GetValue(WidthProperty);
		}

		public static void SetWidth(DependencyObject obj, double width)
		{
			obj.SetValue(WidthProperty, width);
		}

		/// <summary>
		/// The constructor is private because every member is static.
		/// </summary>
		private FixedColumn()
		{

		}

		/// <summary>
		/// A column counts as fixed only when GetFixedWidth returns a value. A null column is never
		/// fixed.
		/// </summary>
		public static bool IsFixedColumn(GridViewColumn column)
		{
			if (column == null)
			{
				return false;
			}

			return FixedColumn.GetFixedWidth(column).HasValue;
		}
		/// <summary>
		/// Gets whether a column is a fixed column.
		/// </summary>
		/// <param name="column">The column to check.</param>
		/// <returns>The fixed width if the column is fixed,
		/// or null if the column width is auto adjusted.</returns>
		public static Nullable<double> GetFixedWidth(GridViewColumn column)
		{
			return GetColumnWidth(column, WidthProperty);
		}

		/// <summary>
		/// Returns the same column so calls can be chained while columns are being built.
		/// </summary>
		public static GridViewColumn ApplyWidth(GridViewColumn gridViewColumn, double width)
		{
			SetWidth(gridViewColumn, width);
			return gridViewColumn;
		}

	}
}
