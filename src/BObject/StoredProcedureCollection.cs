using System.Collections.Generic;

namespace NET2CsSQL.BObject
{
    /// <summary>
    /// The stored procedures of a database.
    /// </summary>
    public class StoredProcedureCollection : List<StoredProcedure>
    {
    }
}
