// Stand-in for System.Data.SqlClient.SqlDataReader (no SQL Server here): SQLite's reader, with the
// schema table that an engine gives.
using Microsoft.Data.Sqlite;
using Stubs;

namespace System.Data.SqlClient
{
    public class SqlDataReader : SqliteReaderCore
    {
        internal SqlDataReader(SqliteDataReader oReader, SqliteConnection oConnection) : base(oReader, oConnection)
        {
        }
    }
}
