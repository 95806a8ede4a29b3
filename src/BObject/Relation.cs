namespace NET2CsSQL.BObject
{
    /// <summary>
    /// One column pair of a foreign key: the child table's column and the parent table's key
    /// column it references.
    /// </summary>
    public class Relation
    {
        public string ChildTableName { get; set; }
        public string ForeignKeyChildTableColumnName { get; set; }
        public string ParentTableName { get; set; }
        public string PrimaryKeyParentTableColumnName { get; set; }
    }
}
