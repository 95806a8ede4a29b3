/*
 * Tests that ManagementAccess and ManagementExcel can build a database or workbook from
 * statements, read it back into a Project, and report each statement's outcome through
 * EventDelegueGenerationProgress. Each test makes its own TempFolder and builds connection strings
 * that name a file inside it, so tests share no data. The Access tests first run the
 * aAccessDatabase script. The Excel tests first pass SQL Server style statements through
 * CleanRequest, then execute them. A failure is checked two ways: by the boolean a call returns
 * and by the bError flag that its event carries.
 */
using System.Data;
using System.Data.OleDb;
using NET2CsSQL.BData;
using NET2CsSQL.BObject;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Jobs 7 to 10: Access and Excel through the OLE DB stand-in.
    /// </summary>
    public class AccessExcelTests
    {
        #region Access

        /// <summary>
        /// Order matters: Orders references Customer, and the view joins both tables, so all three
        /// are created before any insert. The order row uses CustomerId 1, which is Ann's Id, the
        /// first AUTOINCREMENT value. Each insert fills only a few columns, and the row assertions
        /// depend on which ones: Ann sets Name and Active, Bob sets Name and Code.
        /// </summary>
        private static readonly string[] aAccessDatabase =
        {
            "CREATE TABLE Customer (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT(50) NOT NULL, Code CHAR(10), Notes MEMO,"
                + " Active YESNO, Born DATETIME, Balance CURRENCY, Photo LONGBINARY, Rate DOUBLE, Qty BYTE)",
            "CREATE TABLE Orders (OrderId INTEGER PRIMARY KEY AUTOINCREMENT, CustomerId LONG NOT NULL REFERENCES Customer (Id), Label TEXT(20))",
            "CREATE VIEW CustomerOrders AS SELECT Customer.Name, Orders.Label FROM Customer INNER JOIN Orders ON Orders.CustomerId = Customer.Id",
            "INSERT INTO Customer (Name, Active) VALUES ('Ann', 1)",
            "INSERT INTO Customer (Name, Code) VALUES ('Bob', 'B')",
            "INSERT INTO Orders (CustomerId, Label) VALUES (1, 'First')",
        };

        /// <summary>
        /// Every call names the same shop.accdb in the folder, so all statements and loads in a
        /// test work on one file.
        /// </summary>
        private static string AccessConnection(TempFolder oFolder) => "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + oFolder.File("shop.accdb");

        [Fact]
        public void AccessLoadGivesTablesColumnsKeysRelationsLevelsAndViews()
        {
            using TempFolder oFolder = new TempFolder();
            ManagementAccess oAccess = new ManagementAccess();
            // Each statement must succeed on its own; the first failure stops the test at that
            // statement.
            foreach (string sRequest in aAccessDatabase)
            {
                Assert.True(oAccess.ExecuteRequestNonQuery(sRequest, AccessConnection(oFolder)));
            }

            // Load reads the tables, views, relations and rows from the file into one Project.
            Project oProject = oAccess.Load(AccessConnection(oFolder));

            Assert.Equal(new[] { "Customer", "Orders" }, oProject.Tables.Select(oTable => oTable.TableName));
            Table oCustomer = oProject.Tables[0];
            // Access types map to a smaller set of names. TEXT(50) becomes char(50), MEMO becomes
            // text, YESNO becomes bit, CURRENCY and DOUBLE both become decimal, LONGBINARY becomes
            // image, and BYTE becomes int.
            Assert.Equal(new[] { "Id:int", "Name:char(50)", "Code:char(10)", "Notes:text", "Active:bit", "Born:datetime", "Balance:decimal", "Photo:image", "Rate:decimal", "Qty:int" },
                oCustomer.Columns.Select(oColumn => oColumn.ColumnName + ":" + oColumn.Type));
            // Id is declared without NOT NULL, yet it must come back as not nullable, because it
            // is the autoincrement primary key; the table-level flag must also be set.
            Assert.True(oCustomer.Columns[0].isPrimaryKey && oCustomer.Columns[0].isAutoIncrement && !oCustomer.Columns[0].isAllowDbNull);
            Assert.True(oCustomer.isAutoIncrement);
            Assert.False(oCustomer.Columns[1].isAllowDbNull || oCustomer.Columns[1].isPrimaryKey);
            // Code has no NOT NULL, so it must allow nulls.
            Assert.True(oCustomer.Columns[2].isAllowDbNull);
            // The relation is held by the child table Orders. That is why Customer, the parent,
            // has none.
            Relation oRelation = oProject.Tables[1].Relations.Single();
            Assert.Equal("Orders.CustomerId>Customer.Id", oRelation.ChildTableName + "." + oRelation.ForeignKeyChildTableColumnName + ">" + oRelation.ParentTableName + "." + oRelation.PrimaryKeyParentTableColumnName);
            Assert.Empty(oCustomer.Relations);
            // The expected integrity levels are 1 for Customer, which references nothing, and 3
            // for Orders, which references Customer.
            Assert.Equal(new[] { 1, 3 }, oProject.Tables.Select(oTable => oTable.IntegrityLevel));
            View oView = oProject.Views.Single();
            Assert.Equal("CustomerOrders", oView.ViewName);
            // View columns carry the types of the table columns they select.
            Assert.Equal(new[] { "Name:char(50)", "Label:char(20)" }, oView.Columns.Select(oColumn => oColumn.ColumnName + ":" + oColumn.Type));
            // Each row has ten cells joined with "|", and an unset cell shows as an empty string.
            // For Ann the cells are Id 1, Name, two empty cells, Active 1, then five empty cells.
            Assert.Equal(new[] { "1|Ann|||1|||||", "2|Bob|B|||||||" }, oCustomer.Rows.Select(oRow => string.Join("|", oRow.Cells.Select(oCell => oCell.Value))));
            // Writing the loaded project as XML checks that the loaded rows can be exported.
            new ManagementXml().GenerateXml(oProject, oFolder.File("shop.xml"));
            Assert.Contains("<Name>Bob</Name>", File.ReadAllText(oFolder.File("shop.xml")));
        }

        [Fact]
        public void AccessStatementsAndQueriesReportTheirResult()
        {
            using TempFolder oFolder = new TempFolder();
            ManagementAccess oAccess = new ManagementAccess();
            List<string> aEvents = new List<string>();
            // Only the message is kept, so the assertions below check the text of each outcome.
            oAccess.EventDelegueGenerationProgress += (sRequest, sMessage, bError) => aEvents.Add(sMessage);
            foreach (string sRequest in aAccessDatabase)
            {
                Assert.True(oAccess.ExecuteRequestNonQuery(sRequest, AccessConnection(oFolder)));
            }
            oAccess.Load(AccessConnection(oFolder));

            // The query reads through the view, so the join has to resolve.
            DataTable oRows = oAccess.ExecuteFillRequest("SELECT Name, Label FROM CustomerOrders", AccessConnection(oFolder));

            Assert.Equal("Ann|First", string.Join("|", oRows.Rows.Cast<DataRow>().Single().ItemArray));
            // A query runs on the database that its own connection string names.
            Assert.Equal(2, new ManagementAccess().ExecuteFillRequest("SELECT * FROM Customer", AccessConnection(oFolder)).Rows.Count);
            // Every successful call reports the same message text.
            Assert.All(aEvents, sMessage => Assert.Equal("succes .", sMessage));
            // Six script statements plus one fill request give seven events; Load raises none.
            Assert.Equal(aAccessDatabase.Length + 1, aEvents.Count);
        }

        [Fact]
        public void AccessFailuresGiveTheErrorEvent()
        {
            using TempFolder oFolder = new TempFolder();
            ManagementAccess oAccess = new ManagementAccess();
            List<string> aEvents = new List<string>();
            // Each entry is the error flag followed by the message, for example "True error :
            // ...".
            oAccess.EventDelegueGenerationProgress += (sRequest, sMessage, bError) => aEvents.Add(bError + " " + sMessage);

            // Inserting into a table that does not exist must return false rather than throw.
            Assert.False(oAccess.ExecuteRequestNonQuery("INSERT INTO Missing VALUES (1)", AccessConnection(oFolder)));
            // The connection was closed after the failure, so the next statement can open it.
            Assert.True(oAccess.ExecuteRequestNonQuery("CREATE TABLE Customer (Id INTEGER PRIMARY KEY)", AccessConnection(oFolder)));
            // Load finds only the table just created, and it holds no rows.
            Assert.Empty(oAccess.Load(AccessConnection(oFolder)).Tables.Single().Rows);
            DataTable oRows = oAccess.ExecuteFillRequest("SELECT * FROM Missing", AccessConnection(oFolder));

            Assert.Equal(0, oRows.Rows.Count);
            // Both failures carry True and the "error : " prefix before the provider's text. The
            // success in between carries False and "succes .".
            Assert.Equal(new[] { "True error : SQLite Error 1: 'no such table: Missing'.", "False succes .", "True error : SQLite Error 1: 'no such table: Missing'." }, aEvents);
        }

        #endregion

        #region Excel

        /// <summary>
        /// HDR=YES tells the ACE provider that the first row of a sheet holds the column names.
        /// </summary>
        private static string ExcelConnection(TempFolder oFolder) => "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + oFolder.File("book.xlsx") + ";Extended Properties=\"Excel 12.0 Xml;HDR=YES\"";

        [Fact]
        public void ExcelCleanRequestWritesASheetThatGetProjectAndExecuteFillRequestRead()
        {
            using TempFolder oFolder = new TempFolder();
            ManagementExcel oExcel = new ManagementExcel();
            string sCreate = oExcel.CleanRequest("CREATE TABLE [Clients] (\r\n[Id] int IDENTITY (1,1) NOT NULL,\r\n[Active] bit NULL,\r\n[Born] datetime NULL,\r\n[Name] varchar(50) NULL\r\n)");
            // For an INSERT, CleanRequest adds "$" to the table name so that it names the sheet;
            // the CREATE TABLE keeps [Clients] unchanged.
            string sInsert = oExcel.CleanRequest("INSERT INTO [Clients] ([Id],[Active],[Born],[Name]) VALUES ('1','1','2020-01-01','Ann')");

            Assert.Equal("CREATE TABLE [Clients] ([Id] char(250),[Active] char(250),[Born] char(250),[Name] varchar(50))", sCreate);
            Assert.Equal("INSERT INTO [Clients$] ([Id],[Active],[Born],[Name]) VALUES ('1','1','2020-01-01','Ann')", sInsert);
            Assert.True(oExcel.ExecuteRequestNonQuery(sCreate, ExcelConnection(oFolder)));
            Assert.True(oExcel.ExecuteRequestNonQuery(sInsert, ExcelConnection(oFolder)));

            // GetProject reads the workbook back, and the sheet name comes back without its "$".
            Project oProject = oExcel.GetProject(ExcelConnection(oFolder));
            DataTable oRows = oExcel.ExecuteFillRequest("SELECT * FROM [Clients$]", ExcelConnection(oFolder));

            Table oSheet = oProject.Tables.Single();
            Assert.Equal("Clients", oSheet.TableName);
            // Every column, even Name, which was created as varchar(50), comes back as char(250).
            Assert.Equal(new[] { "Id:char(250)", "Active:char(250)", "Born:char(250)", "Name:char(250)" }, oSheet.Columns.Select(oColumn => oColumn.ColumnName + ":" + oColumn.Type));
            // Every value comes back as a string, including Id and the date.
            Assert.Equal(new object[] { "1", "1", "2020-01-01", "Ann" }, oSheet.Rows.Single().Cells.Select(oCell => oCell.Value));
            Assert.Equal("1|1|2020-01-01|Ann", string.Join("|", oRows.Rows.Cast<DataRow>().Single().ItemArray));
            // A fresh instance reads the same file, so nothing depends on the state of the first
            // instance.
            Assert.Single(new ManagementExcel().ExecuteFillRequest("SELECT * FROM [Clients$]", ExcelConnection(oFolder)).Rows);
        }

        [Fact]
        public void ExcelFailuresGiveTheErrorEventAndAFailedQueryReachesTheCaller()
        {
            using TempFolder oFolder = new TempFolder();
            ManagementExcel oExcel = new ManagementExcel();
            List<bool> aErrors = new List<bool>();
            oExcel.EventDelegueGenerationProgress += (sRequest, sMessage, bError) => aErrors.Add(bError);

            // The failed statement returns false, and it still raises an event.
            Assert.False(oExcel.ExecuteRequestNonQuery("INSERT INTO [Missing$] VALUES ('1')", ExcelConnection(oFolder)));
            Assert.Throws<OleDbException>(() => oExcel.ExecuteFillRequest("SELECT * FROM [Missing$]", ExcelConnection(oFolder)));

            Assert.Equal(new[] { true, true }, aErrors);
        }

        #endregion
    }
}
