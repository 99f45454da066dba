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
        Db2
    }
}
