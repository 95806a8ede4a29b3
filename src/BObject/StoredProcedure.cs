namespace NET2CsSQL.BObject
{
    /// <summary>
    /// A stored procedure: its name and its whole text.
    /// </summary>
    public class StoredProcedure
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
