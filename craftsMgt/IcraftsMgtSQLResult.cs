namespace craftsMgt
{
    /// <summary>
    /// The rows of a SQL query (the report engine's SQL records read it).
    /// </summary>
    public interface IcraftsMgtSQLResult
    {
        int getRecordCount();
        IcraftsMgtSQLResultLine getRecord(int nIndex);
    }

    /// <summary>
    /// One row of a SQL result; field indexes start at 0.
    /// </summary>
    public interface IcraftsMgtSQLResultLine
    {
        int GetFieldCount();
        string GetFieldName(int nIndex);
        object GetI(int nIndex);
    }
}
