/*
 * Gives the connection settings that DatabaseFactory reads on each Create and passes to a new
 * DbAccess.
 */
using System.Configuration;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// The "SolreraDataAccess" section of the application's configuration.
    /// </summary>
    public class DataConfigSection : ConfigurationSection
    {
        /// <summary>
        /// Defaults to SQLServer when absent. DbAccess only stores this value and always uses the
        /// provider registered as System.Data.SqlClient.
        /// </summary>
        [ConfigurationProperty("DatabaseType", DefaultValue = "SQLServer")]
        public string DatabaseType
        {
            get { return (string)this["DatabaseType"]; }
        }

        /// <summary>
        /// Server, Database, User and Password are required, so reading the section throws
        /// ConfigurationErrorsException when any of them is missing.
        /// </summary>
        [ConfigurationProperty("Server", IsRequired = true)]
        public string Server
        {
            get { return (string)this["Server"]; }
        }

        [ConfigurationProperty("Database", IsRequired = true)]
        public string Database
        {
            get { return (string)this["Database"]; }
        }

        [ConfigurationProperty("User", IsRequired = true)]
        public string User
        {
            get { return (string)this["User"]; }
        }

        [ConfigurationProperty("Password", IsRequired = true)]
        public string Password
        {
            get { return (string)this["Password"]; }
        }
    }
}
