/*
 * Gives derived column layout types a helper for reading a width-like dependency property from a
 * GridView column. Only a locally set double value counts as a width; anything else reads as no
 * width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JalvoRa.DataGridView.LayoutManager {
    /// <summary>
    /// An abstract class for storing column widths.
    /// </summary>
    public abstract class LayoutColumn {

        #region Protected and Public Helpers

        #region GetColumnWidth
        protected static double? GetColumnWidth(GridViewColumn column, DependencyProperty dp) {
            if (column == null)
                throw new ArgumentNullException("LayoutColumn: GridViewColumn is null");

            // ReadLocalValue ignores styles and inherited values and returns
            // DependencyProperty.UnsetValue when nothing is set locally, and that, like a binding
            // expression, is not a double, so the result is null.
            object retVal = column.ReadLocalValue(dp);
            if (retVal != null && retVal.GetType() == typeof(double))
                return (double)retVal;

            return null;
        }
        #endregion GetColumnWidth

        #endregion Protected and Public Helpers

    }  //  public abstract class LayoutColumn {

}  //  namespace JalvoRa.DataGridView.LayoutManager {
