namespace JalvoRa.DataGridView
{
    /// <summary>
    /// What actions can be performed on columns within a WPF datagrid.
    /// </summary>
    public enum ColumnStateChangeAction
    {
        /// <summary>
        /// The column is switched on.
        /// </summary>
        Enabled,
        /// <summary>
        /// The column is switched off.
        /// </summary>
        Disabled
    }
}
