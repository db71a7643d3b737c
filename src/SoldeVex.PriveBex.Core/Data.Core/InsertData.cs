/*
 * Each instance makes one DatabaseBase at construction, so its connection and transaction in
 * Database carry over between SaveTableData calls. A call switches transactions on or off, builds
 * a SolreraDataTable from the table's columns and the given rows, and saves it. Errors roll back
 * and go into message instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Data.Access;

namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// Saves rows into a table on one connection, which stays open between calls until a call
    /// asks to close it.
    /// </summary>
    public class InsertData
    {
        private readonly DatabaseBase db = (DatabaseBase)DatabaseFactory.Create();

        public void SaveTableData(string tableName, List<Dictionary<string, object>> data, ActionSave action, bool isTransact, bool isCloseConnection, string token, ref SolreraMessage message)
        {
            try
            {
                db.EnableTransaction = isTransact;
                if (isTransact)
                {
                    // Runs before the table is built, so the structure query below already goes
                    // through the transaction's connection.
                    db.Database.BeginTransaction();
                }
                SolreraDataTable table = new SolreraDataTable(db, tableName);
                // The columns come from INFORMATION_SCHEMA, so a table name that does not exist
                // gives an empty list here.
                table.FieldStructure = db.GetTableStructure(tableName).ToList();
                table.NewDataRows = data;
                table.Save();
            }
            catch (Exception ex)
            {
                // RollBackTransaction does nothing when no transaction is open, so this line also
                // serves calls made without one.
                db.Database.RollBackTransaction();
                message.type = MessageType.Error;
                message.text = ex.Message;
            }
            finally
            {
                // Runs after success and failure alike.
                if (isCloseConnection)
                {
                    db.Database.CloseTransaction();
                }
            }
        }
    }
}
