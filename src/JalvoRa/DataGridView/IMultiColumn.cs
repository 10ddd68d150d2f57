using System.Windows.Controls;

namespace JalvoRa.DataGridView
{
    /// <summary>
    /// A DataGridViewColumn implementing this interface offers control over a variable number of columns.
    /// </summary>
    public interface IMultiColumn
    {
        /// <summary>
        /// Sub-columns this column controls; their number can vary.
        /// </summary>
        GridViewColumnCollection SubColumns { get; set; }
    }
}
