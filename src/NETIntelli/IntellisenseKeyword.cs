namespace NETIntelli
{
    /// <summary>
    /// A keyword of the editor's completion list.
    /// </summary>
    public class IntellisenseKeyword
    {
        public string Name { get; set; }
    }
}
