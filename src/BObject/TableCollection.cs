using System.Collections.Generic;

namespace NET2CsSQL.BObject
{
    /// <summary>
    /// The tables of a project.
    /// </summary>
    public class TableCollection : List<Table>
    {
    }
}
