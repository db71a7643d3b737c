/*
 * Implements IDatabase over a DbAccess. Every read and write goes through Run, which either reuses
 * the connection and transaction held in Database or opens a fresh connection for one statement
 * and closes it. GetData builds a SELECT from WhereClause objects and passes each value as a
 * numbered parameter. The schema lookups query INFORMATION_SCHEMA with the table name as @p0. For
 * several statements in one transaction, a caller sets EnableTransaction, calls
 * Database.BeginTransaction, and ends the transaction through Database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SoldeVex.PriveBex.Data.Element;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// A SQL Server database. With EnableTransaction, reads and saves run inside the open
    /// transaction of Database; else each statement commits by itself.
    /// </summary>
    public class DatabaseBase : IDatabase
    {
        private readonly DbAccess access;

        public DatabaseBase(DbAccess access)
        {
            this.access = access;
            // Database is created once per DatabaseBase and shares its DbAccess. Its connection
            // stays closed until BeginTransaction.
            Database = new DbInstance(access);
        }

        public bool EnableTransaction { get; set; }

        public DbInstance Database { get; private set; }

        public IEnumerable<Dictionary<string, object>> GetData(string tableName, List<WhereClause> whereClause)
        {
            List<DbParameter> parameters = new List<DbParameter>();
            // For clauses StartDate <= a and Parameter = b this gives SELECT * FROM dbo.[T] WITH
            // (NOLOCK) WHERE [StartDate] <= @p0 AND [Parameter] = @p1. The Select runs lazily
            // inside string.Join, so names follow clause order, and sql is complete before ToArray
            // is called. NOLOCK lets reads see uncommitted rows.
            string sql = "SELECT * FROM dbo.[" + tableName + "] WITH (NOLOCK)" + Where(whereClause.Select(c => c.ToSql(Parameter(parameters, c.TargetValue))));
            return Query(sql, parameters.ToArray());
        }

        public IEnumerable<Dictionary<string, object>> GetDataDictionaryByQuery(string query, ref string errorMessage)
        {
            try
            {
                // Any exception, such as a syntax error or a failed connection, comes back as its
                // message and an empty list. Callers must check errorMessage, because an empty
                // list alone cannot tell failure from no rows.
                return Query(query);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return new List<Dictionary<string, object>>();
            }
        }

        public IEnumerable<TableStructure> GetTableStructure(string tableName)
        {
            // Columns come in table order. A table that does not exist gives an empty sequence,
            // not an error.
            return Query(@"SELECT COLUMN_NAME AS FieldName FROM INFORMATION_SCHEMA.COLUMNS
                WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @p0 ORDER BY ORDINAL_POSITION", Table(tableName))
                .Select(x => new TableStructure { FieldName = x["FieldName"].ToString() });
        }

        public IEnumerable<TableKey> GetTableKey(string tableName)
        {
            return Query(@"SELECT k.COLUMN_NAME AS FieldName FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS t
                INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS k ON k.CONSTRAINT_NAME = t.CONSTRAINT_NAME AND k.TABLE_SCHEMA = t.TABLE_SCHEMA
                WHERE t.CONSTRAINT_TYPE = 'PRIMARY KEY' AND t.TABLE_SCHEMA = 'dbo' AND t.TABLE_NAME = @p0 ORDER BY k.ORDINAL_POSITION", Table(tableName))
                .Select(x => new TableKey { FieldName = x["FieldName"].ToString() });
        }

        public IEnumerable<TableIndentity> GetTableIndentity(string tableName)
        {
            return Query(@"SELECT COLUMN_NAME AS FieldName FROM INFORMATION_SCHEMA.COLUMNS
                WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @p0 AND COLUMNPROPERTY(OBJECT_ID(@p0), COLUMN_NAME, 'IsIdentity') = 1", Table(tableName))
                .Select(x => new TableIndentity { FieldName = x["FieldName"].ToString() });
        }

        public List<Dictionary<string, object>> Query(string sql, params DbParameter[] parameters)
        {
            return Run(sql, parameters, DbAccess.ReadRows);
        }

        public int Execute(string sql, params DbParameter[] parameters)
        {
            return Run(sql, parameters, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Adds a parameter holding value and returns its name.
        /// </summary>
        public static string Parameter(List<DbParameter> parameters, object value)
        {
            // The name comes from the list's current count: the first call gives @p0, the third
            // @p2. Names stay unique only while entries are added through this method.
            string name = "@p" + parameters.Count;
            parameters.Add(new DbParameter { ParameterName = name, Value = value });
            return name;
        }

        public static string Where(IEnumerable<string> conditions)
        {
            string where = string.Join(" AND ", conditions);
            // No conditions give an empty string, so GetData with an empty clause list selects
            // every row.
            return where.Length == 0 ? "" : " WHERE " + where;
        }

        private static DbParameter Table(string tableName)
        {
            // Each schema query has exactly one parameter, so it is always @p0. GetTableIndentity
            // refers to it twice.
            return new DbParameter { ParameterName = "@p0", Value = tableName };
        }

        private T Run<T>(string sql, DbParameter[] parameters, Func<DbCommand, T> run)
        {
            // Both conditions are needed. EnableTransaction without BeginTransaction falls back to
            // a fresh connection, and an open transaction is bypassed while EnableTransaction is
            // false.
            if (EnableTransaction && Database.Transaction != null)
            {
                return access.Run(Database.Connection, Database.Transaction, sql, parameters, run);
            }
            // The connection closes right after the statement. ReadRows has already copied every
            // row, so nothing is read after closing.
            using (DbConnection connection = access.OpenConnection())
            {
                return access.Run(connection, null, sql, parameters, run);
            }
        }
    }
}
