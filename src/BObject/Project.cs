namespace NET2CsSQL.BObject
{
    /// <summary>
    /// A database schema as loaded by a driver: its tables and views. Both start empty, since a
    /// driver may set only one of them.
    /// </summary>
    public class Project
    {
        public TableCollection Tables { get; set; } = new TableCollection();
        public ViewTableCollection Views { get; set; } = new ViewTableCollection();
    }
}
