using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Common.configuration;

namespace Common.data
{
    /// <summary>
    /// Reader for CSV-formatted table files.  The assumptions are that each row contains
    /// a consistent number of columns, and that we find in each column the data by its
    /// column name.
    /// </summary>
    /// 
    public class CsvReader : TableReader
    {
        /// <summary>
        /// Reads a comma-separated-value formatted input stream and converts it into
        /// a data table.  The format of the table is defined by an external table
        /// definition structure.
        /// </summary>
        /// <param name="strm">an input stream from an existing CSV file</param>
        /// <param name="tableInfo">a TableDefinition object that defines how the table
        /// structure for the input data</param>
        /// <param name="tablename">the name of the table being read in, used for error
        /// messages</param>
        /// <returns>a DataTable object containing the data read from disk</returns>
        public static DataTable PopulateDataTableFromCsvStream(Stream strm, TableDefinition tableInfo, string tablename)
        {
            // Stays null when the stream holds no lines, so callers can get null back for an empty
            // file.
            DataTable dt = null;
            StreamReader reader = new StreamReader(strm);

            string line = string.Empty;
            int rowcount = 0;

            while ( (line=reader.ReadLine()) != null)
            {
                // The first line is the header; it is skipped, and the table layout comes from
                // tableInfo rather than from the header's column names.
                if (rowcount++ == 0) // 1st row in the table?
                {
                    dt = CreateDataTable(tableInfo, tablename);
                    continue;
                }   
                // Rows that fail to convert are logged and dropped inside AddCsvDataRowToTable, so
                // reading carries on past bad lines.
                AddCsvDataRowToTable(line, dt, tableInfo);
            }
            return dt;
        }

        /// <summary>
        /// Add a row of raw data to an existing table.  The row is provided in a single
        /// string structure, with internal delimeters being commas.
        /// </summary>
        /// <param name="strCSVLine">a string containing the comma-separated-values we
        /// may to convert into a data table row</param>
        /// <param name="dt">the table to which we are adding a new row</param>
        /// <param name="tableInfo">the definition of the table structure for <paramref name="dt"/></param>
        /// <returns>a new DataRow object containing the data from <paramref name="strCSVLine"/></returns>
        public static DataRow AddCsvDataRowToTable(string strCSVLine, DataTable dt, TableDefinition tableInfo)
        {
            try
            {
                string[] row = ParseCSVLine(strCSVLine);

                int rowlen = row.Length;
                int nCol = tableInfo.columns.Count;

                // A short row is still added, and columns with no matching cell keep their
                // DataTable default. Extra cells beyond the defined columns are ignored.
                if (nCol != row.Length)
                    Trace.WriteLine("Possible row truncation. Column count mismatch (expected " + nCol + " found " + row.Length + " in " + tableInfo.name + " for row:\n" + strCSVLine, "ERROR");

                int col = 0;
                DataRow dr = dt.NewRow();

                foreach (ColumnDefinition column in tableInfo.columns)
                {
                    if (col < row.Length)
                    {
                        string cell = row[col];

                        // Only string, float and integer columns are filled. Boolean and date
                        // columns are passed over but still use up a cell, which keeps the later
                        // columns aligned.
                        switch(column.type)
                        {
                            case ColumnDefinition.ColumnType.StringType:
                                // Only trailing whitespace is removed, so leading spaces in a
                                // string cell are kept.
                                dr[column.name] = cell.TrimEnd();
                                break;
                            case ColumnDefinition.ColumnType.FloatType:
                                try
                                {
                                    // Parsing tries the invariant culture first, so "1.5" reads
                                    // the same on every machine. A blank cell becomes 0 rather
                                    // than NaN.
                                    dr[column.name] = cell.Trim().Length == 0 ? 0 : double.Parse(cell.Trim(), CultureInfo.InvariantCulture);
                                }
                                catch (FormatException ex)
                                {
                                    try
                                    {
                                        // Falls back to the current culture, for files written
                                        // with a local decimal separator such as "1,5". Note that
                                        // such a cell would already have been split at the comma.
                                        dr[column.name] = cell.Trim().Length == 0 ? 0 : double.Parse(cell.Trim());
                                    }
                                    catch (FormatException ex2)
                                    {
                                        Trace.WriteLine("Bad column format in " + column.name + ": " + cell.ToString(), "ERROR");
                                        // NaN marks a cell that could not be parsed, which keeps
                                        // it apart from a real or blank zero.
                                        dr[column.name] = double.NaN;
                                    }
                                }
                                break;
                            case ColumnDefinition.ColumnType.IntegerType:
                                try
                                {
                                    // Uses the current culture. An OverflowException from a value
                                    // beyond the int range is not caught here, so it reaches the
                                    // outer handler and the whole row is dropped.
                                    dr[column.name] = (cell.Trim().Length == 0 ? 0 : int.Parse(cell.Trim()));
                                }
                                catch (FormatException ex)
                                {
                                    Trace.WriteLine("Bad column format in " + column.name + ": " + cell.ToString(), "ERROR");
                                    dr[column.name] = 0;
                                }
                                break;
                        }

                        col++;
                    }
                }

                dt.Rows.Add(dr);
                return dr;
            }
            catch (Exception e)
            {
                // Any failure, such as an unknown column name or a constraint violation on
                // Rows.Add, drops this row, and null is returned.
                Trace.WriteLine("Exception adding row: " + strCSVLine + "  Error: " + e.ToString(), "ERROR");
            }
            return null;
        }

        /// <summary>
        /// Parse a comma-separated-value (CVS) string into individual table cells.
        /// </summary>
        /// <param name="strCSVLine">the string buffer containing the CSV</param>
        /// <returns>an array of fields split on the commas in <paramref name="strCSVLine"/></returns>
        public static string[] ParseCSVLine(string strCSVLine)
        {
            int i = 0;
            List<string> cols = new List<string>();
            try
            {
                while (true)
                {
                    string col;
                    // Reached only when the line is empty or ends in a comma. Either case yields a
                    // final empty field, so "a," gives ["a", ""].
                    if (i == strCSVLine.Length)
                    {
                        col = "";
                        cols.Add(col);
                        break;
                    }

                    int j;

                    if (strCSVLine[i] == '"')
                    {
                        // find the matching quote character
                        j = strCSVLine.IndexOf('"', i + 1);
                        // Skips doubled quotes ("") inside a quoted field: the search goes on
                        // past the pair while the quote found is followed by another quote.
                        while (j != -1 && j + 1 != strCSVLine.Length && strCSVLine[j + 1] == '"')
                            j = strCSVLine.IndexOf('"', j + 2);

                        // A quoted field with no closing quote is read as an unquoted field,
                        // running from the opening quote up to the next comma.
                        if (j != -1)			// found matching close quote?
                        {
                            col = strCSVLine.Substring(i+1, j-i-1);		// everything between them
                        }
                        else					// no match => its a field without quotes
                        {
                            j = strCSVLine.IndexOf(',', i);			// find the field delimeter
                            if (j == -1)			// last col?
                            {
                                col = strCSVLine.Substring(i);		// everything to the end is the col
                                cols.Add(col);
                                break;
                            }
                            else					// not last col, just grab up to the comma
                            {
                                col = strCSVLine.Substring(i, j - i);
                                i = j;
                            }

                        }

                        // Reached on both paths; the unquoted fallback adds its field only here.
                        col = col.Replace("\"\"", "\"");	// replace double quotes with a single double quote
                        cols.Add(col);

                        // Searches from the closing quote for the next comma. Any text between the
                        // closing quote and that comma is dropped.
                        i = strCSVLine.IndexOf(',', j);
                        if (i == -1)
                            break;
                    }
                    else
                    {
                        j = strCSVLine.IndexOf(',', i);
                        if (j == -1)
                        {
                            col = strCSVLine.Substring(i);
                            cols.Add(col);
                            break;
                        }

                        col = strCSVLine.Substring(i, j - i);
                        cols.Add(col);
                        i = j;
                    }

                    ++i;
                }	// while( true )
            }
            catch (Exception e)
            {
                // When parsing fails partway, the fields gathered so far are still returned.
                Trace.WriteLine("Exception parsing row: " + strCSVLine + "  Error: " + e.ToString(), "ERROR");
            }
            return cols.ToArray();
        }	// ParseCSVLine()
    }
}
