/*
 * Tests that ManagementIO writes and reads script files, that ManagementXml writes a Project to
 * XML with a schema and reads it back, loads keyword and tool lists, and saves tools, and that
 * ManageXsltReport turns traces into XML and an HTML report. Each test works in its own
 * TempFolder. The NewTable helper builds tables in memory with string cells, so no database is
 * involved. The report test puts a script folder first on PATH for the duration of the call and
 * restores PATH in a finally block.
 */
using System.Text;
using NET2CsSQL.BData;
using NET2CsSQL.BObject;
using NET2CsSQL.Trace;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Jobs 1 to 6: script files, the project as XML, keywords, tools and the trace report.
    /// </summary>
    public class FilesTests
    {
        #region Script files

        [Fact]
        public void ScriptFilesReadBackWholeWithTheByteOrderMarkOnlyFromWriteAllText()
        {
            using TempFolder oFolder = new TempFolder();
            ManagementIO oIO = new ManagementIO();
            // The script mixes "\r\n" with a bare "\n" and contains a non-ASCII letter, so the
            // read-back checks that line endings and encoding come through unchanged.
            string sScript = "SELECT *\r\nFROM [Clients]\nWHERE Name = 'Zoé';";

            oIO.StreamWrite(oFolder.File("a.sql"), sScript);
            oIO.WriteAllText(oFolder.File("b.sql"), sScript);

            // ReadAllText returns the same text whether or not the file begins with a byte order
            // mark.
            Assert.Equal(sScript, oIO.ReadAllText(oFolder.File("a.sql")));
            Assert.Equal(sScript, oIO.ReadAllText(oFolder.File("b.sql")));
            // The file from StreamWrite does not start with 0xEF, so it has no UTF-8 byte order
            // mark.
            Assert.NotEqual(0xEF, File.ReadAllBytes(oFolder.File("a.sql"))[0]);
            // The file from WriteAllText starts with EF BB BF, the UTF-8 byte order mark.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(oFolder.File("b.sql"))[..3]);
        }

        #endregion

        #region Project as XML

        [Fact]
        public void GenerateXmlWritesTheTablesToGenerateAndOpenXmlFileReadsThemBack()
        {
            using TempFolder oFolder = new TempFolder();
            Project oProject = new Project();
            // The cell value holds a comma, a slash, angle brackets and a degree sign, and the
            // column name holds a space, to check XML escaping and encoding on the round trip.
            oProject.Tables.Add(NewTable("Customer", new[] { "Id", "Full Name" }, new[] { "1", "Ann Lee, 1/2 <b> 20°" }, new[] { "2", "Bob" }));
            oProject.Tables.Add(NewTable("Empty", new[] { "Code", "Label" }));
            Table oSkipped = NewTable("Skipped", new[] { "X" }, new[] { "1" });
            // A table with Generate set to false must be left out of both the file and the events.
            oSkipped.Generate = false;
            oProject.Tables.Add(oSkipped);
            ManagementXml oXml = new ManagementXml();
            List<string> aEvents = new List<string>();
            // Each event becomes "Table <name>"; " error" would be added if a table failed.
            oXml.EventDelegueGenerationProgress += (sRequest, sMessage, bError) => aEvents.Add(sRequest + (bError ? " error" : ""));

            oXml.GenerateXml(oProject, oFolder.File("project.xml"));

            // There is one event per generated table, and Skipped is absent.
            Assert.Equal(new[] { "Table Customer", "Table Empty" }, aEvents);
            // A schema file project.xsd is written beside project.xml, with the space in the
            // column name turned into an underscore.
            Assert.Contains("Full_Name", File.ReadAllText(oFolder.File("project.xsd")));
            Project oRead = new ManagementXml().OpenXmlFile(oFolder.File("project.xml"));
            Assert.Equal(new[] { "Customer", "Empty" }, oRead.Tables.Select(oTable => oTable.TableName));
            // The column name read back is the schema form Full_Name, not the original name.
            Assert.Equal(new[] { "Id", "Full_Name" }, oRead.Tables[0].Columns.Select(oColumn => oColumn.ColumnName));
            Assert.Equal(new[] { "1", "Ann Lee, 1/2 <b> 20°" }, oRead.Tables[0].Rows[0].Cells.Select(oCell => oCell.Value));
            Assert.Equal(new[] { "2", "Bob" }, oRead.Tables[0].Rows[1].Cells.Select(oCell => oCell.Value));
            // A table with no rows is written as one blank row, so that its columns stay.
            Assert.Equal(new[] { "Code", "Label" }, oRead.Tables[1].Columns.Select(oColumn => oColumn.ColumnName));
            // The blank row's cells come back as empty strings.
            Assert.Equal(new[] { "", "" }, oRead.Tables[1].Rows.Single().Cells.Select(oCell => oCell.Value));
        }

        [Fact]
        public void GenerateXmlThrowsOnARowShorterThanItsTable()
        {
            using TempFolder oFolder = new TempFolder();
            Project oProject = new Project();
            Table oTable = NewTable("Customer", new[] { "Id", "Name" }, new[] { "1", "Ann" });
            // Removing the second cell leaves a row with one cell in a table with two columns.
            oTable.Rows[0].Cells.RemoveAt(1);
            oProject.Tables.Add(oTable);

            // The short row makes GenerateXml throw ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ManagementXml().GenerateXml(oProject, oFolder.File("project.xml")));
            // No schema file is written when the failure occurs.
            Assert.False(File.Exists(oFolder.File("project.xsd")));
        }

        /// <summary>
        /// Each array in aRows becomes one row, with its values as cells in order. Row length is
        /// not checked against the column count, which the short-row test relies on.
        /// </summary>
        private static Table NewTable(string sName, string[] aColumns, params string[][] aRows)
        {
            Table oTable = new Table { TableName = sName };
            foreach (string sColumn in aColumns)
            {
                oTable.Columns.Add(new Column { ColumnName = sColumn });
            }
            foreach (string[] aValues in aRows)
            {
                Row oRow = new Row();
                oRow.Cells.AddRange(aValues.Select(sValue => new Cell { Value = sValue }));
                oTable.Rows.Add(oRow);
            }
            return oTable;
        }

        #endregion

        #region Keywords and tools

        [Fact]
        public void LoadIntellisenseKeywordCollectionReadsEveryKeyword()
        {
            using TempFolder oFolder = new TempFolder();
            // Two keywords are nested inside a Group element and one sits directly under the root.
            File.WriteAllText(oFolder.File("keywords.xml"), "<Keywords><Group><Keyword>SELECT</Keyword><Keyword>FROM</Keyword></Group><Keyword>WHERE</Keyword></Keywords>");

            NETIntelli.IntellisenseKeywordCollection aKeywords = new ManagementXml().LoadIntellisenseKeywordCollection(oFolder.File("keywords.xml"));

            // Keywords at both depths are read, in document order.
            Assert.Equal(new[] { "SELECT", "FROM", "WHERE" }, aKeywords.Select(oKeyword => oKeyword.Name));
        }

        [Fact]
        public void SavedToolsComeBackFromGetExternalTools()
        {
            using TempFolder oFolder = new TempFolder();
            // One name holds "&" and the paths hold spaces, to check escaping in the tools file.
            ToolCollection aTools = new ToolCollection
            {
                new Tool { Name = "Editor", Path = "/usr/bin/editor" },
                new Tool { Name = "Query & Co", Path = "/opt/query tool/run" },
            };
            ManagementXml oXml = new ManagementXml();

            oXml.SaveTools(aTools, oFolder.File("tools.xml"));

            // Names and paths come back in the same order with the same text.
            Assert.Equal(aTools.Select(oTool => oTool.Name + "|" + oTool.Path), oXml.GetExternalTools(oFolder.File("tools.xml")).Select(oTool => oTool.Name + "|" + oTool.Path));
            // SaveTools does not create a missing folder; it throws DirectoryNotFoundException.
            Assert.Throws<DirectoryNotFoundException>(() => oXml.SaveTools(aTools, oFolder.File("missing/tools.xml")));
        }

        #endregion

        #region Trace report

        [Fact]
        public void BuildXsltReportWritesTheReportWithTheMaskedPasswordAndOpensIt()
        {
            using TempFolder oFolder = new TempFolder();
            // The stylesheet is copied into the folder passed to BuildXsltReport; the next test
            // shows that without it no HTML report is written.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Reports", "Report.xslt"), oFolder.File("Report.xslt"));
            // A stand-in for the desktop's opener, first on PATH, writes down the file it was given.
            File.WriteAllText(oFolder.File("xdg-open"), "#!/bin/sh\necho \"$1\" > \"$(dirname \"$0\")/opened\"\n");
            // The script needs the execute bit to be run from PATH.
            File.SetUnixFileMode(oFolder.File("xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string sPath = Environment.GetEnvironmentVariable("PATH");
            // Putting the folder first on PATH makes this script the one that is found; ":" is the
            // Unix PATH separator.
            Environment.SetEnvironmentVariable("PATH", oFolder.Folder + ":" + sPath);
            TraceCollection aTraces = new TraceCollection
            {
                new NET2CsSQL.Trace.Trace { Request = "CREATE TABLE [Clients] ([Id] int)", Value = "succes ." },
                new NET2CsSQL.Trace.Trace { Request = "SELECT * FROM [Nothing]", Value = "error : no such table: Nothing", IsInError = true },
            };
            // The connection string holds a password so the masking can be checked.
            Properties oProperties = new Properties { DataSource = "shop.db", ConnectionString = "Data Source=shop.db;Password=secret" };

            try
            {
                new ManageXsltReport().BuildXsltReport(aTraces, oProperties, oFolder.Folder);
            }
            finally
            {
                // PATH is restored even if the report throws, so other tests are not affected.
                Environment.SetEnvironmentVariable("PATH", sPath);
            }

            string sHtml = File.ReadAllText(oFolder.File("Report.html"), Encoding.Latin1);
            Assert.Contains("CREATE TABLE [Clients] ([Id] int)", sHtml);
            Assert.Contains("error : no such table: Nothing", sHtml);
            // Only the trace whose IsInError is true gets class="error".
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(sHtml, "class=\"error\""));
            // The password value is replaced by five asterisks, and the raw value appears nowhere.
            Assert.Contains("password=*****", sHtml, StringComparison.OrdinalIgnoreCase);
            Assert.DoesNotContain("secret", sHtml);
            // The opener runs as a separate process, so the test waits up to 100 × 100 ms, which
            // is 10 s, for it to write its file.
            for (int iWait = 0; iWait < 100 && !File.Exists(oFolder.File("opened")); iWait++)
            {
                Thread.Sleep(100);
            }
            // The opener received the full path of Report.html as its argument.
            Assert.Equal(oFolder.File("Report.html"), File.ReadAllText(oFolder.File("opened")).Trim());
        }

        [Fact]
        public void BuildXsltReportWithoutTheStylesheetWritesOnlyTheTraces()
        {
            using TempFolder oFolder = new TempFolder();

            // The trace list is empty, the connection string is empty, and no stylesheet is in the
            // folder.
            new ManageXsltReport().BuildXsltReport(new TraceCollection(), new Properties { ConnectionString = "" }, oFolder.Folder);

            // Traces.xml is still written, but Report.html is not.
            Assert.True(File.Exists(oFolder.File("Traces.xml")));
            Assert.False(File.Exists(oFolder.File("Report.html")));
        }

        [Fact]
        public void GenerateXmlOfTheTracesLeavesOutAConnectionStringItCannotParse()
        {
            using TempFolder oFolder = new TempFolder();

            // The segment "broken" has no "=". GenerateXml still returns true and writes the
            // traces without the connection string.
            Assert.True(new ManageXsltReport().GenerateXml(new TraceCollection(), new Properties { ConnectionString = "Password=secret;broken" }, oFolder.File("Traces.xml")));

            Assert.DoesNotContain("secret", File.ReadAllText(oFolder.File("Traces.xml")));
        }

        #endregion
    }
}
