/*
 * Reads the schema and table data of a database reached through an OLE DB connection string into a
 * Project, and runs single SQL statements against such a database. Load drives the reading in a
 * fixed order: it opens the shared connection, caches every foreign-key relation, builds every
 * schema row typed TABLE into a Table with columns, relations and rows, and builds each view with
 * its columns and relations. It then ranks the tables by how they take part in relations. The
 * connection field is shared by all methods and replaced by CreateConnection and
 * ExecuteFillRequest. The two statement runners report each outcome through
 * EventDelegueGenerationProgress.
 */
using System;
using System.Data;
using System.Data.OleDb;
using NET2CsSQL.BObject;

namespace NET2CsSQL.BData
{
    public class ManagementAccess
    {

        /// <summary>
        /// Subscribers receive the statement text, a message that is either "succes ." or "error :
        /// " plus the provider message, and true in bError only when the statement failed.
        /// </summary>
        public delegate void DelegueGenerationProgress(string sRequest, string sMessage, bool bError);
        /// <summary>
        /// Raised in this class only through LaunchDelegueGenerationProgress, which
        /// ExecuteRequestNonQuery and ExecuteFillRequest call; Load never raises it.
        /// </summary>
        public event DelegueGenerationProgress EventDelegueGenerationProgress;

        #region Private

        /// <summary>
        /// Built anew by each Load; DeterminateIntegrityLevel reads its Tables, so Load must set
        /// Tables before calling it.
        /// </summary>
        private Project oProject;
        /// <summary>
        /// The one connection all schema, data and statement methods use; CreateConnection and
        /// ExecuteFillRequest replace it, and LoadTables and LoadViews close it in their finally
        /// blocks.
        /// </summary>
        private OleDbConnection oOleDbConnection;
        /// <summary>
        /// All foreign-key relations of the database, filled once by FindRelations at the start of
        /// Load and filtered per table by FindTableRelations; it must be set before LoadTables or
        /// LoadViews run.
        /// </summary>
        private RelationCollection oFindRelationCollection;

        #endregion

        #region Public

        /// <summary>
        /// Permet de charger un schéma de base donnée.
        /// </summary>
        /// <param name="sConnectionString">chaine de connexion</param>
        /// <returns></returns>
        public Project Load(String sConnectionString)
        {
            // A new Project per call, so a second Load does not add to the result of the first.
            oProject = new Project();

            // On se connecte.
            CreateConnection(sConnectionString);
            // Relations are read first, while the connection from CreateConnection is still open,
            // because LoadTables and LoadViews filter this cache for every table and view.
            oFindRelationCollection = FindRelations();

            // LoadTables closes the connection in its finally block, which is why LoadViews opens
            // it again.
            oProject.Tables = LoadTables();
            oProject.Views = LoadViews();
            // Runs only after Tables is set, since it compares the relations of every table
            // against all the tables.
            DeterminateIntegrityLevel();

            // LoadViews has already closed the connection; OleDbConnection.Close on a closed
            // connection does not throw.
            CloseConnection();

            return oProject;
        }

        #endregion

            #region Connection

            /// <summary>
            /// Replaces the shared field with a new connection and opens it; an error from Open is
            /// rethrown to the caller, leaving the field holding the unopened connection.
            /// </summary>
            private void CreateConnection(String sConnectionString)
            {
                try
                {
                    oOleDbConnection = new OleDbConnection();
                    oOleDbConnection.ConnectionString = sConnectionString;
                    oOleDbConnection.Open();
                }
                catch (Exception oE)
                {
                    throw oE;
                }
            }

            /// <summary>
            /// Closes whatever connection the field holds at the time; CreateConnection must have
            /// run first, otherwise the field is null and the call throws.
            /// </summary>
            private void CloseConnection()
            {
                try
                {
                    oOleDbConnection.Close();
                }
                catch (Exception oE)
                {
                    throw oE;
                }
            }

            #endregion

            #region Loading

            /// <summary>
            /// Builds one Table per schema row of type TABLE: its name, the relations where it is
            /// the child, its columns from the provider's schema for a SELECT * over it, and then
            /// its rows. Expects the connection open and the relation cache filled; on every path
            /// the finally block leaves the connection closed.
            /// </summary>
            private TableCollection LoadTables()
            {
                TableCollection oTableCollection = new TableCollection();

                try
                {
                    // Table_Name and TABLE_NAME below read the same column, because a DataRow
                    // lookup by name falls back to a case-insensitive match.
                    foreach (DataRow oRow in oOleDbConnection.GetSchema("tables").Rows)
                    {
                        // Only rows typed exactly TABLE pass; views and rows of any other type are
                        // skipped here.
                        if (oRow["TABLE_TYPE"].ToString() == "TABLE")
                        {

                            Table oCurrentTable = new Table();

                            oCurrentTable.TableName = oRow["Table_Name"].ToString();
                            oCurrentTable.Relations = FindTableRelations(oCurrentTable.TableName);

                            string sCurrentTable = oRow["TABLE_NAME"].ToString();
                            // KeyInfo makes the provider add key information, so the schema
                            // table's IsKey flags are filled; the name is only wrapped in brackets
                            // and placed in the text as it is.
                            OleDbDataReader oDataReader = new OleDbCommand("SELECT * FROM [" + sCurrentTable + "]", oOleDbConnection).ExecuteReader(CommandBehavior.KeyInfo);
                            // Each schema row describes one result column, in the order the SELECT
                            // returns them.
                            foreach (DataRow row in oDataReader.GetSchemaTable().Rows)
                            {
                                Column oColumn = new Column();
                                oColumn.ColumnName = row["ColumnName"].ToString();
                                // DefineDataType gives char(250) for any string type; that value
                                // is only a marker, replaced just below by the reported size.
                                oColumn.Type = DefineDataType(row["DataType"].ToString());
                                if (oColumn.Type == "char(250)")
                                {
                                    // Example: a ColumnSize of 50 gives char(50), exactly 255
                                    // gives char(255), and 256 or more gives text.
                                    if (Convert.ToInt32(row["ColumnSize"]) > 255)
                                    {
                                        oColumn.Type = "text";
                                    }
                                    else
                                    {
                                        oColumn.Type = "char(" + Convert.ToString(row["ColumnSize"]) + ")";
                                    }
                                }
                                
                                // Set allow DB null
                                if (Convert.ToBoolean(row["AllowDBNull"]))
                                {
                                    oColumn.isAllowDbNull = true;
                                }

                                // Set Primary key
                                if (Convert.ToBoolean(row["IsKey"]))
                                {
                                    oColumn.isPrimaryKey = true;
                                }

                                // Set auto increment
                                if (Convert.ToBoolean(row["IsAutoIncrement"]))
                                {
                                    // One auto-increment column is enough to mark the whole table
                                    // as auto-increment.
                                    oCurrentTable.isAutoIncrement = true;
                                    oColumn.isAutoIncrement = true;
                                }

                                // Columns are added in schema order; BuildCommandText and
                                // ExtractData depend on that order to match cells to columns.
                                oCurrentTable.Columns.Add(oColumn);
                            }
                            // Closed before ExtractData runs its own reader on the same
                            // connection.
                            oDataReader.Close();
                            // Row data is read with an explicit column list built from the columns
                            // just collected.
                            oCurrentTable.Rows = ExtractData(oCurrentTable);

                            oTableCollection.Add(oCurrentTable);
                        }
                    }
                }
                catch (Exception oE)
                {
                    throw oE;
                }
                finally
                {
                    // Closes the connection even when loading succeeded, so LoadViews has to
                    // reopen it.
                    oOleDbConnection.Close();
                }

                return oTableCollection;
            }

            /// <summary>
            /// Builds a View for each view of the database with its name, child relations and
            /// columns, read the same way as in LoadTables; no row data is read for views here.
            /// </summary>
            private ViewTableCollection LoadViews()
            {
                ViewTableCollection oTableCollection = new ViewTableCollection();

                // open new connection for view...
                oOleDbConnection.Open();

                try
                {
                    // The fourth restriction filters on TABLE_TYPE and asks the provider only for
                    // views; the first three, catalog, schema and name, are left open.
                    foreach (DataRow oRow in oOleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "VIEW" }).Rows)
                    {

                            // ... filter view type result
                            if (oRow["TABLE_TYPE"].ToString() == "VIEW")
                            {

                                View oCurrentTable = new View();

                                oCurrentTable.ViewName = oRow["Table_Name"].ToString();
                                // A view gets relations only if some foreign key names it as the
                                // child table; the cache is filtered by exact name.
                                oCurrentTable.Relations = FindTableRelations(oCurrentTable.ViewName);

                                string sCurrentTable = oRow["TABLE_NAME"].ToString();
                                // Same schema probe as for tables: KeyInfo fills IsKey, and the
                                // reader is closed before the next view is probed.
                                OleDbDataReader oDataReader = new OleDbCommand("SELECT * FROM [" + sCurrentTable + "]", oOleDbConnection).ExecuteReader(CommandBehavior.KeyInfo);
                                foreach (DataRow row in oDataReader.GetSchemaTable().Rows)
                                {
                                    Column oColumn = new Column();
                                    oColumn.ColumnName = row["ColumnName"].ToString();
                                    oColumn.Type = DefineDataType(row["DataType"].ToString());
                                    if (oColumn.Type == "char(250)")
                                    {
                                        if (Convert.ToInt32(row["ColumnSize"]) > 255)
                                        {
                                            oColumn.Type = "text";
                                        }
                                        else
                                        {
                                            oColumn.Type = "char(" + Convert.ToString(row["ColumnSize"]) + ")";
                                        }
                                    }

                                    // Set allow DB null
                                    if (Convert.ToBoolean(row["AllowDBNull"]))
                                    {
                                        oColumn.isAllowDbNull = true;
                                    }

                                    // Set Primary key
                                    if (Convert.ToBoolean(row["IsKey"]))
                                    {
                                        oColumn.isPrimaryKey = true;
                                    }

                                    // Set auto increment
                                    if (Convert.ToBoolean(row["IsAutoIncrement"]))
                                    {
                                        oCurrentTable.isAutoIncrement = true;
                                        oColumn.isAutoIncrement = true;
                                    }

                                    oCurrentTable.Columns.Add(oColumn);
                                }
                                oDataReader.Close();

                                oTableCollection.Add(oCurrentTable);
                            }
                        }
                }
                catch (Exception oE)
                {
                    throw oE;
                }
                finally
                {
                    // The connection is closed on every path, so the final CloseConnection in Load
                    // finds it already closed.
                    oOleDbConnection.Close();
                }

                return oTableCollection;
            }

            /// <summary>
            /// Reads every foreign key the provider reports, unfiltered, since all three
            /// restriction slots are null. Each schema row is one column pair of a key, so a key
            /// over two columns gives two Relation entries with the same tables. Must run while the
            /// connection is open, that is, before LoadTables closes it.
            /// </summary>
            private RelationCollection FindRelations()
            {
                RelationCollection oRelationCollection = new RelationCollection();
                String[] sRestrictions = new String[3];

                foreach (DataRow row in oOleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, sRestrictions).Rows)
                {
                    Relation oRelation = new Relation();

                    oRelation.ChildTableName = row["FK_TABLE_NAME"].ToString();
                    oRelation.ForeignKeyChildTableColumnName = row["FK_COLUMN_NAME"].ToString();
                    oRelation.ParentTableName = row["PK_TABLE_NAME"].ToString();
                    oRelation.PrimaryKeyParentTableColumnName = row["PK_COLUMN_NAME"].ToString();

                    oRelationCollection.Add(oRelation);

                }

                return oRelationCollection;
            }

            /// <summary>
            /// Returns the cached relations whose child table equals the given name, compared
            /// ordinally and case-sensitively; a name with no foreign keys gives an empty
            /// collection, never null.
            /// </summary>
            private RelationCollection FindTableRelations(string sChildTableName)
            {
                RelationCollection oTableRelationCollection = new RelationCollection();

                foreach (Relation oRelation in oFindRelationCollection)
                {
                    if (oRelation.ChildTableName == sChildTableName)
                    {
                        oTableRelationCollection.Add(oRelation);
                    }
                }

                return oTableRelationCollection;
            }

            #endregion

            #region Extraction

            /// <summary>
            /// Runs the column-list SELECT on the open connection and copies every row into a Row
            /// of Cells. Cells are read by position, 0 to Columns.Count - 1, so cell i holds column
            /// i of oTable.Columns; null values arrive as DBNull.
            /// </summary>
            private RowCollection ExtractData(Table oTable)
            {
                OleDbCommand oCommand = new OleDbCommand();
                RowCollection oRowCollection = new RowCollection();

                oCommand.Connection = oOleDbConnection;
                oCommand.CommandType = CommandType.Text;
                oCommand.CommandText = BuildCommandText(oTable);

                OleDbDataReader oDataReader = oCommand.ExecuteReader();

                while (oDataReader.Read())
                {
                    Row oRow = new Row();
                    for (int CountColumn = 0; CountColumn <= oTable.Columns.Count - 1; CountColumn++)
                    {
                        Cell oCell = new Cell();
                        oCell.Value = oDataReader[CountColumn];
                        oRow.Cells.Add(oCell);
                    }
                    oRowCollection.Add(oRow);
                }
                // Closed so that LoadTables can probe the next table on the same connection.
                oDataReader.Close();

                return oRowCollection;
            }

            /// <summary>
            /// Example: columns Id and Name in table Customers give SELECT [Id],[Name] FROM
            /// [Customers]. Names are wrapped in brackets as they are.
            /// </summary>
            private string BuildCommandText(Table oTable)
            {
                String sCommandText = String.Empty;

                // Create the request    
                sCommandText = "SELECT ";

                // Add all the fields of the table
                int CountSelect = 0;
                foreach (Column oColumn in oTable.Columns)
                {
                    // The counter only marks whether a column has been written yet, so the comma
                    // goes before every column after the first.
                    if (CountSelect == 0)
                    {
                        sCommandText = sCommandText + "[" + oColumn.ColumnName + "]";
                        CountSelect = CountSelect + 1;
                    }
                    else
                    {
                        sCommandText = sCommandText + ",[" + oColumn.ColumnName + "]";
                    }
                }

                // Add the name of the table
                sCommandText = sCommandText + " FROM [" + oTable.TableName + "]";

                return sCommandText;
            }

            #endregion

            #region Determination of the integrity level

            private void DeterminateIntegrityLevel()
            {
                // Reset to false at the end of every outer pass, so each table is judged on its
                // own.
                bool bTest = false;

                foreach (Table oTable in oProject.Tables)
                {
                    // Scans all tables, the current one included, for a relation naming the
                    // current table as parent; the scan does not stop at the first match.
                    foreach (Table oCurrentTable in oProject.Tables)
                    {
                        foreach (Relation oRelation in oCurrentTable.Relations)
                        {
                            if (oRelation.ParentTableName == oTable.TableName)
                            {
                                bTest = true;
                            }
                        }
                    }

                    // The three checks are exclusive, so at most one of them sets the level.
                    if (oTable.Relations.Count == 0)
                    {
                        if (bTest == true)
                        {
                            oTable.IntegrityLevel = 1;
                        }
                    }

                    if (oTable.Relations.Count > 0)
                    {
                        if (bTest == true)
                        {
                            oTable.IntegrityLevel = 2;
                        }
                    }

                    if (oTable.Relations.Count > 0 && bTest == false)
                    {
                        oTable.IntegrityLevel = 3;
                    }

                    bTest = false;
                }
            }

            #endregion

            #region Conversion

            /// <summary>
            /// Maps a .NET type name to a SQL type by substring checks in order, so a later match
            /// overrides an earlier one. "System.Int32" matches "int" and becomes "int".
            /// "System.Byte[]" becomes "image", and a plain Byte "int". An unmatched type (for
            /// example Single) gives an empty string.
            /// </summary>
            private String DefineDataType(String sTypeRecu)
            {
                String sType = String.Empty;
                if (sTypeRecu.ToLower().IndexOf("bool") != -1)
                {
                    sType = "bit";
                }

                if (sTypeRecu.ToLower().IndexOf("string") != -1)
                {
                    sType = "char(250)";
                }

                // System.DateTime and System.DateTimeOffset both land here, and none of the later
                // substrings appears in them.
                if (sTypeRecu.ToLower().IndexOf("date") != -1)
                {
                    sType = "datetime";
                }

                if (sTypeRecu.ToLower().IndexOf("decimal") != -1)
                {
                    sType = "decimal";
                }

                if (sTypeRecu.ToLower().IndexOf("double") != -1)
                {
                    sType = "decimal";
                }

                // System.SByte also contains "byte" and, matching neither later check, stays
                // image.
                if (sTypeRecu.ToLower().IndexOf("byte") != -1)
                {
                    sType = "image";
                }

                // The exact System.Byte test is needed because that name holds no "int";
                // System.Int16, Int32, Int64 and the unsigned UInt types all contain it.
                if (sTypeRecu.ToLower().IndexOf("int") != -1 || sTypeRecu == "System.Byte")
                {
                    sType = "int";
                }

                if (sTypeRecu.ToLower().IndexOf("guid") != -1)
                {
                    sType = "uniqueidentifier";
                }

                return sType;
            }

            #endregion

            #region SQL

            /// <summary>
            /// Runs one statement on a freshly opened connection and reports the result through the
            /// event. A statement that fails throws OleDbException, which is caught, reported and
            /// returned as false.
            /// </summary>
            public bool ExecuteRequestNonQuery(string sRequest, string sConnectionString)
            {
                OleDbCommand oCommand = new OleDbCommand();
                bool bSuccess = true;

                // Opens a fresh connection in the shared field; a failure to open is thrown to the
                // caller before any event is raised.
                CreateConnection(sConnectionString);

                try
                {
                    oCommand.Connection = oOleDbConnection;
                    oCommand.CommandType = CommandType.Text;
                    oCommand.CommandText = sRequest;
                    oCommand.ExecuteNonQuery();

                    string sMessage = "succes ." ;
                    this.LaunchDelegueGenerationProgress(sRequest, sMessage, false);
                }
                catch (System.Data.OleDb.OleDbException oE)
                {
                    bSuccess = false;
                    string sMessage = "error : " +oE.Message;
                    this.LaunchDelegueGenerationProgress(sRequest, sMessage, true);
                
                }
                
                // Reached after both the success path and the caught-error path.
                CloseConnection();      
                return bSuccess;
            }

            /// <summary>
            /// Fills a table from a query over a new connection from the string, which Fill opens
            /// and closes itself. On an OleDbException the table is returned empty or partly
            /// filled.
            /// </summary>
            public DataTable ExecuteFillRequest(string sRequest, string sConnectionString)
            {

                // Replacing the field means a later CloseConnection or statement run acts on this
                // connection.
                oOleDbConnection = new OleDbConnection(sConnectionString);
                OleDbDataAdapter oDataAdapter = new OleDbDataAdapter();
                DataTable oTable = new DataTable();
                try
                {
                    oDataAdapter.SelectCommand = new OleDbCommand();
                    oDataAdapter.SelectCommand.Connection = oOleDbConnection;
                    oDataAdapter.SelectCommand.CommandType = CommandType.Text;
                    oDataAdapter.SelectCommand.CommandText = sRequest;
                    oDataAdapter.Fill(oTable);


                    string sMessage = "succes .";
                    this.LaunchDelegueGenerationProgress(sRequest, sMessage, false);
                }
                catch (System.Data.OleDb.OleDbException oE)
                {
                    string sMessage = "error : " + oE.Message;
                    this.LaunchDelegueGenerationProgress(sRequest, sMessage, true);
                }
                return oTable;
            }
            #endregion

            #region Events

            /// <summary>
            /// Raises the event only when it has subscribers; with none, the call does nothing. It
            /// is public, so outside callers can report through the same event.
            /// </summary>
            public void LaunchDelegueGenerationProgress(string sRequest, string sMessage, bool bError)
            {               
                if (EventDelegueGenerationProgress != null)
                { 
                    EventDelegueGenerationProgress(sRequest,sMessage,bError); 
                }
            }

        #endregion

    }
}
