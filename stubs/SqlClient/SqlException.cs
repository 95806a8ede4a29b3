// Stand-in for System.Data.SqlClient.SqlException (no SQL Server here): a statement that fails in
// the SqlCommand stand-in throws it, with SQLite's message.
using System.Data.Common;

namespace System.Data.SqlClient
{
    public sealed class SqlException : DbException
    {
        internal SqlException(string sMessage) : base(sMessage)
        {
        }
    }
}
