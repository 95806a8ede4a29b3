// Stand-in for System.Data.OleDb.OleDbCommand (Windows only): runs its SQL on the SQLite file of
// its OleDbConnection stand-in.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Stubs;

namespace System.Data.OleDb
{
    public class OleDbCommand : SqliteCommandCore
    {
        public OleDbCommand()
        {
        }

        public OleDbCommand(string sCommandText, OleDbConnection oConnection)
        {
            CommandText = sCommandText;
            Connection = oConnection;
        }

        public new OleDbDataReader ExecuteReader()
        {
            return (OleDbDataReader)base.ExecuteReader();
        }

        /// <summary>
        /// The behaviour is ignored in this stub, so CloseConnection leaves the connection open,
        /// unlike the real OleDbCommand.
        /// </summary>
        public new OleDbDataReader ExecuteReader(CommandBehavior eBehavior)
        {
            return (OleDbDataReader)base.ExecuteReader(eBehavior);
        }

        protected override DbDataReader CreateReader(SqliteDataReader oReader, SqliteConnection oConnection)
        {
            return new OleDbDataReader(oReader, oConnection);
        }

        protected override DbException CreateException(string sMessage)
        {
            return new OleDbException(sMessage);
        }
    }
}
