// Stand-in core, not a real client: the SQLite connection (Microsoft.Data.Sqlite) that the OLE DB
// and SQL Server stand-ins of this folder hand their SQL work on to.
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    /// <summary>
    /// A connection whose database is a SQLite file that the connection string names. Each Open
    /// opens the file anew, so a closed connection can be opened again.
    /// </summary>
    public abstract class SqliteConnectionCore : DbConnection
    {
        #region Private

        private string sConnectionString = string.Empty;

        #endregion

        /// <summary>
        /// The SQLite connection of the last Open; commands run on it.
        /// </summary>
        internal SqliteConnection SqliteConnection { get; private set; }

        public override string ConnectionString
        {
            get { return sConnectionString; }
            set { sConnectionString = value ?? string.Empty; }
        }

        public override string Database => string.Empty;
        public override string DataSource => FilePath(Builder());
        public override string ServerVersion => "SQLite";
        public override ConnectionState State => SqliteConnection?.State ?? ConnectionState.Closed;

        #region Provider

        /// <summary>
        /// The SQLite file that the connection string names.
        /// </summary>
        protected abstract string FilePath(DbConnectionStringBuilder oBuilder);

        /// <summary>
        /// The TABLE_TYPE of a table in the schema lists: the provider's word for it.
        /// </summary>
        protected abstract string TableType { get; }

        /// <summary>
        /// Added to each name in the schema lists.
        /// </summary>
        protected virtual string TableSuffix => string.Empty;

        /// <summary>
        /// Runs after each Open, on the open SQLite file.
        /// </summary>
        protected virtual void Prepare()
        {
        }

        /// <summary>
        /// Rewrites a command's SQL in the provider's dialect into SQLite's, before it runs.
        /// </summary>
        internal virtual void Translate(SqliteCommand oCommand)
        {
        }

        #endregion

        #region Connection

        protected DbConnectionStringBuilder Builder()
        {
            return new DbConnectionStringBuilder { ConnectionString = sConnectionString };
        }

        /// <summary>
        /// Throws InvalidOperationException on an open connection, as the real clients do.
        /// </summary>
        public override void Open()
        {
            if (State == ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            }
            SqliteConnection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FilePath(Builder()), Pooling = false }.ToString());
            SqliteConnection.Open();
            Prepare();
        }

        public override void Close()
        {
            SqliteConnection?.Close();
        }

        public override void ChangeDatabase(string sDatabaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel eIsolationLevel)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Schema

        /// <summary>
        /// "views" lists the views; any other collection lists the tables and the views.
        /// </summary>
        public override DataTable GetSchema(string sCollectionName)
        {
            return ListTables(string.Equals(sCollectionName, "views", StringComparison.OrdinalIgnoreCase) ? "VIEW" : null);
        }

        /// <summary>
        /// A row per table and view (TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE), kept to
        /// one TABLE_TYPE when it is given. SQLite's own tables and the stand-in's are left out.
        /// </summary>
        protected DataTable ListTables(object oTableType)
        {
            return Load("SELECT * FROM (SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, name || @suffix AS TABLE_NAME,"
                + " CASE type WHEN 'view' THEN 'VIEW' ELSE @table END AS TABLE_TYPE FROM main.sqlite_master"
                + " WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name <> 'StandInProcedures')"
                + " WHERE @type IS NULL OR TABLE_TYPE = @type ORDER BY TABLE_NAME",
                new SqliteParameter("@suffix", TableSuffix), new SqliteParameter("@table", TableType),
                new SqliteParameter("@type", oTableType ?? DBNull.Value));
        }

        /// <summary>
        /// Reads a query of the stand-in's own into a table.
        /// </summary>
        protected DataTable Load(string sQuery, params SqliteParameter[] aParameters)
        {
            DataTable oTable = new DataTable();
            using (SqliteCommand oCommand = new SqliteCommand(sQuery, SqliteConnection))
            {
                oCommand.Parameters.AddRange(aParameters);
                using (SqliteDataReader oReader = oCommand.ExecuteReader())
                {
                    oTable.Load(oReader);
                }
            }
            return oTable;
        }

        #endregion
    }
}
