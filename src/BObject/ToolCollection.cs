using System.Collections.Generic;

namespace NET2CsSQL.BObject
{
    /// <summary>
    /// The external tools of the editor.
    /// </summary>
    public class ToolCollection : List<Tool>
    {
    }
}
