namespace Parser.Relative
{
    /// <summary>
    /// The columns of a query; names are qualified as section.table.column
    /// </summary>
    public interface IResultSetMetaData
    {
        int GetColumnCount();

        string GetColumnName(int intColumn);
    }
}
