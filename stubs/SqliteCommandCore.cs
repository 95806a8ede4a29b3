// Stand-in core, not a real client: the command that the OLE DB and SQL Server stand-ins of this
// folder run on SQLite (Microsoft.Data.Sqlite).
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    /// <summary>
    /// A command that runs its SQL, as its connection translates it, on the connection's SQLite
    /// file. SQLite's errors reach the caller as the provider's exception.
    /// </summary>
    public abstract class SqliteCommandCore : DbCommand
    {
        #region Private

        // Only holds the parameters that a caller adds; each run copies them to its own command.
        private readonly SqliteCommand oParameterHolder = new SqliteCommand();

        #endregion

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection => Parameters;
        public new SqliteParameterCollection Parameters => oParameterHolder.Parameters;

        #region Provider

        protected abstract DbDataReader CreateReader(SqliteDataReader oReader, SqliteConnection oConnection);

        protected abstract DbException CreateException(string sMessage);

        #endregion

        #region Execution

        public override int ExecuteNonQuery()
        {
            return Run(oCommand => oCommand.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            return Run(oCommand => oCommand.ExecuteScalar());
        }

        /// <summary>
        /// The behaviour is not handed on: SQLite has no key-info mode, and the reader's schema
        /// table gives the key information itself.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior eBehavior)
        {
            return Run(oCommand => CreateReader(oCommand.ExecuteReader(), oCommand.Connection));
        }

        /// <summary>
        /// Runs the translated SQL with the caller's parameters. A connection that was never opened
        /// gives SQLite's InvalidOperationException.
        /// </summary>
        private T Run<T>(Func<SqliteCommand, T> fExecute)
        {
            SqliteConnectionCore oConnection = (SqliteConnectionCore)Connection;
            SqliteCommand oCommand = new SqliteCommand(CommandText, oConnection.SqliteConnection);
            foreach (SqliteParameter oParameter in Parameters)
            {
                oCommand.Parameters.AddWithValue(oParameter.ParameterName, oParameter.Value);
            }
            oConnection.Translate(oCommand);
            try
            {
                return fExecute(oCommand);
            }
            catch (SqliteException oE)
            {
                throw CreateException(oE.Message);
            }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqliteParameter();
        }

        #endregion
    }
}
