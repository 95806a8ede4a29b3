using System.Collections.Generic;

namespace NETIntelli
{
    /// <summary>
    /// The keywords of the editor's completion list.
    /// </summary>
    public class IntellisenseKeywordCollection : List<IntellisenseKeyword>
    {
    }
}
