namespace NET2CsSQL.BObject
{
    /// <summary>
    /// A table with its columns, rows and the foreign keys it holds. IntegrityLevel starts at 0,
    /// the level of a table that neither references nor is referenced. Generate starts true, so
    /// that ManagementXml.GenerateXml writes the table unless a caller clears it.
    /// </summary>
    public class Table
    {
        public string TableName { get; set; }
        public ColumnCollection Columns { get; set; } = new ColumnCollection();
        public RowCollection Rows { get; set; } = new RowCollection();
        public RelationCollection Relations { get; set; } = new RelationCollection();
        public bool isAutoIncrement { get; set; }
        public int IntegrityLevel { get; set; }
        public bool Generate { get; set; } = true;
    }
}
