using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using SoldeVex.PriveBex.Data.Access;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoldeVex.PriveBex.Business.TM.Tests
{
    /// <summary>
    /// The tests' database: the stand-in registered as the host's SQL Server provider, and rows put in and read back.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Reset signs this token in, so methods given it act as user "admin", employee 00000001.
        /// </summary>
        public const string Token = "token-admin";

        [ModuleInitializer]
        public static void RegisterProvider()
        {
            DbProviderFactories.RegisterFactory(DbAccess.ProviderName, StandInFactory.Instance);
        }

        /// <summary>
        /// Empties the tables and signs in user "admin" (employee 00000001, language EN) under Token, as sign-in would.
        /// </summary>
        public static void Reset(params string[] tables)
        {
            DatabaseBase db = (DatabaseBase)DatabaseFactory.Create();
            // The token table is always emptied and refilled, so even Reset() with no tables
            // renews the sign-in.
            foreach (string table in tables.Append("PCMUSERTOKEN"))
            {
                db.Execute("DELETE FROM dbo.[" + table + "]");
            }
            Insert("PCMUSERTOKEN", new { Token, UserName = "admin", EmployeeID = "00000001", LangId = "EN" });
        }

        public static void Insert(string table, params object[] rows)
        {
            IDatabase db = DatabaseFactory.Create();
            new SolreraDataTable(db, table)
            {
                FieldStructure = db.GetTableStructure(table).ToList(),
                NewDataRows = rows.Select(Row).ToList()
            }.Save();
        }

        /// <summary>
        /// where is appended as raw SQL. The default "1 = 1" returns every row, and a caller may
        /// append ORDER BY after a condition.
        /// </summary>
        public static List<Dictionary<string, object>> Rows(string table, string where = "1 = 1")
        {
            return ((DatabaseBase)DatabaseFactory.Create()).Query("SELECT * FROM dbo.[" + table + "] WHERE " + where);
        }

        public static Dictionary<string, object> Row(object values)
        {
            // Each property name becomes a column name and its value is used as it is, null
            // included.
            return values.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(values));
        }
    }
}
