namespace NET2CsSQL.BObject
{
    /// <summary>
    /// A view with its columns, rows and relations.
    /// </summary>
    public class View
    {
        public string ViewName { get; set; }
        public ColumnCollection Columns { get; set; } = new ColumnCollection();
        public RowCollection Rows { get; set; } = new RowCollection();
        public RelationCollection Relations { get; set; } = new RelationCollection();
        public bool isAutoIncrement { get; set; }
    }
}
