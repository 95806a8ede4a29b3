namespace NET2CsSQL.BObject
{
    /// <summary>
    /// An external tool of the editor: its name and the path of its program.
    /// </summary>
    public class Tool
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }
}
