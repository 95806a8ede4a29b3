namespace NET2CsSQL.BObject
{
    /// <summary>
    /// A column and its SQL type, such as "char(50)" or "int".
    /// </summary>
    public class Column
    {
        public string ColumnName { get; set; }
        public string Type { get; set; }
        public bool isAllowDbNull { get; set; }
        public bool isPrimaryKey { get; set; }
        public bool isAutoIncrement { get; set; }
    }
}
