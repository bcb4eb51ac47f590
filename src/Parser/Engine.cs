/*
 * Runs a small SELECT over one table of a snapshot. Query parses the statement, loads the snapshot
 * through SnapshotManager, and finds the TABLE by its section and table IDs. It gathers the
 * table's column set from all of its ITEM IDs and builds a ResultSet with one row per ITEMS
 * element. Section, table and column names are compared after Normalize, so case, spaces and '_'
 * don't matter. Result column names keep the spelling stored in the snapshot.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Parser.Relative;

namespace Parser
{
    /// <summary>
    /// Answers "SELECT * | col[, col...] FROM section.table" from a snapshot: -1 collects the
    /// section now, another index reads that stored snapshot
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// -1 means the section is collected again on each query. Any other value is a store index
        /// that is passed to GetPath.
        /// </summary>
        private int intSnapIndex;

        public Engine(int intSnapIndex)
        {
            this.intSnapIndex = intSnapIndex;
        }

        /// <summary>
        /// Run a statement; an unknown table or column, or another form of statement, throws
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public IResultSet Query(string strSQL)
        {
            // The column list is matched lazily and the table must be one token with no
            // whitespace. For example, "SELECT a, b FROM s.t" gives group 1 "a, b" and group 2
            // "s.t". Singleline lets the column list span lines.
            Match match = Regex.Match(strSQL, @"^\s*select\s+(.+?)\s+from\s+(\S+)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                throw new Exception("Not a statement of the form SELECT * | columns FROM section.table: " + strSQL);
            }
            string[] strTableName = match.Groups[2].Value.Split('.');
            // The table name needs exactly one dot. Loading runs before the table is checked, so
            // with -1 an unknown section is still collected: the collection fails, the section is
            // left out, and the query ends in Unknown table.
            XmlElement table = strTableName.Length == 2 ? FindTable(LoadData(strTableName[0]), strTableName[0], strTableName[1]) : null;
            if (table == null)
            {
                throw new Exception("Unknown table: " + match.Groups[2].Value);
            }
            // The prefix comes from the stored IDs, for example
            // "DEVICE_MANAGER_SETTINGS.drivers.", so result names use the snapshot's spelling
            // rather than the query's.
            string strPrefix = ((XmlElement)table.ParentNode).GetAttribute("ID") + "." + table.GetAttribute("ID") + ".";

            // Every ITEM ID of the table in first-seen order, by its normalized name
            ArrayList itemIds = new ArrayList();
            Hashtable itemNames = new Hashtable();
            foreach (XmlElement item in table.SelectNodes("ITEMS/ITEM"))
            {
                string strKey = Normalize(item.GetAttribute("ID"));
                // The first spelling of an ID wins. A later ITEM whose ID normalizes to the same
                // key adds no second column.
                if (!itemNames.ContainsKey(strKey))
                {
                    itemIds.Add(strKey);
                    itemNames[strKey] = item.GetAttribute("ID");
                }
            }

            string strColumns = match.Groups[1].Value.Trim();
            ArrayList columns = itemIds;
            if (strColumns != "*")
            {
                columns = new ArrayList();
                foreach (string strColumn in strColumns.Split(','))
                {
                    string strKey = Normalize(strColumn.Trim());
                    // A column may be qualified. "device manager settings.drivers.image path"
                    // normalizes to "DEVICE_MANAGER_SETTINGS.DRIVERS.IMAGE_PATH", and cutting the
                    // prefix's length leaves "IMAGE_PATH", which matches the item "image_path".
                    if (strKey.StartsWith(Normalize(strPrefix)))
                    {
                        strKey = strKey.Substring(strPrefix.Length);
                    }
                    if (!itemNames.ContainsKey(strKey))
                    {
                        throw new Exception("Unknown column: " + strColumn.Trim());
                    }
                    columns.Add(strKey);
                }
            }

            string[] strColumnNames = new string[columns.Count];
            for (int i = 0; i < strColumnNames.Length; i++)
            {
                strColumnNames[i] = strPrefix + itemNames[columns[i]];
            }
            ArrayList rows = new ArrayList();
            // Each ITEMS element is one row. A column missing from a row becomes "", and an ID
            // repeated within a row keeps its last value.
            foreach (XmlElement items in table.SelectNodes("ITEMS"))
            {
                Hashtable values = new Hashtable();
                foreach (XmlElement item in items.SelectNodes("ITEM"))
                {
                    values[Normalize(item.GetAttribute("ID"))] = item.InnerText;
                }
                string[] strRow = new string[columns.Count];
                for (int i = 0; i < strRow.Length; i++)
                {
                    strRow[i] = values.ContainsKey(columns[i]) ? (string)values[columns[i]] : "";
                }
                rows.Add(strRow);
            }
            return new ResultSet(strColumnNames, rows);
        }

        /// <summary>
        /// A name as it is compared: without case, with spaces and '_' alike
        /// </summary>
        internal static string Normalize(string strName)
        {
            // Spaces become '_' before upper-casing, so "Image path" and "image_PATH" both give
            // "IMAGE_PATH".
            return Evritra.TELREVEX.IA.Pub.Public.ReplaceName(strName).ToUpperInvariant();
        }

        /// <summary>
        /// Load the snapshot that holds the section: collected now into a temporary file, or the
        /// stored one
        /// </summary>
        private XmlDocument LoadData(string strSection)
        {
            Source.Provider.SnapshotManager manager = Source.Provider.SnapshotManager.Instance();
            XmlDocument doc = new XmlDocument();
            // A stored snapshot is loaded whole, and strSection is not used on this path.
            if (intSnapIndex != -1)
            {
                doc.Load(manager.GetPath(intSnapIndex));
                return doc;
            }
            string strPath = Path.GetTempFileName();
            try
            {
                manager.SnapSections(new string[] { strSection }, strPath);
                doc.Load(strPath);
            }
            finally
            {
                // The temporary file is deleted even when collection or loading throws.
                File.Delete(strPath);
            }
            return doc;
        }

        private static XmlElement FindTable(XmlDocument doc, string strSection, string strTable)
        {
            foreach (XmlElement table in doc.SelectNodes("GATHERED_DATA/SECTION/TABLE"))
            {
                // The first TABLE in document order whose section and table IDs match after
                // Normalize is returned.
                if (Normalize(((XmlElement)table.ParentNode).GetAttribute("ID")) == Normalize(strSection) && Normalize(table.GetAttribute("ID")) == Normalize(strTable))
                {
                    return table;
                }
            }
            return null;
        }
    }
}
