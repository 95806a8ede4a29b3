// Stand-in for System.Data.OleDb.OleDbSchemaGuid (Windows only): the schema lists that the
// OleDbConnection stand-in gives.
namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = Guid.NewGuid();
        public static readonly Guid Foreign_Keys = Guid.NewGuid();
    }
}
