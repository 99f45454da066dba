namespace Alvovio.Help
{
    /// <summary>
    /// Access comes first, so it is the default value of an uninitialized DBType.
    /// </summary>
    public enum DBType
    {
        Access,
        SQLite,
        SQLServer,
        Db2,
        // the names the EV code gives SQL Server
        MSSQL = SQLServer, eMSSQL = SQLServer, Microsoft = SQLServer,
    }
}
