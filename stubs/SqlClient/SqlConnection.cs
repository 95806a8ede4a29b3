// Stand-in for System.Data.SqlClient.SqlConnection, since no SQL Server can be had here: the SQLite
// file that Initial Catalog (or Database) names stands for the database. Server and security
// keywords are read and ignored. The catalog views and procedures that the back end asks for
// (sysobjects, syscolumns, sysforeignkeys, CREATE PROCEDURE, sp_helptext) are made on SQLite.
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Stubs;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnectionCore
    {
        protected override string FilePath(DbConnectionStringBuilder oBuilder)
        {
            return (oBuilder.TryGetValue("Initial Catalog", out object oFile) ? oFile : oBuilder["Database"]).ToString();
        }

        protected override string TableType => "BASE TABLE";

        /// <summary>
        /// A procedure's text is kept in the database file; the catalog views are TEMP views of
        /// this connection, over SQLite's schema. sp_helptext gives a procedure's lines in order,
        /// each with its line break.
        /// </summary>
        protected override void Prepare()
        {
            using (SqliteCommand oCommand = new SqliteCommand(
                "CREATE TABLE IF NOT EXISTS StandInProcedures (name TEXT PRIMARY KEY, text TEXT NOT NULL);"
                + " CREATE TEMP VIEW IF NOT EXISTS sysobjects AS SELECT rowid AS id, name, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS type"
                + " FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name <> 'StandInProcedures'"
                + " UNION ALL SELECT -rowid, name, 'P' FROM StandInProcedures;"
                + " CREATE TEMP VIEW IF NOT EXISTS syscolumns AS SELECT o.id, c.cid + 1 AS colid, c.name FROM sysobjects o, pragma_table_info(o.name) c WHERE o.type <> 'P';"
                + " CREATE TEMP VIEW IF NOT EXISTS sysforeignkeys AS SELECT o.id AS fkeyid, r.id AS rkeyid, fc.colid AS fkey, rc.colid AS rkey"
                + " FROM sysobjects o, pragma_foreign_key_list(o.name) f JOIN sysobjects r ON r.name = f.\"table\""
                + " JOIN syscolumns fc ON fc.id = o.id AND fc.name = f.\"from\" JOIN syscolumns rc ON rc.id = r.id AND rc.name = f.\"to\";"
                + " CREATE TEMP VIEW IF NOT EXISTS sp_helptext AS WITH RECURSIVE lines(name, line, Text, rest) AS"
                + " (SELECT name, 0, NULL, text FROM StandInProcedures UNION ALL SELECT name, line + 1,"
                + " substr(rest, 1, instr(rest || char(10), char(10))), substr(rest, instr(rest || char(10), char(10)) + 1) FROM lines WHERE rest <> '')"
                + " SELECT name, line, Text FROM lines WHERE line > 0;", SqliteConnection))
            {
                oCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// CREATE PROCEDURE name AS … keeps the whole statement as the procedure's text, and
        /// EXEC sp_helptext reads it back.
        /// </summary>
        internal override void Translate(SqliteCommand oCommand)
        {
            Match oProcedure = Regex.Match(oCommand.CommandText, @"^\s*CREATE\s+PROC(?:EDURE)?\s+\[?([^\s\]]+)", RegexOptions.IgnoreCase);
            if (oProcedure.Success)
            {
                oCommand.Parameters.AddWithValue("@StandInName", oProcedure.Groups[1].Value);
                oCommand.Parameters.AddWithValue("@StandInText", oCommand.CommandText);
                oCommand.CommandText = "INSERT INTO StandInProcedures (name, text) VALUES (@StandInName, @StandInText)";
            }
            oCommand.CommandText = Regex.Replace(oCommand.CommandText, @"^\s*EXEC(?:UTE)?\s+sp_helptext\s+(\S+)\s*$",
                "SELECT Text FROM sp_helptext WHERE name = $1 ORDER BY line", RegexOptions.IgnoreCase);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCommand(string.Empty, this);
        }
    }
}
