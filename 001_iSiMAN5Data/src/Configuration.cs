/*
 * Holds process-wide static settings: a required schema version, two optional callbacks that other
 * code reads, and an Init that builds one context over an in-memory SQLite database.
 */
using System;
using System.Data.SQLite;


namespace iSiMAN5.Data
{
    public static class Configuration
    {
        public readonly static Version DB_VERSION = new Version("0.0.9");

        public static Func<string, string> LocalizationHandler;
        public static Func<string> UsernameHandler;

        public static void Init()
        {
            // Any exception from construction is swallowed, so Init never throws and the created
            // context is not kept.
            try
            {
                new ISiManContext(
                    new SQLiteConnection()
                    {
                        ConnectionString = new SQLiteConnectionStringBuilder()
                            { DataSource = ":memory:" }.ConnectionString
                    }
                );
            }
            catch (Exception)
            {
                //ignored
            }
        }
    }
}
