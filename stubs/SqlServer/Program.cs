// Stand-in for Microsoft SQL Server: loads a T-SQL script through the stand-in, batch by batch
// (batches end at a line GO), as sqlcmd would. Usage: SqlServerStandIn <connection string> <script>.
// The script's procedures and functions are left out: their PostgreSQL versions are in setup.sql.
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (DbConnection connection = StandInFactory.Instance.CreateConnection())
            {
                connection.ConnectionString = args[0];
                connection.Open();
                foreach (string batch in Regex.Split(File.ReadAllText(args[1]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length == 0 || Regex.IsMatch(batch, @"^\s*CREATE\s+(PROCEDURE|FUNCTION)\b", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        continue;
                    }
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = batch;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
