// Stand-in for Microsoft SQL Server: a command that rewrites its T-SQL into PostgreSQL and runs it
// with Npgsql. Its parameters go as untyped text, so PostgreSQL converts them as SQL Server would.
using System;
using System.Data;
using System.Globalization;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    public sealed class StandInCommand : DbCommand
    {
        private readonly NpgsqlCommand inner = new NpgsqlCommand();
        private StandInConnection connection;

        public override string CommandText { get; set; } = "";

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        /// <summary>
        /// Only stored and never passed on, so StoredProcedure still runs CommandText as plain text
        /// here, unlike SqlCommand, which calls the named procedure.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (StandInConnection)value;
                inner.Connection = connection?.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection => inner.Parameters;

        protected override DbTransaction DbTransaction
        {
            get { return inner.Transaction; }
            set { inner.Transaction = (NpgsqlTransaction)value; }
        }

        public override void Cancel() => inner.Cancel();

        public override void Prepare() => inner.Prepare();

        protected override DbParameter CreateDbParameter() => new NpgsqlParameter();

        public override int ExecuteNonQuery()
        {
            Rewrite();
            int count = inner.ExecuteNonQuery();
            if (Regex.IsMatch(CommandText, @"\b(CREATE|ALTER|DROP)\s+TABLE\b", RegexOptions.IgnoreCase))
            {
                connection.ForgetCatalog();
            }
            return count;
        }

        public override object ExecuteScalar()
        {
            Rewrite();
            return inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Rewrite();
            return inner.ExecuteReader(behavior);
        }

        private void Rewrite()
        {
            inner.CommandText = TSqlTranslator.ToPostgres(CommandText, connection.Catalog());
            foreach (NpgsqlParameter parameter in inner.Parameters)
            {
                if (parameter.Value != null && parameter.Value != DBNull.Value)
                {
                    parameter.Value = Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
                }
                parameter.NpgsqlDbType = NpgsqlDbType.Unknown;
            }
        }
    }
}
