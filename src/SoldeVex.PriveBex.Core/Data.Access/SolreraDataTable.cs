using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Data.Element;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// Saves rows of one table: NewDataRows are inserted, UpdateDataRows update their non-key columns
    /// where their key columns and the WhereClause match, DeleteDataRows are deleted by key. Only the
    /// columns that FieldStructure lists are written. An update whose row and WhereClause do not name the
    /// whole key, or that names nothing on a table without key, and a delete from a table without key
    /// throw InvalidOperationException, as they would reach rows that were not named.
    /// </summary>
    public class SolreraDataTable
    {
        private readonly DatabaseBase db;
        private readonly string tableName;

        public SolreraDataTable(IDatabase db, string tableName)
        {
            // Any IDatabase that is not a DatabaseBase makes this cast throw InvalidCastException.
            this.db = (DatabaseBase)db;
            this.tableName = tableName;
            FieldStructure = new List<TableStructure>();
            NewDataRows = new List<Dictionary<string, object>>();
            UpdateDataRows = new List<Dictionary<string, object>>();
            DeleteDataRows = new List<Dictionary<string, object>>();
            WhereClause = new List<WhereClause>();
        }

        public List<TableStructure> FieldStructure { get; set; }

        public List<Dictionary<string, object>> NewDataRows { get; set; }

        public List<Dictionary<string, object>> UpdateDataRows { get; set; }

        public List<Dictionary<string, object>> DeleteDataRows { get; set; }

        public List<WhereClause> WhereClause { get; set; }

        /// <summary>
        /// Saves the rows and commits the open transaction.
        /// </summary>
        public void Save()
        {
            SaveNonCommit();
            if (db.EnableTransaction)
            {
                db.Database.CommitTransaction();
            }
        }

        /// <summary>
        /// Saves the rows without committing the open transaction.
        /// </summary>
        public void SaveNonCommit()
        {
            // The key is looked up only when rows are deleted or updated, so a save of inserts
            // alone runs no key query.
            List<string> keys = DeleteDataRows.Count + UpdateDataRows.Count == 0 ? new List<string>()
                : db.GetTableKey(tableName).Select(x => x.FieldName).ToList();
            string table = "dbo.[" + tableName + "]";

            // Deletes run before updates and inserts, so one save can delete a row and insert it
            // again with the same key.
            foreach (Dictionary<string, object> row in DeleteDataRows)
            {
                if (keys.Count == 0) throw new InvalidOperationException("Table " + tableName + " has no key to delete a row by.");
                List<DbParameter> parameters = new List<DbParameter>();
                // A delete row that lacks a key column throws KeyNotFoundException here.
                db.Execute("DELETE FROM " + table + DatabaseBase.Where(keys.Select(k => "[" + k + "] = " + DatabaseBase.Parameter(parameters, row[k]))), parameters.ToArray());
            }

            foreach (Dictionary<string, object> row in UpdateDataRows)
            {
                // Without a key, at least one WhereClause is needed; with a key, every key column
                // must be in the row or in a WhereClause.
                if (keys.Count == 0 ? WhereClause.Count == 0 : keys.Any(k => !row.ContainsKey(k) && !WhereClause.Any(c => c.FieldName == k)))
                    throw new InvalidOperationException("The row to update in " + tableName + " does not name its key.");
                List<DbParameter> parameters = new List<DbParameter>();
                string set = string.Join(", ", Columns(row).Where(f => !keys.Contains(f)).Select(f => "[" + f + "] = " + DatabaseBase.Parameter(parameters, row[f])).ToList());
                // The ToList calls run each DatabaseBase.Parameter call once and in order: SET
                // values, then key values, then WhereClause values.
                IEnumerable<string> conditions = keys.Where(row.ContainsKey).Select(k => "[" + k + "] = " + DatabaseBase.Parameter(parameters, row[k])).ToList()
                    .Concat(WhereClause.Select(c => c.ToSql(DatabaseBase.Parameter(parameters, c.TargetValue))).ToList());
                db.Execute("UPDATE " + table + " SET " + set + DatabaseBase.Where(conditions), parameters.ToArray());
            }

            foreach (Dictionary<string, object> row in NewDataRows)
            {
                List<DbParameter> parameters = new List<DbParameter>();
                List<string> columns = Columns(row);
                string values = string.Join(", ", columns.Select(f => DatabaseBase.Parameter(parameters, row[f])).ToList());
                db.Execute("INSERT INTO " + table + " ([" + string.Join("], [", columns) + "]) VALUES (" + values + ")", parameters.ToArray());
            }
        }

        private List<string> Columns(Dictionary<string, object> row)
        {
            // Columns follow FieldStructure order. Row entries that FieldStructure does not list
            // are ignored, and listed columns missing from the row are not written.
            return FieldStructure.Select(f => f.FieldName).Where(row.ContainsKey).ToList();
        }
    }
}
