/*
 * Builds a two-table database from SQL through ManagementAccess, loads its schema back into a
 * Project, prints each table's columns, then hands that Project to ManagementXml and the collected
 * traces to ManageXsltReport. One TraceCollection is shared: both managers' progress events append
 * to it through the lambdas, so the report step must come after them. The first argument is the
 * only input, and the database, XML and report all go under that folder.
 */
using System;
using System.IO;
using NET2CsSQL.BData;
using NET2CsSQL.BObject;
using NET2CsSQL.Trace;

namespace Example
{
    /// <summary>
    /// A caller of the back end: makes a small Access database in the folder it is given, loads
    /// it, prints its tables, writes it as XML and builds the trace report of it all.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] aArgs)
        {
            // With no argument, aArgs[0] throws IndexOutOfRangeException; a relative path is
            // resolved against the current directory.
            string sFolder = Path.GetFullPath(aArgs[0]);
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(sFolder);
            string sDatabase = Path.Combine(sFolder, "shop.accdb");
            string sConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + sDatabase;
            TraceCollection oTraces = new TraceCollection();

            #region Database

            ManagementAccess oAccess = new ManagementAccess();
            oAccess.EventDelegueGenerationProgress += (sRequest, sMessage, bError) => oTraces.Add(new Trace { Request = sRequest, Value = sMessage, IsInError = bError });
            oAccess.ExecuteRequestNonQuery("CREATE TABLE Customer (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT(50) NOT NULL, Born DATETIME)", sConnectionString);
            // Orders references Customer (Id), so Customer must be created first.
            oAccess.ExecuteRequestNonQuery("CREATE TABLE Orders (Id INTEGER PRIMARY KEY AUTOINCREMENT, CustomerId LONG NOT NULL REFERENCES Customer (Id), Amount CURRENCY)", sConnectionString);
            // Id is left to the auto-increment and Born to null.
            oAccess.ExecuteRequestNonQuery("INSERT INTO Customer (Name) VALUES ('Ann')", sConnectionString);
            // Loaded after the statements, so that both tables exist when it is read.
            Project oProject = oAccess.Load(sConnectionString);

            foreach (Table oTable in oProject.Tables)
            {
                Console.WriteLine("{0} (integrity level {1})", oTable.TableName, oTable.IntegrityLevel);
                foreach (Column oColumn in oTable.Columns)
                {
                    // " key" is added only for primary-key columns; other columns print nothing
                    // after the type.
                    Console.WriteLine("    {0} {1}{2}", oColumn.ColumnName, oColumn.Type, oColumn.isPrimaryKey ? " key" : "");
                }
            }

            #endregion

            #region XML and report

            ManagementXml oXml = new ManagementXml();
            oXml.EventDelegueGenerationProgress += (sRequest, sMessage, bError) => oTraces.Add(new Trace { Request = sRequest, Value = sMessage, IsInError = bError });
            oXml.GenerateXml(oProject, Path.Combine(sFolder, "shop.xml"));

            // BuildXsltReport reads Report.xslt from the folder it writes the report into.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Reports", "Report.xslt"), Path.Combine(sFolder, "Report.xslt"), true);
            new ManageXsltReport().BuildXsltReport(oTraces, new Properties { DataSource = sDatabase, ConnectionString = sConnectionString }, sFolder);
            Console.WriteLine("{0} traces; report: {1}", oTraces.Count, Path.Combine(sFolder, "Report.html"));

            #endregion
        }
    }
}
