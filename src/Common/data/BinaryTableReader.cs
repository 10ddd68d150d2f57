/*
 * Reads a table from a binary stream. GetTableNameFromBinaryStream rewinds the stream and decodes
 * a length-prefixed UTF-8 name. PopulateDataTableFromBinaryStream then calls AddDataRowToTable
 * again and again, and each call decodes one row field by field in the order of tableInfo.columns.
 * Strings are a 4-byte length followed by UTF-8 bytes, and integers and floats take 4 bytes each.
 * Every 4-byte number is byte-reversed before BitConverter, so on a little-endian host it is read
 * as big-endian.
 */
using System.IO;
using System.Data;
using System;
using Common.configuration;

namespace Common.data {
    public class BinaryTableReader : TableReader {
        /// <summary>
        /// Returns "" when the stream has fewer than 4 bytes, the length is negative or too large,
        /// or the name bytes run short. For example, bytes 00 00 00 03 followed by three bytes give
        /// the name decoded from those three bytes.
        /// </summary>
        public static string GetTableNameFromBinaryStream(Stream strm) {
            strm.Seek(0, SeekOrigin.Begin);
            byte[] tableNameBytes = null;

            // first 4 bytes represent the length of the table name
            byte[] lengthBytes = new byte[4];
            if (strm.Read(lengthBytes, 0, 4) < 4) {
                return "";
            }

            Array.Reverse(lengthBytes);
            int nameLength = BitConverter.ToInt32(lengthBytes, 0);
            // The length is checked against the bytes left before the buffer is allocated or read.
            if (nameLength < 0 || nameLength > strm.Length - strm.Position) {
                return "";
            }
            tableNameBytes = new byte[nameLength];

            // read the table name bytes and convert to string
            if (strm.Read(tableNameBytes, 0, nameLength) < nameLength) {
                return "";
            }

            return System.Text.Encoding.UTF8.GetString(tableNameBytes);
        }

        /// <summary>
        /// Reading starts at the current stream position and stops when a row is cut short or
        /// rejected, or when the stream ends. Rows added so far are kept, but any exception
        /// discards the table and returns null.
        /// </summary>
        public static DataTable PopulateDataTableFromBinaryStream(Stream strm, TableDefinition tableInfo, string tablename) {
            DataTable ret = CreateDataTable(tableInfo, tablename);

            try {
                while (AddDataRowToTable(strm, ret, tableInfo) && strm.Position < strm.Length) ;
            } catch (Exception) {
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Returns false when the stream runs out mid-row or the add fails, which ends the caller's
        /// loop. Returns true both for an added row and for a skipped duplicate or empty-key row.
        /// Columns of any other type read no bytes and leave their field unset.
        /// </summary>
        private static bool AddDataRowToTable(Stream strm, DataTable dt, TableDefinition tableInfo) {
            bool ret = false;

            byte[] colData = null;
            byte[] intData = new byte[4];
            byte[] floatData = new byte[4];

            string primaryKey = "";
            bool skipRow = false;
            int currentDataIndex = 0;

            DataRow dr = dt.NewRow();

            foreach (ColumnDefinition column in tableInfo.columns) {
                switch (column.type) {
                    case ColumnDefinition.ColumnType.StringType: {
                            if (strm.Read(intData, 0, 4) < 4) {
                                return ret;
                            }

                            Array.Reverse(intData);
                            int textLength = BitConverter.ToInt32(intData, 0);
                            if (textLength < 0 || textLength > strm.Length - strm.Position) {
                                return ret;
                            }
                            colData = new byte[textLength];

                            if (strm.Read(colData, 0, textLength) < textLength) {
                                return ret;
                            }

                            string str = System.Text.Encoding.UTF8.GetString(colData, 0, textLength);
                            dr[column.name] = str;

                            // primary keys can't be null or empty
                            if (dt.PrimaryKey.Length > 0 && dt.PrimaryKey[0] == dt.Columns[column.name]) {
                                primaryKey = str;

                                // if we have multiple rows with the same primary key, or the primary key is null, don't add the duplicate record
                                if (primaryKey.Length == 0 || dt.Rows.Find(primaryKey) != null) {
                                    // The remaining fields of this row are still read so the
                                    // stream stays at a row boundary; the row is then skipped and
                                    // the outer loop keeps reading.
                                    skipRow = true;
                                }
                            }
                        }
                        break;
                    case ColumnDefinition.ColumnType.FloatType: {
                            if (strm.Read(floatData, 0, 4) < 4) {
                                return ret;
                            }

                            Array.Reverse(floatData);
                            float floatValue = BitConverter.ToSingle(floatData, 0);

                            // Float fields are stored widened to double.
                            dr[column.name] = (double)floatValue;
                        }
                        break;
                    case ColumnDefinition.ColumnType.IntegerType: {
                            if (strm.Read(intData, 0, 4) < 4) {
                                return ret;
                            }

                            Array.Reverse(intData);
                            int value = BitConverter.ToInt32(intData, 0);

                            dr[column.name] = value;
                        }
                        break;
                }

                ++currentDataIndex;
            }

            // Returning true lets the outer loop move on past the rejected row.
            if (skipRow) {
                return true;
            }

            try {
                dt.Rows.Add(dr);
            } catch (Exception exc) {
                System.Console.WriteLine("ERROR: " + exc.Message);
                return ret;
            }

            return true;
        }
    }
}
