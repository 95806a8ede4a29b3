/*
 * Tests ManagementSqlServer. LoadDatabase runs a fixed script and then Load, and each test's
 * database is a file in its own TempFolder, named through Initial Catalog. The tests check type
 * mapping, keys, relations, levels, views and rows. They also check that FindStordProcedures
 * returns the stored procedures' text unchanged, and which events statements and queries raise.
 */
using System.Data;
using NET2CsSQL.BData;
using NET2CsSQL.BObject;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Jobs 11 to 13: SQL Server through the SqlClient stand-in.
    /// </summary>
    public class SqlServerTests
    {
        private const string sGetCustomers = "CREATE PROCEDURE GetCustomers AS\r\nSELECT [Id], [Name]\r\nFROM [Customer]\r\n";
        private const string sCountOrders = "CREATE PROCEDURE [CountOrders] AS\nSELECT COUNT(*) FROM [Orders]";

        /// <summary>
        /// Makes the database through ExecuteRequestNonQuery, then loads it.
        /// </summary>
        private static Project LoadDatabase(ManagementSqlServer oSqlServer, string sConnection)
        {
            // Tables come first, then the view and procedures that use them, then the inserts. The
            // inserts give explicit Id values even though the columns are IDENTITY, so the
            // expected values are known.
            foreach (string sRequest in new[]
            {
                "CREATE TABLE [Customer] ([Id] int IDENTITY (1,1) PRIMARY KEY, [Name] varchar(40) NOT NULL, [Notes] text, [Active] bit,"
                    + " [Born] datetime, [Balance] decimal(10,2), [Photo] image, [Key] uniqueidentifier, [Level] tinyint)",
                "CREATE TABLE [Orders] ([OrderId] int IDENTITY (1,1) PRIMARY KEY, [CustomerId] int NOT NULL, [Label] varchar(20),"
                    + " CONSTRAINT [FK_Orders_Customer] FOREIGN KEY ([CustomerId]) REFERENCES [Customer] ([Id]))",
                "CREATE VIEW [CustomerOrders] AS SELECT [Customer].[Name], [Orders].[Label] FROM [Customer] JOIN [Orders] ON [Orders].[CustomerId] = [Customer].[Id]",
                sGetCustomers,
                sCountOrders,
                "INSERT INTO [Customer] ([Id], [Name]) VALUES (1, 'Ann')",
                "INSERT INTO [Orders] ([OrderId], [CustomerId], [Label]) VALUES (1, 1, 'First')",
            })
            {
                Assert.True(oSqlServer.ExecuteRequestNonQuery(sRequest, sConnection));
            }
            return oSqlServer.Load(sConnection);
        }

        /// <summary>
        /// Initial Catalog is a file path inside the temp folder, so each test gets a fresh
        /// database.
        /// </summary>
        private static string Connection(TempFolder oFolder) => "Data Source=localhost;Initial Catalog=" + oFolder.File("shop.db") + ";Integrated Security=True";

        [Fact]
        public void LoadGivesTablesColumnsKeysRelationsLevelsAndViews()
        {
            using TempFolder oFolder = new TempFolder();

            Project oProject = LoadDatabase(new ManagementSqlServer(), Connection(oFolder));

            Assert.Equal(new[] { "Customer", "Orders" }, oProject.Tables.Select(oTable => oTable.TableName));
            Table oCustomer = oProject.Tables[0];
            // varchar(40) becomes char(40), decimal(10,2) becomes decimal, and tinyint becomes
            // int; text, bit, datetime, image and uniqueidentifier keep their names.
            Assert.Equal(new[] { "Id:int", "Name:char(40)", "Notes:text", "Active:bit", "Born:datetime", "Balance:decimal", "Photo:image", "Key:uniqueidentifier", "Level:int" },
                oCustomer.Columns.Select(oColumn => oColumn.ColumnName + ":" + oColumn.Type));
            Assert.True(oCustomer.Columns[0].isPrimaryKey && oCustomer.Columns[0].isAutoIncrement && oCustomer.isAutoIncrement);
            Assert.False(oCustomer.Columns[1].isAllowDbNull);
            Assert.True(oCustomer.Columns[2].isAllowDbNull);
            Relation oRelation = oProject.Tables[1].Relations.Single();
            Assert.Equal("Orders.CustomerId>Customer.Id", oRelation.ChildTableName + "." + oRelation.ForeignKeyChildTableColumnName + ">" + oRelation.ParentTableName + "." + oRelation.PrimaryKeyParentTableColumnName);
            // The expected levels match the Access load: 1 for Customer and 3 for Orders.
            Assert.Equal(new[] { 1, 3 }, oProject.Tables.Select(oTable => oTable.IntegrityLevel));
            View oView = oProject.Views.Single();
            Assert.Equal("CustomerOrders", oView.ViewName);
            Assert.Equal(new[] { "Name:char(40)", "Label:char(20)" }, oView.Columns.Select(oColumn => oColumn.ColumnName + ":" + oColumn.Type));
            // Only the first two cells are compared, because the other columns were never set by
            // the insert.
            Assert.Equal("1|Ann", string.Join("|", oCustomer.Rows.Single().Cells.Take(2).Select(oCell => oCell.Value)));
            Assert.Equal("1|1|First", string.Join("|", oProject.Tables[1].Rows.Single().Cells.Select(oCell => oCell.Value)));
            // The rows of a view are loaded as well as its columns.
            Assert.Equal("Ann|First", string.Join("|", oView.Rows.Single().Cells.Select(oCell => oCell.Value)));
        }

        [Fact]
        public void FindStordProceduresGivesEachProcedureWithItsWholeText()
        {
            using TempFolder oFolder = new TempFolder();
            ManagementSqlServer oSqlServer = new ManagementSqlServer();
            LoadDatabase(oSqlServer, Connection(oFolder));

            // FindStordProcedures takes no connection string; it is called on the same instance
            // that ran LoadDatabase.
            StoredProcedureCollection aProcedures = oSqlServer.FindStordProcedures();

            // The list is sorted before comparing, so the order in which procedures are returned
            // does not matter; each Value is the full CREATE PROCEDURE text.
            Assert.Equal(new[] { "CountOrders:" + sCountOrders, "GetCustomers:" + sGetCustomers },
                aProcedures.Select(oProcedure => oProcedure.Name + ":" + oProcedure.Value).Order());
            // The connection was closed again, so the list can be asked for once more.
            Assert.Equal(2, oSqlServer.FindStordProcedures().Count);
        }

        [Fact]
        public void StatementsAndQueriesReportTheirResult()
        {
            using TempFolder oFolder = new TempFolder();
            ManagementSqlServer oSqlServer = new ManagementSqlServer();
            LoadDatabase(oSqlServer, Connection(oFolder));
            List<string> aEvents = new List<string>();
            // The handler is attached after LoadDatabase, so the script's events are not recorded.
            oSqlServer.EventDelegueGenerationProgress += (sRequest, sMessage, bError) => aEvents.Add(bError + " " + sRequest);

            DataTable oRows = oSqlServer.ExecuteFillRequest("SELECT [Name], [Label] FROM [CustomerOrders]", Connection(oFolder));
            // A failed statement returns false rather than throwing.
            bool bSuccess = oSqlServer.ExecuteRequestNonQuery("INSERT INTO [Missing] VALUES (1)", Connection(oFolder));

            Assert.Equal("Ann|First", string.Join("|", oRows.Rows.Cast<DataRow>().Single().ItemArray));
            // A query runs on the database that its own connection string names.
            Assert.Single(new ManagementSqlServer().ExecuteFillRequest("SELECT * FROM [Customer]", Connection(oFolder)).Rows);
            Assert.False(bSuccess);
            // Exactly one event per call, in call order; only the failed insert carries True.
            Assert.Equal(new[] { "False SELECT [Name], [Label] FROM [CustomerOrders]", "True INSERT INTO [Missing] VALUES (1)" }, aEvents);
        }
    }
}
