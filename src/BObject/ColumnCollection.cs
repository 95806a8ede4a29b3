using System.Collections.Generic;

namespace NET2CsSQL.BObject
{
    /// <summary>
    /// The columns of a table or a view.
    /// </summary>
    public class ColumnCollection : List<Column>
    {
    }
}
