// Stand-in for System.Data.SqlClient.SqlCommand (no SQL Server here): runs its SQL on the SQLite
// file of its SqlConnection stand-in.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Stubs;

namespace System.Data.SqlClient
{
    public class SqlCommand : SqliteCommandCore
    {
        public SqlCommand()
        {
        }

        public SqlCommand(string sCommandText, SqlConnection oConnection)
        {
            CommandText = sCommandText;
            Connection = oConnection;
        }

        public new SqlDataReader ExecuteReader()
        {
            return (SqlDataReader)base.ExecuteReader();
        }

        /// <summary>
        /// The behaviour is ignored in this stub, so CloseConnection leaves the connection open,
        /// unlike the real SqlCommand.
        /// </summary>
        public new SqlDataReader ExecuteReader(CommandBehavior eBehavior)
        {
            return (SqlDataReader)base.ExecuteReader(eBehavior);
        }

        protected override DbDataReader CreateReader(SqliteDataReader oReader, SqliteConnection oConnection)
        {
            return new SqlDataReader(oReader, oConnection);
        }

        protected override DbException CreateException(string sMessage)
        {
            return new SqlException(sMessage);
        }
    }
}
