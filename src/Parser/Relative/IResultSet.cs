namespace Parser.Relative
{
    /// <summary>
    /// The rows of a query, read one at a time
    /// </summary>
    public interface IResultSet
    {
        /// <summary>
        /// Move to the next row; false when there is none
        /// </summary>
        bool Next();

        string GetString(int intColumn);

        /// <summary>
        /// The value of the column named section.table.column in the current row
        /// </summary>
        string GetString(string strQualifiedName);

        IResultSetMetaData GetMetaData();
    }
}
