// Stand-in for System.Data.SqlClient.SqlDataAdapter (no SQL Server here): fills a table through the
// SqlCommand stand-in.
using System.Data.Common;

namespace System.Data.SqlClient
{
    public class SqlDataAdapter : DbDataAdapter
    {
    }
}
