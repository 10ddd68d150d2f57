/*
 * Serializes a DataTable's name and cell values into a MemoryStream as one flat byte sequence,
 * with no column names, column types or row count. Rows are written in order, and within each row
 * only Int32, Double and String columns produce bytes; columns of any other type are skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;


namespace Common.data
{
    public class BinaryTableWriter
    {

        public static void WriteTable(DataTable table, MemoryStream ms)
        {


            byte[] nameBytes = StringToUTFBinary(table.TableName);

            ms.Write(nameBytes, 0, nameBytes.Length);

       
            Type integerType = Type.GetType("System.Int32");
            Type doubleType = Type.GetType("System.Double");
            Type stringType = Type.GetType("System.String");

            foreach (DataRow row in table.Rows)
            {

                byte[] buffer = null;
                foreach (DataColumn col in table.Columns)
                {
                    if (col.DataType == integerType)
                    {
                        int val = Convert.ToInt32(row[col]);
                        buffer = BitConverter.GetBytes(val);
                        // Reversing BitConverter's machine-order bytes gives big-endian output on
                        // little-endian hosts, the same order used for the length prefix in
                        // StringToUTFBinary.
                        Array.Reverse(buffer);

                    }
                    else if (col.DataType == doubleType)
                    {
                        double val = Convert.ToDouble(row[col]);
                        // The double is narrowed to a 4-byte single before encoding, so each
                        // Double column adds 4 bytes rather than 8 and loses precision.
                        buffer = BitConverter.GetBytes((float)val);
                        
                        Array.Reverse(buffer);
                    }
                    else if (col.DataType == stringType)
                    {
                        // A DBNull cell yields an empty string here, written as a zero length
                        // prefix with no bytes after it.
                        buffer = StringToUTFBinary(row[col].ToString());
                    }
                    else continue;


                    ms.Write(buffer,0,buffer.Length);
                }
            }


        }

        /// <summary>
        /// Returns a 4-byte length, reversed like the numeric fields, followed by the UTF-8 bytes;
        /// the length counts bytes, not characters, so "abc" becomes 7 bytes with a length of 3.
        /// </summary>
        private static byte[] StringToUTFBinary(string val)
        {
            byte[] valueBytes = System.Text.Encoding.UTF8.GetBytes(val);
            int len = valueBytes.GetLength(0);
            byte[] buffer = new byte[len + 4];
            byte[] lenBuffer = BitConverter.GetBytes(len);
            Array.Reverse(lenBuffer);
            lenBuffer.CopyTo(buffer,0);
            valueBytes.CopyTo(buffer,4);
            return buffer;
        }



       
    }
}
