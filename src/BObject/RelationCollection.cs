using System.Collections.Generic;

namespace NET2CsSQL.BObject
{
    /// <summary>
    /// The foreign keys, one per column pair.
    /// </summary>
    public class RelationCollection : List<Relation>
    {
    }
}
