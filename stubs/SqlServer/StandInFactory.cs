// Stand-in for Microsoft SQL Server: the provider factory that a host registers as
// "System.Data.SqlClient". Its connections open PostgreSQL and its commands rewrite T-SQL.
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new NpgsqlParameter();
        }
    }
}
