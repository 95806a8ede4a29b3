namespace NET2CsSQL.BObject
{
    /// <summary>
    /// A row of a table or a view.
    /// </summary>
    public class Row
    {
        public CellCollection Cells { get; set; } = new CellCollection();
    }
}
