// Stand-in for System.Data.OleDb.OleDbConnection, whose Access and Excel engines run on Windows
// only: the SQLite file that Data Source names stands for the database, or for the workbook when
// Extended Properties name Excel. Provider is read and ignored.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Stubs;

namespace System.Data.OleDb
{
    /// <summary>
    /// In a workbook each sheet X is listed as "X$", and [X$] in SQL stands for it, as Excel's
    /// provider has it; CREATE TABLE [X] makes sheet X.
    /// </summary>
    public class OleDbConnection : SqliteConnectionCore
    {
        public OleDbConnection()
        {
        }

        public OleDbConnection(string sConnectionString)
        {
            ConnectionString = sConnectionString;
        }

        private bool IsWorkbook
        {
            get
            {
                return Builder().TryGetValue("Extended Properties", out object oProperties)
                    && oProperties.ToString().IndexOf("Excel", StringComparison.OrdinalIgnoreCase) != -1;
            }
        }

        protected override string FilePath(DbConnectionStringBuilder oBuilder) => oBuilder["Data Source"].ToString();
        protected override string TableType => "TABLE";
        protected override string TableSuffix => IsWorkbook ? "$" : string.Empty;

        internal override void Translate(SqliteCommand oCommand)
        {
            if (IsWorkbook)
            {
                oCommand.CommandText = Regex.Replace(oCommand.CommandText, @"\[([^\]]*)\$\]", "[$1]");
            }
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OleDbCommand(string.Empty, this);
        }

        /// <summary>
        /// Tables: the rows of GetSchema("tables"), kept to the TABLE_TYPE of the fourth
        /// restriction when it is given. Foreign_Keys: a row per foreign-key column pair.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid oSchema, object[] aRestrictions)
        {
            if (oSchema == OleDbSchemaGuid.Tables)
            {
                return ListTables(aRestrictions != null && aRestrictions.Length > 3 ? aRestrictions[3] : null);
            }
            return Load("SELECT m.name AS FK_TABLE_NAME, f.\"from\" AS FK_COLUMN_NAME, f.\"table\" AS PK_TABLE_NAME, f.\"to\" AS PK_COLUMN_NAME"
                + " FROM main.sqlite_master m, pragma_foreign_key_list(m.name) f WHERE m.type = 'table' ORDER BY m.name, f.id, f.seq");
        }
    }
}
