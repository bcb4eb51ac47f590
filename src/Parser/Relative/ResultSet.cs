/*
 * Holds a finished query in memory as qualified column names and one string array per row, in the
 * column order of those names. It serves as both the row cursor and its own metadata, so
 * GetMetaData returns the same object.
 */
using System;
using System.Collections;

namespace Parser.Relative
{
    /// <summary>
    /// The result of Engine.Query: qualified column names and one string[] per row
    /// </summary>
    internal class ResultSet : IResultSet, IResultSetMetaData
    {
        private string[] strColumnNames;
        private ArrayList rows;
        /// <summary>
        /// Starts before the first row, so the first Next moves to row 0. GetString is valid only
        /// after Next has returned true.
        /// </summary>
        private int intRow = -1;

        public ResultSet(string[] strColumnNames, ArrayList rows)
        {
            this.strColumnNames = strColumnNames;
            this.rows = rows;
        }

        public bool Next()
        {
            // intRow stops at rows.Count, so later calls keep returning false. With two rows, the
            // index goes -1→0 (true), 0→1 (true), 1→2 (false), and then stays at 2 (false).
            if (intRow < rows.Count)
            {
                intRow++;
            }
            return intRow < rows.Count;
        }

        public string GetString(int intColumn)
        {
            return ((string[])rows[intRow])[intColumn];
        }

        public string GetString(string strQualifiedName)
        {
            for (int i = 0; i < strColumnNames.Length; i++)
            {
                // Names are compared after Normalize, so "Device manager settings.drivers.Image
                // path" finds "DEVICE_MANAGER_SETTINGS.drivers.image_path". The first match wins.
                if (Engine.Normalize(strColumnNames[i]) == Engine.Normalize(strQualifiedName))
                {
                    return GetString(i);
                }
            }
            throw new Exception("Unknown column: " + strQualifiedName);
        }

        public IResultSetMetaData GetMetaData()
        {
            return this;
        }

        public int GetColumnCount()
        {
            return strColumnNames.Length;
        }

        public string GetColumnName(int intColumn)
        {
            return strColumnNames[intColumn];
        }
    }
}
