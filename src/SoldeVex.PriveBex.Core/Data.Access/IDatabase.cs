/*
 * The read side of the data layer. DatabaseBase implements it, and MailUtility takes it in its
 * constructor. Each method returns rows or column names for one dbo table or query.
 */
using System.Collections.Generic;
using SoldeVex.PriveBex.Data.Element;

namespace SoldeVex.PriveBex.Data.Access
{
    public interface IDatabase
    {
        IEnumerable<Dictionary<string, object>> GetData(string tableName, List<WhereClause> whereClause);

        IEnumerable<Dictionary<string, object>> GetDataDictionaryByQuery(string query, ref string errorMessage);

        IEnumerable<TableStructure> GetTableStructure(string tableName);

        IEnumerable<TableKey> GetTableKey(string tableName);

        IEnumerable<TableIndentity> GetTableIndentity(string tableName);
    }
}
