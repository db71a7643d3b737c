/*
 * Holds at most one connection and one transaction for a DatabaseBase. BeginTransaction opens the
 * connection on first use. Commit and rollback end the transaction but keep the connection for the
 * next one, and CloseTransaction disposes both.
 */
using System.Data.Common;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// The connection of a database and its open transaction.
    /// </summary>
    public class DbInstance
    {
        private readonly DbAccess access;

        public DbInstance(DbAccess access)
        {
            this.access = access;
        }

        public DbConnection Connection { get; private set; }

        public DbTransaction Transaction { get; private set; }

        public void BeginTransaction()
        {
            // The connection survives committed and rolled-back transactions, so only the first
            // call opens it.
            if (Connection == null)
            {
                Connection = access.OpenConnection();
            }
            Transaction = Connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            if (Transaction != null)
            {
                Transaction.Commit();
                EndTransaction();
            }
        }

        /// <summary>
        /// Does nothing when no transaction is open, so a catch block can call it whether or not
        /// BeginTransaction ran.
        /// </summary>
        public void RollBackTransaction()
        {
            if (Transaction != null)
            {
                Transaction.Rollback();
                EndTransaction();
            }
        }

        /// <summary>
        /// Ends the transaction, rolling back what is not committed, and closes the connection.
        /// </summary>
        public void CloseTransaction()
        {
            EndTransaction();
            // Also works when no connection was ever opened.
            if (Connection != null)
            {
                Connection.Dispose();
                Connection = null;
            }
        }

        private void EndTransaction()
        {
            if (Transaction != null)
            {
                Transaction.Dispose();
                Transaction = null;
            }
        }
    }
}
