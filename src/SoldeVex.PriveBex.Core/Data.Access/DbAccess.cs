/*
 * Wraps one ADO.NET provider factory and one connection string. Run is where a command text and
 * this module's DbParameter list become a provider command, and ReadRows turns a reader into a
 * list of dictionaries. DatabaseBase calls OpenConnection and Run directly. The three Execute
 * methods each open their own connection for one statement and report failures through
 * errorMessage instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// Runs T-SQL on the SQL Server that the connection settings name, through the ADO.NET provider
    /// that the host registers in DbProviderFactories under "System.Data.SqlClient".
    /// </summary>
    public class DbAccess
    {
        public const string ProviderName = "System.Data.SqlClient";

        private readonly DbProviderFactory factory;
        private readonly string connectionString;

        public DbAccess(string databaseType, string server, string database, string user, string password)
        {
            // Only stored; the provider below is chosen by ProviderName whatever this says.
            DatabaseType = databaseType;
            // GetFactory throws ArgumentException when nothing is registered under this name, so
            // the host must register a factory before the first database is created, as the
            // example program does.
            factory = DbProviderFactories.GetFactory(ProviderName);
            // The builder quotes values that contain semicolons or quotes, so a password
            // containing ; stays one value.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder["Data Source"] = server;
            builder["Initial Catalog"] = database;
            builder["User ID"] = user;
            builder["Password"] = password;
            connectionString = builder.ConnectionString;
        }

        public string DatabaseType { get; private set; }

        public DbConnection OpenConnection()
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            // The caller owns the open connection and must dispose it.
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs sql with the parameters on the connection, inside the transaction when there is one.
        /// </summary>
        public T Run<T>(DbConnection connection, DbTransaction transaction, string sql, DbParameter[] parameters, Func<DbCommand, T> run)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // Null runs the command outside any transaction. SqlClient requires this to be set
                // whenever the connection has a local transaction open.
                command.Transaction = transaction;
                // A null parameter array is treated as no parameters.
                foreach (DbParameter parameter in parameters ?? new DbParameter[0])
                {
                    System.Data.Common.DbParameter dbParameter = command.CreateParameter();
                    dbParameter.ParameterName = parameter.ParameterName;
                    // A null value reaches the database as SQL NULL.
                    dbParameter.Value = parameter.Value ?? DBNull.Value;
                    command.Parameters.Add(dbParameter);
                }
                // The command is disposed only after run returns, so run must finish reading
                // before it returns; ReadRows does.
                return run(command);
            }
        }

        public static List<Dictionary<string, object>> ReadRows(DbCommand command)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // SQL NULL arrives as DBNull.Value, not null. When two columns share a
                        // name, the later value overwrites the earlier one.
                        row[reader.GetName(i)] = reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        public IEnumerable<Dictionary<string, object>> ExecuteToDictionary(DbParameter[] dbParameters, ref DbParameter[] dbOutputParameters, string sql, ref string errorMessage)
        {
            try
            {
                using (DbConnection connection = OpenConnection())
                {
                    // The connection closes as the using ends. The rows are already in memory by
                    // then.
                    return Run(connection, null, sql, dbParameters, ReadRows);
                }
            }
            catch (Exception ex)
            {
                // On any failure the method returns an empty list and sets the message, so an
                // empty result needs errorMessage checked.
                errorMessage = ex.Message;
                return new List<Dictionary<string, object>>();
            }
        }

        public DataTable ExecuteToDataTable(DbParameter[] dbParameters, ref DbParameter[] dbOutputParameters, string sql, ref string errorMessage)
        {
            DataTable table = new DataTable();
            try
            {
                using (DbConnection connection = OpenConnection())
                {
                    // Run's return value is dropped; the outer table is filled through the
                    // closure.
                    Run(connection, null, sql, dbParameters, command =>
                    {
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            table.Load(reader);
                        }
                        return table;
                    });
                }
            }
            catch (Exception ex)
            {
                // On failure the same table object comes back with errorMessage set.
                errorMessage = ex.Message;
            }
            return table;
        }

        public int ExecuteNonQuery(DbParameter[] dbParameters, ref DbParameter[] dbOutputParameters, bool isTransact, string sql, ref string errorMessage)
        {
            try
            {
                using (DbConnection connection = OpenConnection())
                using (DbTransaction transaction = isTransact ? connection.BeginTransaction() : null)
                {
                    int count = Run(connection, transaction, sql, dbParameters, command => command.ExecuteNonQuery());
                    if (transaction != null)
                    {
                        // Commit is reached only after the statement succeeds. An exception skips
                        // it, and disposing the uncommitted transaction rolls it back.
                        transaction.Commit();
                    }
                    return count;
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                // Zero also means a successful statement that touched no rows, so only
                // errorMessage shows a failure.
                return 0;
            }
        }
    }
}
