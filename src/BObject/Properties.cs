namespace NET2CsSQL.BObject
{
    /// <summary>
    /// The data source and connection string that a trace report names.
    /// </summary>
    public class Properties
    {
        public string DataSource { get; set; }
        public string ConnectionString { get; set; }
    }
}
