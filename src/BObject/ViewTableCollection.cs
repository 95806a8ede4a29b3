using System.Collections.Generic;

namespace NET2CsSQL.BObject
{
    /// <summary>
    /// The views of a project.
    /// </summary>
    public class ViewTableCollection : List<View>
    {
    }
}
