/*
 * A DataTable that reports a batch of appended rows as one RowsAdded event: StartAddingRows
 * records the row count, and DoneAddingRows measures growth against it.
 */
using System.Data;

using System;
namespace Common.data
{
    public class DataTableEx : DataTable 
    {
        public event EventHandler<RowsAddedEventArgs> RowsAdded;
        private int _lastRowCount;
        public DataTableEx() : base() { }

        public DataTableEx(string tableName)
            : base(tableName) { }

        public DataTableEx(string tableName, string tableNamespace)
            : base(tableName, tableNamespace) { }

        /// <summary>
        /// Must run before the batch, because the count saved here is the baseline DoneAddingRows
        /// compares against.
        /// </summary>
        public void StartAddingRows()
        {
            if (this.Rows != null)
            {
                _lastRowCount = this.Rows.Count;
            }
            else
            {
                _lastRowCount = 0;
            }
        }

        public void DoneAddingRows()
        {
            int rowCount = 0;
            if (this.Rows != null)
            {
                rowCount = this.Rows.Count;
            }
            int startIndex = _lastRowCount;
            int count = 0;
            // Only growth counts: 10 rows before and 14 after gives StartIndex 10 and Count 4,
            // while an unchanged or smaller table raises nothing.
            if (rowCount > _lastRowCount)
            {
                count = rowCount - _lastRowCount;
            }

            if (count > 0 && this.RowsAdded != null)
            {
                this.RowsAdded(this, new RowsAddedEventArgs(startIndex, count));
            }
        }
    }
}
