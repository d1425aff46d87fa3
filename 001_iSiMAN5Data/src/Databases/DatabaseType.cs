/*
 * Identifies which of the two database engines backs a database.
 */
namespace iSiMAN5.Data.Databases
{
    /// <summary>
    /// Database Types
    /// </summary>
    public enum DatabaseType
    {
        SQLite,
        PostgreSQL
    }
}
