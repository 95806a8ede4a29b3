using System.Collections.Generic;

namespace NET2CsSQL.Trace
{
    /// <summary>
    /// The traces that a report lists, in order.
    /// </summary>
    public class TraceCollection : List<Trace>
    {
    }
}
