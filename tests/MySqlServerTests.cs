/*
 * Tests ManagementMySqlServer against a live server, using the connection string read from
 * BACKEND_MYSQL_CONNECTION. All tests share that one database, so each test uses its own table
 * names and drops them first. That lets a rerun start clean and keeps tests apart. The tests check
 * the column types that Load reports, the events raised by statements and queries, TheConnect, and
 * how failures are reported.
 */
using System.Data;
using MySql.Data.MySqlClient;
using NET2CsSQL.BData;
using NET2CsSQL.BObject;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Jobs 14 and 15: MySQL through MySql.Data, against the MariaDB server that test.sh starts.
    /// </summary>
    public class MySqlServerTests
    {
        /// <summary>
        /// Throwing InvalidOperationException when the variable is unset makes every test fail with
        /// that message instead of a connection error.
        /// </summary>
        private static string Connection()
        {
            return Environment.GetEnvironmentVariable("BACKEND_MYSQL_CONNECTION")
                ?? throw new InvalidOperationException("BACKEND_MYSQL_CONNECTION is not set: run the tests through test.sh.");
        }

        [Fact]
        public void LoadGivesEachTableWithItsColumnsAsDescribeTypesThem()
        {
            ManagementMySqlServer oMySql = new ManagementMySqlServer();
            // "DROP TABLE IF EXISTS" clears tables left by an earlier run, so each CREATE can
            // succeed.
            foreach (string sRequest in new[]
            {
                "DROP TABLE IF EXISTS load_orders, load_customer",
                "CREATE TABLE load_customer (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(40) NOT NULL, born DATETIME, balance DECIMAL(10,2))",
                "CREATE TABLE load_orders (order_id INT AUTO_INCREMENT PRIMARY KEY, label VARCHAR(20))",
            })
            {
                Assert.True(oMySql.ExecuteRequestNonQuery(sRequest, Connection()));
            }

            Project oProject = oMySql.Load(Connection());

            // Tables are picked by name, because other tests' tables may be in the same database.
            Table oCustomer = oProject.Tables.Single(oTable => oTable.TableName == "load_customer");
            // Types come back as the server reports them, with display width and precision, such
            // as int(11) and decimal(10,2). They are not mapped to shorter names as in the Access
            // and SQL Server loads.
            Assert.Equal(new[] { "id:int(11)", "name:varchar(40)", "born:datetime", "balance:decimal(10,2)" }, oCustomer.Columns.Select(oColumn => oColumn.ColumnName + ":" + oColumn.Type));
            Assert.Equal(new[] { "order_id:int(11)", "label:varchar(20)" }, oProject.Tables.Single(oTable => oTable.TableName == "load_orders").Columns.Select(oColumn => oColumn.ColumnName + ":" + oColumn.Type));
            // The database has no views, so the view list is empty.
            Assert.Empty(oProject.Views);
        }

        [Fact]
        public void StatementsAndQueriesReportTheirResult()
        {
            ManagementMySqlServer oMySql = new ManagementMySqlServer();
            List<string> aEvents = new List<string>();
            // Each entry is the error flag followed by the request text.
            oMySql.EventDelegueGenerationProgress += (sRequest, sMessage, bError) => aEvents.Add(bError + " " + sRequest);
            string[] aRequests =
            {
                "DROP TABLE IF EXISTS run_customer",
                "CREATE TABLE run_customer (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(40))",
                "INSERT INTO run_customer (name) VALUES ('Ann'), ('Bob')",
            };
            foreach (string sRequest in aRequests)
            {
                Assert.True(oMySql.ExecuteRequestNonQuery(sRequest, Connection()));
            }

            DataTable oRows = oMySql.ExecuteFillRequest("SELECT id, name FROM run_customer ORDER BY id", Connection());

            Assert.Equal(new[] { "1|Ann", "2|Bob" }, oRows.Rows.Cast<DataRow>().Select(oRow => string.Join("|", oRow.ItemArray)));
            // The three statements and the query each raise one event with false, in call order.
            Assert.Equal(aRequests.Append("SELECT id, name FROM run_customer ORDER BY id").Select(sRequest => "False " + sRequest), aEvents);
            using MySqlConnection oConnection = ManagementMySqlServer.TheConnect(Connection());
            Assert.Equal(ConnectionState.Open, oConnection.State);
        }

        [Fact]
        public void FailuresGiveTheErrorEvent()
        {
            ManagementMySqlServer oMySql = new ManagementMySqlServer();
            List<bool> aErrors = new List<bool>();
            oMySql.EventDelegueGenerationProgress += (sRequest, sMessage, bError) => aErrors.Add(bError);

            // A failed statement returns false rather than throwing.
            Assert.False(oMySql.ExecuteRequestNonQuery("INSERT INTO missing_table VALUES (1)", Connection()));
            // A failed query gives an empty table rather than throwing, unlike the Excel query.
            Assert.Equal(0, oMySql.ExecuteFillRequest("SELECT * FROM missing_table", Connection()).Rows.Count);

            Assert.Equal(new[] { true, true }, aErrors);
        }
    }
}
