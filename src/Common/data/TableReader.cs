/*
 * Builds an empty, typed DataTableEx from a table definition. Each column definition becomes a
 * DataColumn whose CLR type follows the definition's column type, and the named primary key column
 * becomes the table's single-column key if that column was added.
 */
using System;
using System.Windows.Ink;
using System.Data;

using Common.configuration;


namespace Common.data
{
    public class TableReader
    {
        public static DataTableEx CreateDataTable(TableDefinition tableInfo, string tableName)
        {
            DataTableEx dataTable = new DataTableEx(tableName);

            // Columns are added in definition order. A type outside the five cases adds no column,
            // and a repeated name makes Columns.Add throw a DuplicateNameException.
            foreach (ColumnDefinition col in tableInfo.columns)
            {
                switch (col.type)
                {
                    case ColumnDefinition.ColumnType.StringType:
                        dataTable.Columns.Add(col.name, Type.GetType("System.String"));
                        break;
                    case ColumnDefinition.ColumnType.FloatType:
                        dataTable.Columns.Add(col.name, Type.GetType("System.Double"));
                        break;
                    case ColumnDefinition.ColumnType.IntegerType:
                        dataTable.Columns.Add(col.name, Type.GetType("System.Int32"));
                        break;
                    case ColumnDefinition.ColumnType.BoolType:
                        dataTable.Columns.Add(col.name, Type.GetType("System.Boolean"));
                        break;
                    case ColumnDefinition.ColumnType.DateType:
                        dataTable.Columns.Add(col.name, Type.GetType("System.DateTime"));
                        break;
                }

            }

            // A null or empty key name, or one naming a skipped column, leaves the table without a
            // primary key instead of failing.
            if (tableInfo.primaryKeyColumn != null && tableInfo.primaryKeyColumn.Length > 0)
            {
                if (dataTable.Columns.Contains(tableInfo.primaryKeyColumn))
                {
                    dataTable.PrimaryKey = new DataColumn[] { dataTable.Columns[tableInfo.primaryKeyColumn] };
                }
            }

            return dataTable;
        }
    }
}
