// Stand-in for System.Data.OleDb.OleDbDataAdapter (Windows only): fills a table through the
// OleDbCommand stand-in.
using System.Data.Common;

namespace System.Data.OleDb
{
    public class OleDbDataAdapter : DbDataAdapter
    {
    }
}
