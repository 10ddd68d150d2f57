/*
 * Exposes one DataRow through IDataItemProvider, reading column types and values from the row's
 * table; each lookup first passes ColumnExists, so a null row or an unknown column gives false or
 * null.
 */
using System;
using System.Data;

namespace Common.utilities
{
	public class DataRowProviderHelper : IDataItemProvider
	{
		private DataRow _row = null;

		public DataRowProviderHelper(DataRow row)
		{
			_row = row;
		}

		public bool ColumnExists(string columnName)
		{
			if(_row == null)
				return false;

			return _row.Table.Columns.Contains(columnName);
		}

		public Type ColumnDataType(string columnName)
		{
			if(!ColumnExists(columnName))
				return null;

			return _row.Table.Columns[columnName].DataType;
		}

		public object GetDataValue(string columnName)
		{
			if(!ColumnExists(columnName))
				return null;

			DataColumn dataCol = _row.Table.Columns[columnName];
			object retVal = _row[dataCol];
			// DBNull becomes null, matching the result for missing columns.
			if(retVal == DBNull.Value)
				return null;
			else
				return retVal;
		}
	}
}
