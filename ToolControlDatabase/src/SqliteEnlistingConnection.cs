using System;
using System.Data;
using System.Transactions;
using Microsoft.Data.Sqlite;

namespace ToolControlDatabase
{
    /// <summary>
    /// The device's SQLite connection. Microsoft.Data.Sqlite takes no part in System.Transactions,
    /// while the device code enlists an open connection in the ambient transaction by hand
    /// (EnlistTransaction), as it does on SQL Server: here the enlistment begins an SQLite
    /// transaction that the ambient one commits or rolls back when its scope ends.
    /// </summary>
    internal sealed class SqliteEnlistingConnection : SqliteConnection, IEnlistmentNotification
    {
        private Transaction mEnlistedIn;

        public SqliteEnlistingConnection(string connectionString) : base(connectionString)
        {
        }

        public override void EnlistTransaction(Transaction transaction)
        {
            if (transaction == null || transaction == mEnlistedIn)
            {
                return;
            }
            if (mEnlistedIn != null)
            {
                throw new InvalidOperationException("The connection is already enlisted in another transaction.");
            }

            Run("BEGIN");
            mEnlistedIn = transaction;
            transaction.EnlistVolatile(this, EnlistmentOptions.None);
        }

        void IEnlistmentNotification.Prepare(PreparingEnlistment preparingEnlistment)
        {
            preparingEnlistment.Prepared();
        }

        void IEnlistmentNotification.Commit(Enlistment enlistment)
        {
            End("COMMIT");
            enlistment.Done();
        }

        void IEnlistmentNotification.Rollback(Enlistment enlistment)
        {
            End("ROLLBACK");
            enlistment.Done();
        }

        void IEnlistmentNotification.InDoubt(Enlistment enlistment)
        {
            End("ROLLBACK");
            enlistment.Done();
        }

        /// <summary>
        /// A connection closed first has already dropped its open SQLite transaction.
        /// </summary>
        private void End(string statement)
        {
            mEnlistedIn = null;
            if (State == ConnectionState.Open)
            {
                Run(statement);
            }
        }

        private void Run(string statement)
        {
            using (SqliteCommand command = CreateCommand())
            {
                command.CommandText = statement;
                command.ExecuteNonQuery();
            }
        }
    }
}
