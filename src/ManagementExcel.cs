/*
 * Reads an OLE DB source into a Project: each schema table whose name contains "$" becomes a Table
 * with char(250) columns and all of its rows, and then each table gets an integrity level from the
 * relations between tables. GetProject sets the order of steps: open the shared oOleDbConnection,
 * read the tables with their data, set the levels, then close. The class also runs single
 * statements against the source and reports each outcome through EventDelegueGenerationProgress.
 * CleanRequest rewrites generated SQL text into the char(250), sheet-name form used here.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using NET2CsSQL.BObject;

namespace NET2CsSQL.BData
{
    public class ManagementExcel
    {
        /// <summary>
        /// Shared by every method. CreateConnection replaces it, and ExecuteFillRequest overwrites
        /// it with a new unopened connection, so calls on one instance must not overlap.
        /// </summary>
        private OleDbConnection oOleDbConnection;
        /// <summary>
        /// Project being built by GetProject; SetIntegrityLevel reads its Tables, so Tables must be
        /// assigned before that call.
        /// </summary>
        private Project oProject;

        public ManagementExcel()
        {
        }

        /// <summary>
        /// Handler signature: the statement text, a "succes ." or "error : ..." message, and
        /// whether the statement failed.
        /// </summary>
        public delegate void DelegueGenerationProgress(string sRequest, string sMessage, bool bError);
        public event DelegueGenerationProgress EventDelegueGenerationProgress;


        #region "Generation du project"
        /// <summary>
        /// The order matters: GetTables needs the connection open, and SetIntegrityLevel needs
        /// oProject.Tables filled. A new Project is created on each call, so a Project returned
        /// earlier is not modified.
        /// </summary>
        public Project GetProject(string ConnectionString)
        {
            oProject = new Project();
            this.CreateConnection(ConnectionString);
            oProject.Tables = this.GetTables();
            this.SetIntegrityLevel();
            this.CloseConnection();
            return this.oProject;
        }
        /// <summary>
        /// Drops any previous connection reference and opens a new one. An open failure is
        /// rethrown, so GetProject stops before any table is read.
        /// </summary>
        private void CreateConnection(string ConnectionString)
        {
            try
            {
                oOleDbConnection = null;
                oOleDbConnection = new OleDbConnection(ConnectionString);
                oOleDbConnection.Open();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void CloseConnection()
        {
            try
            {
                oOleDbConnection.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Walks the provider's "tables" schema and keeps only rows of type TABLE whose name
        /// contains "$". Every "$" is removed for TableName, so "Sheet1$" gives "Sheet1", while the
        /// query uses the raw name. The finally block closes the connection after every table and
        /// its rows have been read, or as soon as any step throws.
        /// </summary>
        private TableCollection GetTables()
        {
            TableCollection oTables = new TableCollection();
            try
            {
                OleDbDataReader dr;
                foreach (DataRow oSchemaRow in oOleDbConnection.GetSchema("tables").Rows)
                {
                    if (
                        oSchemaRow["TABLE_TYPE"].ToString() == "TABLE" &&
                        oSchemaRow["TABLE_NAME"].ToString().IndexOf("$") != -1)
                    {
                        Table oTable = new Table();
                        oTable.TableName = oSchemaRow["Table_Name"].ToString().Replace("$", "");
                        string sTableNameTemp = oSchemaRow["TABLE_NAME"].ToString();
                        // KeyInfo makes GetSchemaTable fill IsKey and AllowDBNull; the rows
                        // are read afterwards by GetDataOfTable.
                        OleDbCommand sqlCommande = new OleDbCommand("SELECT * FROM [" + sTableNameTemp + "]", this.oOleDbConnection);
                        dr = sqlCommande.ExecuteReader(CommandBehavior.KeyInfo);
                        foreach (DataRow ChampDr in dr.GetSchemaTable().Rows)
                        {
                            Column oColumn = new Column();
                            oColumn.ColumnName = ChampDr["ColumnName"].ToString();
                            oColumn.Type = "char(250)";
                            // This only ever sets the flag to true; a column that disallows null
                            // keeps Column's default value.
                            if (Convert.ToBoolean(ChampDr["AllowDBNull"]))
                            {
                                oColumn.isAllowDbNull = true;
                            }
                            if (Convert.ToBoolean(ChampDr["IsKey"]))
                            {
                                oColumn.isPrimaryKey = false;
                            }
                            if (Convert.ToBoolean(ChampDr["IsAutoIncrement"]))
                            {
                                oColumn.isAutoIncrement = false;
                            }
                            oTable.isAutoIncrement = false;
                            oTable.Columns.Add(oColumn);
                        }
                        // The schema reader is closed before GetDataOfTable runs another command
                        // on the same connection, so only one reader is open at a time.
                        dr.Close();
                        oTable.Rows = this.GetDataOfTable(oTable);
                        oTables.Add(oTable);
                    }
                }
                return oTables;


            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oOleDbConnection.Close();
            }

        }
        /// <summary>
        /// Copies every row of the sheet, taking the first Columns.Count fields of each record as
        /// Cells in column order. If the query fails to execute, the empty collection is returned
        /// and no error is raised, so a table can end up with columns but no rows.
        /// </summary>
        private RowCollection GetDataOfTable(Table oTable)
        {
            RowCollection oRows = null;
            OleDbCommand cm = null;
            OleDbDataReader dr = null;
            cm = new OleDbCommand();
            oRows = new RowCollection();
            cm.Connection = this.oOleDbConnection;
            cm.CommandType = CommandType.Text;
            cm.CommandText = BuildCommandText(oTable);
                        
            try
            {
                dr = cm.ExecuteReader();
            }
            catch
            {
                return oRows;
            }
            while (dr.Read())
            {
                Row oRow = new Row();
                // The cell count per row equals the number of schema columns, which matches the
                // SELECT list built from the same Columns.
                for (int i = 0; i <= oTable.Columns.Count - 1; i++)
                {
                    Cell oCell = new Cell();
                    oCell.Value = dr[i];
                    oRow.Cells.Add(oCell);
                }
                oRows.Add(oRow);
            }
            dr.Close();
            return oRows;
        }
        /// <summary>
        /// Builds a bracketed column list; i only records that the first column has been written,
        /// so every later column gets a leading comma. Example: columns A and B of table Sheet1
        /// give "SELECT [A],[B] FROM [Sheet1$]". The "$" is added back because GetTables stripped
        /// it from TableName. With no columns the text becomes "SELECT  FROM [Sheet1$]".
        /// </summary>
        private string BuildCommandText(Table oTable)
        {
            string s = string.Empty;
            s = "SELECT ";
            int i = 0;
            foreach (Column oColumn in oTable.Columns)
            {
                if (i == 0)
                {
                    s = s + "[" + oColumn.ColumnName + "]";
                    i += 1;
                }
                else
                {
                    s = s + ",[" + oColumn.ColumnName + "]";
                }
            }
            s = s + " FROM [" + oTable.TableName + "$]";
            return s;
        }
        /// <summary>
        /// Sets a level for each table. It is 1 when some table's relation names it as parent and
        /// it has no relations of its own, 2 when it is a parent and has relations, and 3 when it
        /// has relations but is nobody's parent. A table with neither keeps its existing level. The
        /// cost grows with the square of the table count times the relations per table.
        /// </summary>
        private void SetIntegrityLevel()
        {
            bool bIsParent = false;
            foreach (Table oTableChild in oProject.Tables)
            {
                foreach (Table oTableParent in oProject.Tables)
                {
                    foreach (Relation oRelation in oTableParent.Relations)
                    {
                        if (oRelation.ParentTableName == oTableChild.TableName)
                        {
                            bIsParent = true;
                        }
                    }
                }
                if (oTableChild.Relations.Count == 0)
                {
                    if (bIsParent)
                    {
                        oTableChild.IntegrityLevel = 1;
                    }
                }
                if (oTableChild.Relations.Count > 0)
                {
                    if (bIsParent)
                    {
                        oTableChild.IntegrityLevel = 2;
                    }
                }
                if ((oTableChild.Relations.Count > 0) && (!(bIsParent)))
                {
                    oTableChild.IntegrityLevel = 3;
                }
                // Reset for the next table, so that a parent found for one table does not carry
                // over.
                bIsParent = false;
            }
        }
        #endregion

        #region "Generation des requetes"
        /// <summary>
        /// Opens its own connection from sConnectionString, runs the statement and reports success
        /// or the error message through the event. A statement error is caught and returned as
        /// false, but a failure to open the connection is thrown to the caller.
        /// </summary>
        public bool ExecuteRequestNonQuery(string sRequest, string sConnectionString)
        {
            OleDbCommand oSqlCommande;
            bool bTest = true;
            oSqlCommande = new OleDbCommand();
            this.CreateConnection(sConnectionString);
            try
            {
                oSqlCommande.Connection = this.oOleDbConnection;
                oSqlCommande.CommandType = System.Data.CommandType.Text;
                oSqlCommande.CommandText = sRequest;
                oSqlCommande.ExecuteNonQuery();
                string sMessage = "succes .";
                this.LaunchDelegueGenerationProgress(sRequest, sMessage, false);

            }
            catch (Exception ex)
            {
                bTest = false;
                string sMessage = "error : " + ex.Message;
                this.LaunchDelegueGenerationProgress(sRequest, sMessage, true);
            }
            // Reached after both the success and the error path, because the catch does not
            // rethrow.
            this.CloseConnection();
            return bTest;
        }
        /// <summary>
        /// A failure is both reported through the event with bError true and rethrown, so attached
        /// handlers run before the caller sees the exception.
        /// </summary>
        public DataTable ExecuteFillRequest(string sRequest, string sConnectionString)
        {

            oOleDbConnection = new OleDbConnection(sConnectionString);
            OleDbDataAdapter oOleDbDataAdapter = new OleDbDataAdapter();
            DataTable TablePrincipale = new DataTable();
            try
            {
                oOleDbDataAdapter.SelectCommand = new System.Data.OleDb.OleDbCommand();
                // A new connection from the given string; Fill opens and closes a closed
                // connection itself.
                oOleDbDataAdapter.SelectCommand.Connection = this.oOleDbConnection;
                oOleDbDataAdapter.SelectCommand.CommandType = System.Data.CommandType.Text;
                oOleDbDataAdapter.SelectCommand.CommandText = sRequest;
                oOleDbDataAdapter.Fill(TablePrincipale);
                string sMessage = "succes .";
                this.LaunchDelegueGenerationProgress(sRequest, sMessage, false);
            }
            catch (Exception ex)
            {
                string sMessage = "error : " + ex.Message;
                this.LaunchDelegueGenerationProgress(sRequest, sMessage, true);
                throw ex;
            }
            return TablePrincipale;
        }
        /// <summary>
        /// Matches are case-sensitive substrings applied in order, anywhere in the text, including
        /// inside names. " NOT NULL" must be removed before " NULL", or a stray " NOT" would
        /// remain. Example: "[Id] int NOT NULL" becomes "[Id] int" and then "[Id] char(250)".
        /// </summary>
        public string CleanRequest(string sRequest)
        {
            string sCleanRequest = sRequest;
            sCleanRequest = sCleanRequest.Replace("\n", "");
            sCleanRequest = sCleanRequest.Replace("\r", "");
            sCleanRequest = sCleanRequest.Replace(" IDENTITY (1,1)", "");
            sCleanRequest = sCleanRequest.Replace(" NOT NULL", "");
            sCleanRequest = sCleanRequest.Replace(" NULL", "");
            sCleanRequest = sCleanRequest.Replace("int", "char(250)");
            sCleanRequest = sCleanRequest.Replace("bit", "char(250)");
            sCleanRequest = sCleanRequest.Replace("decimal", "char(250)");
            sCleanRequest = sCleanRequest.Replace("datetime", "char(250)");
            sCleanRequest = sCleanRequest.Replace("image", "char(250)");
            sCleanRequest = sCleanRequest.Replace("uniqueidentifier", "char(250)");
            // For INSERT statements the first "]" becomes "$]", so "INSERT INTO [Sheet1] ..."
            // turns into "INSERT INTO [Sheet1$] ...". This matches the raw sheet name that
            // GetTables read. The table name must be the first bracketed identifier in the text.
            if (sCleanRequest.IndexOf("INSERT INTO") != -1)
            {
                int Pos = sCleanRequest.IndexOf("]");
                sCleanRequest = sCleanRequest.Remove(Pos, 1);
                sCleanRequest = sCleanRequest.Insert(Pos, "$]");
            }
            return sCleanRequest;
        }
        /// <summary>
        /// Raises the progress event only when at least one handler is attached; with none, the
        /// outcome is dropped.
        /// </summary>
        public void LaunchDelegueGenerationProgress(string sRequest, string sMessage, bool bError)
        {
            if (null != EventDelegueGenerationProgress)
            {
                EventDelegueGenerationProgress(sRequest, sMessage, bError);
            }
        }
        #endregion

    }
}
