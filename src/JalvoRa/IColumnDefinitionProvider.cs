using System.Collections.Generic;
using JalvoRa.DataGridView;
using JalvoRa;

namespace JalvoRa
{
    /// <summary>
    /// Implemented by classes that wish to control the state of their own columns.
    /// </summary>
    public interface IColumnDefinitionProvider
    {
        /// <summary>
        /// The provider's own column definitions, which it controls the state of.
        /// </summary>
        IList<DataGridColumnDefinition> ColumnDefs { get; }
        /// <summary>
        /// Builds a definition for the given column id, with headerName as the header text.
        /// </summary>
        DataGridColumnDefinition CreateColumnDef(string columnId, string headerName);
    }

}
