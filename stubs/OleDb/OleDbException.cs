// Stand-in for System.Data.OleDb.OleDbException (Windows only): a statement that fails in the
// OleDbCommand stand-in throws it, with SQLite's message.
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbException : DbException
    {
        internal OleDbException(string sMessage) : base(sMessage)
        {
        }
    }
}
