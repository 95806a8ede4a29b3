namespace NET2CsSQL.BObject
{
    /// <summary>
    /// A value of a row: a reader's value as read, or a string read from an XML file.
    /// </summary>
    public class Cell
    {
        public object Value { get; set; }
    }
}
