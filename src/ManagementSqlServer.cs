/*
 * Reads the schema and data of a SQL Server database into a Project, lists its stored procedures
 * with their source text, and runs single SQL statements. Load opens the shared connection, caches
 * every foreign-key column pair from the system tables, and builds tables and views with their
 * columns, relations and rows. It then ranks the tables by their part in relations. LoadTables and
 * LoadDatabaseViews each close the connection in finally, so the views step and
 * FindStordProcedures reopen it themselves. The connection field is replaced by CreateConnection
 * and ExecuteFillRequest, and the statement runners report each outcome through
 * EventDelegueGenerationProgress.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using NET2CsSQL.BObject;

namespace NET2CsSQL.BData
{
    public class ManagementSqlServer
    {

        /// <summary>
        /// Subscribers get the statement, either "succes ." or "error : " followed by the server
        /// message, and bError true only for a failed statement.
        /// </summary>
        public delegate void DelegueGenerationProgress(string sRequest, string sMessage, bool bError);
        /// <summary>
        /// Raised through LaunchDelegueGenerationProgress by the two statement runners only.
        /// </summary>
        public event DelegueGenerationProgress EventDelegueGenerationProgress;

        #region Private

        /// <summary>
        /// Created by each Load; DeterminateIntegrityLevel reads its Tables afterwards.
        /// </summary>
        private Project oProject;
        /// <summary>
        /// Shared by every method; FindStordProcedures and ExtractStoredText use whatever
        /// connection the last Load or statement run left here.
        /// </summary>
        private SqlConnection oSqlConnection;
        /// <summary>
        /// Every foreign-key relation, filled by FindRelations at the start of Load and filtered
        /// per table and view by FindTableRelations.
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
            // A fresh Project per call, so repeated loads do not merge.
            oProject = new Project();
            
            // On se connecte.
            CreateConnection(sConnectionString);
            // Must run before the loaders while the connection is still open: both loaders filter
            // this cache, and LoadTables closes the connection when it ends.
            oFindRelationCollection = FindRelations();
            
            oProject.Tables = LoadTables();
            // Views come after tables because LoadDatabaseViews reopens the connection that
            // LoadTables closed.
            oProject.Views = LoadDatabaseViews();
            // Ranks tables only; views are not given a level.
            DeterminateIntegrityLevel();

            // LoadDatabaseViews has already closed the connection; SqlConnection.Close on a closed
            // connection does not throw.
            CloseConnection();

            return oProject;
        }

        /// <summary>
        /// Search stored procedures.
        /// </summary>
        /// <returns></returns>
        public StoredProcedureCollection FindStordProcedures()
        {
            // Needs a connection object in the field, as left by Load. The connection is opened
            // below and closed in finally, and the name list is read fully into this table before
            // any procedure text is fetched.
            DataTable oTable = new DataTable();
            SqlCommand oCommand = new SqlCommand();
            StoredProcedureCollection oCollectionProcedure = new StoredProcedureCollection();

            // This throws if the connection is already open, so it is closed again in finally.
            oSqlConnection.Open();
            try
            {
                oCommand.Connection = oSqlConnection;
                oCommand.CommandType = CommandType.Text;
                oCommand.CommandText = "SELECT name "
                                     + " FROM sysobjects "
                                     + " WHERE type='P'";

                SqlDataReader oDataReader = oCommand.ExecuteReader();
                // Loading all names into the DataTable lets the reader close before
                // ExtractStoredText runs its own reader on the same connection.
                oTable.Load(oDataReader);
                oDataReader.Close();

                foreach (DataRow oRow in oTable.Rows)
                {
                    StoredProcedure oProcedure = new StoredProcedure();
                    oProcedure.Name = oRow["name"].ToString();
                    // One extra query per procedure, each on the connection opened above.
                    oProcedure.Value = ExtractStoredText(oProcedure.Name);
                    oCollectionProcedure.Add(oProcedure);
                }
            }
            finally
            {
                oSqlConnection.Close();
            }
            return oCollectionProcedure;
        }

        /// <summary>
        /// Extract code in the stored procedure.
        /// </summary>
        /// <param name="sCurrentStoredProcedure"></param>
        /// <returns></returns>
        public string ExtractStoredText(string sCurrentStoredProcedure)
        {
            // Expects the shared connection to be open, as FindStordProcedures arranges.
            // sp_helptext returns the definition as rows of text, which are joined in order with
            // nothing added between them.
            string sCode = string.Empty;
            SqlCommand oCommand = new SqlCommand();

            oCommand.Connection = oSqlConnection;
            oCommand.CommandType = CommandType.Text;
            oCommand.CommandText = "EXEC sp_helptext @objname";
            // The name goes in as a parameter value, not into the command text.
            oCommand.Parameters.AddWithValue("@objname", sCurrentStoredProcedure);
            SqlDataReader oDataReader = oCommand.ExecuteReader();
            while (oDataReader.Read())
            {
                sCode = sCode + oDataReader[0].ToString();
            }
            oDataReader.Close();

            return sCode;
        }

        #endregion

            #region Connection

            /// <summary>
            /// Replaces the field with a new connection and opens it; an error from Open goes to
            /// the caller.
            /// </summary>
            private void CreateConnection(String sConnectionString)
            {
                try
                {
                    oSqlConnection = new SqlConnection();
                    oSqlConnection.ConnectionString = sConnectionString;
                    oSqlConnection.Open();
                }
                catch (Exception oE)
                {
                    throw oE;
                }
            }

            /// <summary>
            /// Closes whatever connection the field holds; the field must already be set, or Close
            /// is called on null.
            /// </summary>
            private void CloseConnection()
            {
                try
                {
                    oSqlConnection.Close();
                }
                catch (Exception oE)
                {
                    throw oE;
                }
            }

            #endregion

            #region Loading

            /// <summary>
            /// Builds a View, with columns, relations and rows, for each row of the VIEWS schema
            /// collection except three skipped names. Opens the connection that LoadTables closed
            /// and closes it again in finally.
            /// </summary>
            private ViewTableCollection LoadDatabaseViews()
            {
                ViewTableCollection oTableCollection = new ViewTableCollection();
                DataTable oTable;

                // Open new connection for view...
                oSqlConnection.Open();

                try
                {

                    // The connection was opened again above for the views, since LoadTables
                    // has closed it.
                    oTable = oSqlConnection.GetSchema("VIEWS");

                    // The third column of each schema row is taken as the view name.
                    int iLoop;
                    for (iLoop = 0; iLoop < oTable.Rows.Count; iLoop++)
                    {
                        {
                            View oCurrentTable = new View();

                                oCurrentTable.ViewName = oTable.Rows[iLoop].ItemArray[2].ToString();

                            string sCurrentTableName = oTable.Rows[iLoop].ItemArray[2].ToString();

                            // Rows named syssegments, sysdiagrams or dtproperties are skipped:
                            // their View object is built but never added.
                            switch (sCurrentTableName)
                            {
                                case "syssegments":
                                    break;
                                case "sysdiagrams":
                                    break;
                                case "dtproperties":
                                    break;
                                default:

                                    // A view has relations only if some foreign key names it as
                                    // the child.
                                    oCurrentTable.Relations = FindTableRelations(oCurrentTable.ViewName);


                                    // Doubling ] keeps the name one bracketed identifier: a view
                                    // named a]b is queried as [a]]b]. KeyInfo makes the schema
                                    // table report key flags.
                                    SqlDataReader oDataReader = new SqlCommand("SELECT * FROM [" + sCurrentTableName.Replace("]", "]]") + "]", oSqlConnection).ExecuteReader(CommandBehavior.KeyInfo);

                                    foreach (DataRow row in oDataReader.GetSchemaTable().Rows)
                                    {
                                        Column oColumn = new Column();
                                        oColumn.ColumnName = row["ColumnName"].ToString();
                                        oColumn.Type = DefineDataType(row["DataType"].ToString());
                                        // char(250) is the marker DefineDataType gives string
                                        // types, and it is swapped for the reported size. Example:
                                        // ColumnSize 40 gives char(40), 255 gives char(255), 4000
                                        // gives text.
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
                                        if (Convert.ToBoolean(row["IsIdentity"]))
                                        {
                                            // An identity column is marked as primary key even
                                            // when IsKey is false, and a key column below gets the
                                            // same mark.
                                            oColumn.isPrimaryKey = true;
                                        }

                                        // Set Primary key
                                        if (Convert.ToBoolean(row["IsKey"]))
                                        {
                                            oColumn.isPrimaryKey = true;
                                        }

                                        // Set auto increment
                                        if (Convert.ToBoolean(row["IsAutoIncrement"]))
                                        {
                                            // Any single auto-increment column marks the whole
                                            // view as auto-increment.
                                            oCurrentTable.isAutoIncrement = true;
                                            oColumn.isAutoIncrement = true;
                                        }

                                        oCurrentTable.Columns.Add(oColumn);
                                    }
                                    // Closed before ExtractViewData, which opens another reader on
                                    // this connection.
                                    oDataReader.Close();
                                    // Reads all rows of the view with the column list collected
                                    // above.
                                    oCurrentTable.Rows = ExtractViewData(oCurrentTable);

                                    oTableCollection.Add(oCurrentTable);                                    
                                    break;
                            }
                        }
                    }
                }
                catch (Exception oE)
                {
                    throw oE;
                }
                finally
                {
                    // Left closed on every path, so the CloseConnection in Load then finds it
                    // closed.
                    oSqlConnection.Close();
                }

                return oTableCollection;
            }

            /// <summary>
            /// Builds a Table for each base table in the connection's tables collection, skipping
            /// views and the names sysdiagrams and dtproperties. Needs the connection open and the
            /// relation cache filled, and closes the connection in finally.
            /// </summary>
            private TableCollection LoadTables()
            {
                TableCollection oTableCollection = new TableCollection();

                try
                {
                    // This collection also lists views, which the VIEW test below drops;
                    // Table_Name and TABLE_NAME read the same column, since DataRow name lookup
                    // falls back to ignoring case.
                    foreach (DataRow oRow in oSqlConnection.GetSchema("tables").Rows)
                    {
                        Table oCurrentTable = new Table();

                        oCurrentTable.TableName = oRow["Table_Name"].ToString();

                        string sCurrentTableName = oRow["TABLE_NAME"].ToString();
                        switch (sCurrentTableName)
                        {
                            case "sysdiagrams":
                                break;
                            case "dtproperties":
                                break;
                            default:
                                // Views are skipped here and loaded by LoadDatabaseViews.
                                if (oRow["Table_Type"].ToString() != "VIEW")
                                {
                                    oCurrentTable.Relations = FindTableRelations(oCurrentTable.TableName);


                                    // The ]-doubling keeps a name like a]b a single identifier,
                                    // [a]]b]. KeyInfo is what lets the provider fill IsKey in the
                                    // schema table.
                                    SqlDataReader oDataReader = new SqlCommand("SELECT * FROM [" + sCurrentTableName.Replace("]", "]]") + "]", oSqlConnection).ExecuteReader(CommandBehavior.KeyInfo);

                                    foreach (DataRow row in oDataReader.GetSchemaTable().Rows)
                                    {
                                        Column oColumn = new Column();
                                        oColumn.ColumnName = row["ColumnName"].ToString();
                                        oColumn.Type = DefineDataType(row["DataType"].ToString());
                                        // Same size rule as for views: a ColumnSize over 255 gives
                                        // text, otherwise char of that size, for example 10 gives
                                        // char(10).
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
                                        if (Convert.ToBoolean(row["IsIdentity"]))
                                        {
                                            // IsIdentity and IsKey both lead to isPrimaryKey, so
                                            // either one marks the column.
                                            oColumn.isPrimaryKey = true;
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
                                    // Closed before ExtractData opens its reader on the same
                                    // connection.
                                    oDataReader.Close();
                                    oCurrentTable.Rows = ExtractData(oCurrentTable);

                                    oTableCollection.Add(oCurrentTable);
                                }
                                break;
                        }
                    }
                }
                catch (Exception oE)
                {
                    throw oE;
                }
                finally
                {
                    // Closes the connection after success as well, so the views step has to reopen
                    // it.
                    oSqlConnection.Close();
                }

                return oTableCollection;
            }

            /// <summary>
            /// Joins sysforeignkeys to sysobjects and syscolumns on both sides to get, per
            /// foreign-key column pair, the child table, child column, parent table and parent
            /// column. A key over two columns yields two rows and so two Relation entries. Names
            /// carry no schema, like the TABLE_NAME values they are compared with later.
            /// </summary>
            private RelationCollection FindRelations()
            {
                RelationCollection oRelationCollection = new RelationCollection();
                SqlCommand oCommand = new SqlCommand();
                SqlDataReader oDataReader;

                oCommand.Connection = oSqlConnection;
                oCommand.CommandType = CommandType.Text;

                oCommand.CommandText = "select o.name as TABLEFILLE, fc.name as CLEFILLE,ro.name as TABLEMERE, c.name as CLEMERE from sysobjects o join sysforeignkeys fk on fk.fkeyid = o.id join sysobjects ro on ro.id = fk.rkeyid join syscolumns c on c.id = ro.id and c.colid = fk.rkey join syscolumns fc on fc.id = o.id and fc.colid = fk.fkey";
                                      
                // Runs on the connection Load opened; the reader is closed before Load moves on to
                // LoadTables.
                oDataReader = oCommand.ExecuteReader();

                while (oDataReader.Read())
                {
                    Relation oRelation = new Relation();
                    // Read by position in SELECT order: child table, child column, parent table,
                    // parent column.
                    oRelation.ChildTableName = oDataReader[0].ToString();
                    oRelation.ForeignKeyChildTableColumnName = oDataReader[1].ToString();
                    oRelation.ParentTableName = oDataReader[2].ToString();
                    oRelation.PrimaryKeyParentTableColumnName = oDataReader[3].ToString();
                    oRelationCollection.Add(oRelation);
                }
                oDataReader.Close();

                return oRelationCollection;
            }

            /// <summary>
            /// Exact, case-sensitive match on the child table name; returns a new, possibly empty,
            /// collection.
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
            /// Copies every row of the table into Rows of Cells, reading cell i from result column
            /// i, which BuildCommandText lists in oTable.Columns order. Null values arrive as
            /// DBNull.
            /// </summary>
            private RowCollection ExtractData(Table oTable)
            {
                SqlCommand oCommand = new SqlCommand();
                RowCollection oRowCollection = new RowCollection();

                oCommand.Connection = oSqlConnection;
                oCommand.CommandType = CommandType.Text;
                oCommand.CommandText = BuildCommandText(oTable);

                SqlDataReader oDataReader = oCommand.ExecuteReader();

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
                // Closed so that LoadTables can open the next schema reader on the connection.
                oDataReader.Close();

                return oRowCollection;
            }

            /// <summary>
            /// Same as ExtractData for a View, using the query from BuildViewCommandText.
            /// </summary>
            private RowCollection ExtractViewData(View oTable)
            {
                SqlCommand oCommand = new SqlCommand();
                RowCollection oRowCollection = new RowCollection();

                oCommand.Connection = oSqlConnection;
                oCommand.CommandType = CommandType.Text;
                oCommand.CommandText = BuildViewCommandText(oTable);

                SqlDataReader oDataReader = oCommand.ExecuteReader();

                while (oDataReader.Read())
                {
                    Row oRow = new Row();
                    for (int CountColumn = 0; CountColumn < oTable.Columns.Count; CountColumn++)
                    {
                        Cell oCell = new Cell();
                        oCell.Value = oDataReader[CountColumn];
                        oRow.Cells.Add(oCell);
                    }
                    oRowCollection.Add(oRow);
                }
                oDataReader.Close();

                return oRowCollection;
            }

            /// <summary>
            /// Example: view v with columns Id and Total gives SELECT [Id],[Total] FROM [v]; a ] in
            /// any name is doubled.
            /// </summary>
            private string BuildViewCommandText(View oTable)
            {
                String sCommandText = String.Empty;

                // Create the request    
                sCommandText = "SELECT ";

                // Add all the fields of the table
                int CountSelect = 0;
                foreach (Column oColumn in oTable.Columns)
                {
                    // The counter flips once, so only columns after the first are preceded by a
                    // comma.
                    if (CountSelect == 0)
                    {
                        sCommandText = sCommandText + "[" + oColumn.ColumnName.Replace("]", "]]") + "]";
                        CountSelect = CountSelect + 1;
                    }
                    else
                    {
                        sCommandText = sCommandText + ",[" + oColumn.ColumnName.Replace("]", "]]") + "]";
                    }
                }

                // Add the name of the table
                sCommandText = sCommandText + " FROM [" + oTable.ViewName.Replace("]", "]]") + "]";

                return sCommandText;
            }

            /// <summary>
            /// Example: table Orders with columns Id and Date gives SELECT [Id],[Date] FROM
            /// [Orders].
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
                    if (CountSelect == 0)
                    {
                        sCommandText = sCommandText + "[" + oColumn.ColumnName.Replace("]", "]]") + "]";
                        CountSelect = CountSelect + 1;
                    }
                    else
                    {
                        sCommandText = sCommandText + ",[" + oColumn.ColumnName.Replace("]", "]]") + "]";
                    }
                }

                // Add the name of the table
                sCommandText = sCommandText + " FROM [" + oTable.TableName.Replace("]", "]]") + "]";

                return sCommandText;
            }

            #endregion

            #region Determination of the integrity level

            /// <summary>
            /// Level per table: 1 when it is only referenced as a parent, 2 when it both has
            /// relations and is referenced, 3 when it only has relations; a table with neither
            /// keeps its previous IntegrityLevel. Example: with OrderLines pointing to Orders and
            /// Orders to Customers, Customers gets 1, Orders 2 and OrderLines 3.
            /// </summary>
            private void DeterminateIntegrityLevel()
            {
                bool bTest = false;

                foreach (Table oTable in oProject.Tables)
                {
                    // Every table, the current one included, is scanned for a relation whose
                    // parent is the current table; each scan visits all relations, with no early
                    // exit.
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

                    // No two of the three tests can hold for one table, so at most one level is
                    // set.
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

                    // Reset so the next table starts out as unreferenced.
                    bTest = false;
                }
            }

        #endregion

            #region Conversion

            /// <summary>
            /// The checks run in order and the last match wins. "System.Int32" → "int",
            /// "System.Byte" (tinyint) → "int" and "System.Byte[]" → "image". A type matching
            /// nothing, such as Single, returns an empty string.
            /// </summary>
            private String DefineDataType(String sTypeRecu)
            {
                String sType = String.Empty;

                if (sTypeRecu == "System.String")
                {
                    sType = "char(250)";
                }

                if (sTypeRecu.ToLower().IndexOf("bool") != -1)
                {
                    sType = "bit";
                }

                if (sTypeRecu.ToLower().IndexOf("string") != -1)
                {
                    sType = "char(250)";
                }

                if (sTypeRecu.ToLower().IndexOf("date") != -1)
                {
                    sType = "datetime";
                }

                // Only the exact name System.Decimal maps here; System.Double becomes decimal
                // through the next test.
                if (sTypeRecu == "System.Decimal")
                {
                    sType = "decimal";
                }

                if (sTypeRecu.ToLower().IndexOf("double") != -1)
                {
                    sType = "decimal";
                }

                if (sTypeRecu.ToLower().IndexOf("byte") != -1)
                {
                    sType = "image";
                }

                // System.Int16, Int32 and Int64 contain "int" and end here; System.Byte also ends
                // as int through the exact test below, after the byte test made it image.
                if (sTypeRecu.ToLower().IndexOf("int") != -1)
                {
                    sType = "int";
                }

                if (sTypeRecu == "System.Int32" || sTypeRecu == "System.Byte")
                {
                    sType = "int";
                }

                // This is the last test, so a Guid type keeps uniqueidentifier whatever matched
                // before.
                if (sTypeRecu.ToLower().IndexOf("guid") != -1)
                {
                    sType = "uniqueidentifier";
                }

                return sType;
            }

            #endregion

        #region SQL

        /// <summary>
        /// Opens a fresh connection from the string in the shared field, runs one statement and
        /// reports the outcome through the event. A SqlException is caught, reported with bError
        /// true and returned as false; a failure to connect is thrown before any event.
        /// </summary>
        public bool ExecuteRequestNonQuery(string sRequest,string sConnectionString)
            {
                SqlCommand oCommand  = new SqlCommand();
                bool bSuccess = true;

                CreateConnection(sConnectionString);

                try
                {
                    oCommand.Connection = oSqlConnection;
                    oCommand.CommandType = CommandType.Text;
                    oCommand.CommandText = sRequest;
                    oCommand.ExecuteNonQuery();

                    string sMessage = "succes .";
                    this.LaunchDelegueGenerationProgress(sRequest, sMessage, false);
                }
                catch (System.Data.SqlClient.SqlException oE)
                {
                    bSuccess = false;
                    string sMessage = "error : " + oE.Message;
                    this.LaunchDelegueGenerationProgress(sRequest, sMessage, true);

                }
                // Reached after both the success path and the caught-error path, so the connection
                // in the field is closed in both.
                CloseConnection();                
                return bSuccess;
            }

            /// <summary>
            /// Uses a new connection from the string, which Fill opens and closes again. On a
            /// SqlException the table is returned empty.
            /// </summary>
            public DataTable ExecuteFillRequest(string sRequest, string sConnectionString)
            {
                
                // Replacing the field means a later FindStordProcedures call uses this connection
                // string.
                oSqlConnection = new SqlConnection();
                oSqlConnection.ConnectionString = sConnectionString;
                SqlDataAdapter oDataAdapter = new SqlDataAdapter();
                DataTable oTable = new DataTable();
                try
                {
                    oDataAdapter.SelectCommand = new SqlCommand();

                    oDataAdapter.SelectCommand.Connection = oSqlConnection;
                    oDataAdapter.SelectCommand.CommandType = CommandType.Text;
                    oDataAdapter.SelectCommand.CommandText = sRequest;
                    oDataAdapter.Fill(oTable);

                    string sMessage = "succes .";
                    this.LaunchDelegueGenerationProgress(sRequest, sMessage, false);
                }
                catch (SqlException oE)
                {
                    string sMessage = "error : " + oE.Message;
                    this.LaunchDelegueGenerationProgress(sRequest, sMessage, true);
                }
                return oTable;
            }
            #endregion

         #region Events

        /// <summary>
        /// With no subscribers the call does nothing. It is public, so outside callers can report
        /// through the same event.
        /// </summary>
        public void LaunchDelegueGenerationProgress(string sRequest, string sMessage, bool bError)
        {               
            if (EventDelegueGenerationProgress!= null)
            { 
                EventDelegueGenerationProgress(sRequest,sMessage,bError); 
            }
        }

        #endregion

    }

}
