using System.Collections.Generic;

namespace NET2CsSQL.BObject
{
    /// <summary>
    /// The rows of a table or a view.
    /// </summary>
    public class RowCollection : List<Row>
    {
    }
}
