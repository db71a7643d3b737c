/*
 * Each call builds a new DatabaseBase with its own DbAccess from the SolreraDataAccess section, so
 * separate calls share no connection or transaction.
 */
using System.Configuration;

namespace SoldeVex.PriveBex.Data.Access
{
    public static class DatabaseFactory
    {
        public static IDatabase Create()
        {
            DataConfigSection section = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            return new DatabaseBase(new DbAccess(section.DatabaseType, section.Server, section.Database, section.User, section.Password));
        }
    }
}
