// Stand-in for System.Data.OleDb.OleDbDataReader (Windows only): SQLite's reader, with the schema
// table that an engine gives.
using Microsoft.Data.Sqlite;
using Stubs;

namespace System.Data.OleDb
{
    public class OleDbDataReader : SqliteReaderCore
    {
        internal OleDbDataReader(SqliteDataReader oReader, SqliteConnection oConnection) : base(oReader, oConnection)
        {
        }
    }
}
