using System.Collections.Generic;

namespace NET2CsSQL.BObject
{
    /// <summary>
    /// The cells of a row, in column order.
    /// </summary>
    public class CellCollection : List<Cell>
    {
    }
}
