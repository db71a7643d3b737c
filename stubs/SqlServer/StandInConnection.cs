// Stand-in for Microsoft SQL Server: a connection that takes a SQL Server connection string
// (Data Source, Initial Catalog, User ID, Password) and opens that database on PostgreSQL with
// search path dbo.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed class StandInConnection : DbConnection
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> Catalogs = new ConcurrentDictionary<string, Dictionary<string, string>>();

        private string connectionString = "";

        public StandInConnection()
        {
            Inner = new NpgsqlConnection();
        }

        public NpgsqlConnection Inner { get; }

        public override string ConnectionString
        {
            // Gives back the string as set, password included, even after Open, whereas
            // SqlConnection leaves the password out once the connection is open.
            get { return connectionString; }
            // Keys other than these four are dropped without error, where SqlConnection throws on
            // a keyword it does not support.
            set
            {
                connectionString = value ?? "";
                DbConnectionStringBuilder sqlServer = new DbConnectionStringBuilder { ConnectionString = connectionString };
                string[] server = Value(sqlServer, "Data Source").Split(',');
                NpgsqlConnectionStringBuilder postgres = new NpgsqlConnectionStringBuilder
                {
                    Host = server[0],
                    Database = Value(sqlServer, "Initial Catalog"),
                    Username = Value(sqlServer, "User ID"),
                    Password = Value(sqlServer, "Password"),
                    SearchPath = "dbo"
                };
                if (server.Length > 1)
                {
                    postgres.Port = int.Parse(server[1]);
                }
                Inner.ConnectionString = postgres.ConnectionString;
            }
        }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void Open() => Inner.Open();

        public override void Close() => Inner.Close();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };

        /// <summary>
        /// The tables and columns of schema dbo, each under its lower-case name, as the catalog writes them.
        /// </summary>
        internal Dictionary<string, string> Catalog()
        {
            return Catalogs.GetOrAdd(connectionString, key =>
            {
                Dictionary<string, string> names = new Dictionary<string, string>();
                using (NpgsqlCommand command = new NpgsqlCommand(
                    "SELECT table_name FROM information_schema.tables WHERE table_schema = 'dbo' " +
                    "UNION SELECT column_name FROM information_schema.columns WHERE table_schema = 'dbo'", Inner))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names[reader.GetString(0).ToLowerInvariant()] = reader.GetString(0);
                    }
                }
                return names;
            });
        }

        /// <summary>
        /// Forgets the catalog after a statement that changed the tables.
        /// </summary>
        internal void ForgetCatalog()
        {
            Catalogs.TryRemove(connectionString, out _);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }

        private static string Value(DbConnectionStringBuilder builder, string key)
        {
            return builder.TryGetValue(key, out object value) ? value.ToString() : null;
        }
    }
}
