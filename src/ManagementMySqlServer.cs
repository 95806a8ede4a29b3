/*
 * Loads a MySQL database description into a Project and runs statements against it. Load stores
 * the connection string and reads each table from SHOW TABLES, then reads its column names and
 * declared types from DESCRIBE, each on a connection of its own from TheConnect. The statement
 * methods open the shared oSqlConnection through CreateConnection, report each outcome through
 * EventDelegueGenerationProgress and close it again. The view and stored-procedure readers call
 * Open on that same shared object, and the row readers expect it to be already open.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using NET2CsSQL.BObject;
namespace NET2CsSQL.BData
{
    public class ManagementMySqlServer
    {
        /// <summary>
        /// Set by Load; DeterminateIntegrityLevel iterates its Tables.
        /// </summary>
        private Project oProject;
        /// <summary>
        /// Assigned only by CreateConnection. Methods that call Open on it need an earlier
        /// CreateConnection, after which the statement methods have left it closed.
        /// </summary>
        private MySqlConnection oSqlConnection;
        /// <summary>
        /// Pool of relations that FindTableRelations filters by child table name; Load resets it to
        /// empty.
        /// </summary>
        private RelationCollection oFindRelationCollection;
        /// <summary>
        /// Kept by Load and ExecuteFillRequest for LoadTables, which opens its own connections from
        /// it.
        /// </summary>
        private string sConnectionString;

        public ManagementMySqlServer()
        {
        }

        #region "Generation des events de l'application" 
        public delegate void DelegueGenerationProgress(string sRequest, string sMessage, bool bError);
        public event DelegueGenerationProgress EventDelegueGenerationProgress;
        #endregion

        #region "Generation du project"
        //Generation du project
        public Project Load(string sConnectionString)
        {
            // A new Project and an empty relation pool are created on each call. Load fills only
            // Tables, through LoadTables.
            oProject = new Project();
            oFindRelationCollection = new RelationCollection();
            this.sConnectionString = sConnectionString;
            oProject.Tables = LoadTables();


            return oProject;
        }
        /// <summary>
        /// Lists the procedure names with one query and buffers them into a DataTable, then closes
        /// that reader. It then fetches each body through ExtractStoredText on the same open
        /// connection; buffering first keeps only one reader open at a time. oSqlConnection must
        /// already exist in a closed state, and the finally closes it again.
        /// </summary>
        public StoredProcedureCollection FindStordProcedures()
        {
            DataTable dt = new DataTable();
            MySqlCommand sqlCommande = new MySqlCommand();
            StoredProcedureCollection oProcedureStoquee = new StoredProcedureCollection();

            oSqlConnection.Open();
            try
            {
                sqlCommande.Connection = oSqlConnection;
                sqlCommande.CommandType = CommandType.Text;
                sqlCommande.CommandText = "SELECT name  FROM sysobjects  WHERE type='P'";
                MySqlDataReader dr = sqlCommande.ExecuteReader();
                dt.Load(dr);
                dr.Close();
                foreach (DataRow oRow in dt.Rows)
                {
                    StoredProcedure oStoredProcedure = new StoredProcedure();
                    oStoredProcedure.Name = oRow["name"].ToString();
                    oStoredProcedure.Value = this.ExtractStoredText(oStoredProcedure.Name);
                    oProcedureStoquee.Add(oStoredProcedure);
                }
            }
            finally
            {
                // Closed on every path, so that a later call can open the connection again.
                oSqlConnection.Close();
            }
            return oProcedureStoquee;
        }
        /// <summary>
        /// Joins the first field of every returned row into one string, in row order, with no
        /// separator added. The connection must already be open. A null name becomes an empty name
        /// before escaping.
        /// </summary>
        public string ExtractStoredText(string sCurrentStoredProcedure)
        {
            string sMyReturnValue = string.Empty;
            MySqlDataReader dr = null;
            MySqlCommand sqlCommande = new MySqlCommand();
            sqlCommande.Connection = this.oSqlConnection;
            sqlCommande.CommandType = CommandType.Text;
            sqlCommande.CommandText = "sp_helptext '" + MySqlHelper.EscapeString(sCurrentStoredProcedure ?? string.Empty) + "'";
            dr = sqlCommande.ExecuteReader();

            while (dr.Read())
            {
                sMyReturnValue = sMyReturnValue + dr[0].ToString();
            }
            dr.Close();
            return sMyReturnValue;
        }
        /// <summary>
        /// Replaces the shared connection with a newly opened one; an open failure propagates to
        /// the caller.
        /// </summary>
        private void CreateConnection(string sConnectionString)
        {
            try
            {
                oSqlConnection = null;
                oSqlConnection = new MySqlConnection(sConnectionString);
                oSqlConnection.Open();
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
                oSqlConnection.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Builds View objects from the "Views" schema and skips the names sysdiagrams and
        /// dtproperties. Each column's .NET type name goes through DefineDataType, and string
        /// columns then get a length: ColumnSize 40 gives "char(40)", and 300 gives "text". A
        /// column is marked as key when IsIdentity or IsKey is set, and any auto-increment column
        /// marks the whole view. The finally closes the connection after the loop or on error.
        /// </summary>
        private ViewTableCollection LoadDatabaseViews()
        {
            ViewTableCollection oViews = new ViewTableCollection();
            oSqlConnection.Open();
            try
            {
                MySqlDataReader dr;
                foreach (DataRow oSchemaRow in oSqlConnection.GetSchema("Views").Rows)
                {
                    View oView = new View();
                    oView.ViewName = oSchemaRow["Table_Name"].ToString();
                    string sTableNameTemp = oSchemaRow["TABLE_NAME"].ToString();
                    if (
                        (sTableNameTemp != "sysdiagrams") &&
                        (sTableNameTemp != "dtproperties")
                       )
                    {
                        // Taken from oFindRelationCollection, so it holds only what that pool
                        // contains when this runs.
                        oView.Relations = this.FindTableRelations(oView.ViewName);
                        dr = new MySqlCommand("SELECT * FROM [" + sTableNameTemp + "]", this.oSqlConnection).ExecuteReader(CommandBehavior.KeyInfo);
                        foreach (DataRow ChampDr in dr.GetSchemaTable().Rows)
                        {
                            Column oColumn = new Column();
                            oColumn.ColumnName = ChampDr["ColumnName"].ToString();
                            oColumn.Type = DefineDataType(ChampDr["DataType"].ToString());
                            if (oColumn.Type == "char(250)")
                            {
                                if (Convert.ToInt32(ChampDr["ColumnSize"]) > 255)
                                {
                                    oColumn.Type = "text";
                                }
                                else
                                {
                                    oColumn.Type = "char(" + Convert.ToString(ChampDr["ColumnSize"]) + ")";
                                }
                            }

                            if (Convert.ToBoolean(ChampDr["AllowDBNull"]))
                            {
                                oColumn.isAllowDbNull = true;
                            }

                            if (Convert.ToBoolean(ChampDr["IsIdentity"]))
                            {
                                oColumn.isPrimaryKey = true;
                            }
                            if (Convert.ToBoolean(ChampDr["IsKey"]))
                            {
                                oColumn.isPrimaryKey = true;
                            }
                            if (Convert.ToBoolean(ChampDr["IsAutoIncrement"]))
                            {
                                oView.isAutoIncrement = true;
                                oColumn.isAutoIncrement = true;
                            }
                            oView.Columns.Add(oColumn);
                        }
                        // Closed before ExtractViewData runs its own query on the same connection.
                        dr.Close();
                        oView.Rows = this.ExtractViewData(oView);
                        oViews.Add(oView);
                    }
                }
                return oViews;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oSqlConnection.Close();
            }
        }
        /// <summary>
        /// Uses two connections: the one from TheConnect carries the SHOW TABLES reader through the
        /// whole loop, and each table gets a second one for DESCRIBE, because the first still has a
        /// reader open. Names and types are copied as DESCRIBE returns them in its first two
        /// fields. No rows, relations or key flags are read here.
        /// </summary>
        private TableCollection LoadTables()
        {
            TableCollection oTables = new TableCollection();
            MySqlDataReader reader;
            MySqlCommand cmd = new MySqlCommand();
            try
            {
                
                String QueryString = "SHOW TABLES";
                cmd.CommandText = QueryString;
                cmd.CommandType = CommandType.Text;
                cmd.Connection = TheConnect(this.sConnectionString);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Table oTable = new Table();
                    // TableName keeps the raw name; only the DESCRIBE text doubles backticks, so a
                    // name a`b is queried as `a``b`.
                    oTable.TableName = reader.GetString(0);
                    String sDescribeQuery = "DESCRIBE `" + reader.GetString(0).Replace("`", "``") + "`";
                    MySqlDataReader oDescribeReader;
                    MySqlCommand command = new MySqlCommand();
                    command.CommandText = sDescribeQuery;
                    command.CommandType = CommandType.Text;
                    // Disposed at the end of each table, also when DESCRIBE fails.
                    using MySqlConnection oDescribeConnection = TheConnect(this.sConnectionString);
                    command.Connection = oDescribeConnection;
                    oDescribeReader = command.ExecuteReader();
                    while (oDescribeReader.Read())
                    {

                        Column oColumn = new Column();
                        oColumn.ColumnName = oDescribeReader.GetValue(0).ToString();
                        oColumn.Type = oDescribeReader.GetValue(1).ToString();
                        oTable.Columns.Add(oColumn);
                    }
                    command.Connection.Close();
                    oTables.Add(oTable);
                }
                reader.Close();
                return oTables;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Checked because cmd.Connection stays null if TheConnect throws before the
                // assignment.
                if (cmd.Connection != null)
                {
                    cmd.Connection.Close();
                }
            }
        }
        /// <summary>
        /// Runs SHOW TABLES on the shared open connection and closes the reader without reading it;
        /// the returned collection is always empty.
        /// </summary>
        private RelationCollection FindRelations()
        {
            RelationCollection oRelations = new RelationCollection();
            MySqlCommand sqlCommande = new MySqlCommand();
            sqlCommande.Connection = this.oSqlConnection;
            sqlCommande.CommandType = CommandType.Text;
            sqlCommande.CommandText = "SHOW TABLES";
            MySqlDataReader drSql = sqlCommande.ExecuteReader();
            drSql.Close();
            return oRelations;
        }
        /// <summary>
        /// Returns the pool's relations whose ChildTableName exactly equals the given name, in pool
        /// order, or an empty collection when none match.
        /// </summary>
        private RelationCollection FindTableRelations(string sChildTableName)
        {
            RelationCollection oTableRelations = new RelationCollection();
            foreach (Relation oRelation in this.oFindRelationCollection)
            {
                if (oRelation.ChildTableName == sChildTableName)
                {
                    oTableRelations.Add(oRelation);
                }
            }
            return oTableRelations;
        }
        /// <summary>
        /// Uses the query from BuildCommandText on the shared connection, which must already be
        /// open. Each row gets Columns.Count cells in column order.
        /// </summary>
        private RowCollection ExtractData(Table oTable)
        {
            MySqlCommand sqlCommand = new MySqlCommand();
            RowCollection oRows = new RowCollection();
            sqlCommand.Connection = this.oSqlConnection;
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandText = this.BuildCommandText(oTable);           
            MySqlDataReader dr = sqlCommand.ExecuteReader();
            while (dr.Read())
            {
                Row oRow = new Row();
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
        /// Same row copy as ExtractData, but for a view, using the bracketed query from
        /// BuildViewCommandText.
        /// </summary>
        private RowCollection ExtractViewData(View oTable)
        {
            MySqlCommand sqlCommande = new MySqlCommand();
            RowCollection oRows = new RowCollection();
            sqlCommande.Connection = this.oSqlConnection;
            sqlCommande.CommandType = CommandType.Text;
            sqlCommande.CommandText = this.BuildViewCommandText(oTable);
            MySqlDataReader dr = sqlCommande.ExecuteReader();
            while (dr.Read())
            {
                Row oRow = new Row();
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
        /// Example: columns A and B of view V give "SELECT [A],[B] FROM [V]"; i only tells whether
        /// a comma is needed.
        /// </summary>
        private string BuildViewCommandText(View oTable)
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
            s = s + " FROM [" + oTable.ViewName + "]";
            return s;
        }
        /// <summary>
        /// Same shape as BuildViewCommandText, but names are wrapped in parentheses: columns A and
        /// B of table T give "SELECT (A),(B) FROM (T)".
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
                    s = s + "(" + oColumn.ColumnName + ")";
                    i += 1;
                }
                else
                {
                    s = s + ",(" + oColumn.ColumnName + ")";
                }
            }
            s = s + " FROM (" + oTable.TableName + ")";
            return s;
        }
        /// <summary>
        /// A table gets level 1 when some table's relation names it as parent and it has no
        /// relations, 2 when it is both, and 3 when it has relations but is no parent. Any other
        /// table keeps its level, and bIsParent is reset after each table.
        /// </summary>
        private void DeterminateIntegrityLevel()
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
                bIsParent = false;
            }
        }
        /// <summary>
        /// The checks are not exclusive, so each later match overwrites an earlier one and the
        /// order decides the result. "System.Int32" ends as int, "System.Byte[]" as image and
        /// "System.Guid" as uniqueidentifier. "System.Single" matches nothing and returns an empty
        /// string.
        /// </summary>
        private string DefineDataType(string sTypeRecu)
        {
            string sMyReturnValue = string.Empty;
            if (sTypeRecu == "System.String")
            {
                sMyReturnValue = "char(250)";
            }
            if (sTypeRecu.ToLower().IndexOf("bool") != -1)
            {
                sMyReturnValue = "bit";
            }
            if (sTypeRecu.ToLower().IndexOf("string") != -1)
            {
                sMyReturnValue = "char(250)";
            }
            if (sTypeRecu.ToLower().IndexOf("date") != -1)
            {
                sMyReturnValue = "datetime";
            }
            if (sTypeRecu == "System.Decimal")
            {
                sMyReturnValue = "decimal";
            }

            if (sTypeRecu.ToLower().IndexOf("double") != -1)
            {
                sMyReturnValue = "decimal";
            }
            if (sTypeRecu.ToLower().IndexOf("byte") != -1)
            {
                sMyReturnValue = "image";
            }
            if (sTypeRecu.ToLower().IndexOf("int") != -1)
            {
                sMyReturnValue = "int";
            }
            if (sTypeRecu == "System.Int32")
            {
                sMyReturnValue = "int";
            }

            if (sTypeRecu.ToLower().IndexOf("guid") != -1)
            {
                sMyReturnValue = "uniqueidentifier";
            }
            return sMyReturnValue;
        }
        //Fin Generation du project
        #endregion

        #region "Gestion des requetes"
        public bool ExecuteRequestNonQuery(string sRequest, string sConnectionString)
        {
            // The shared connection is opened before the try, so an open failure is thrown, not
            // reported. A statement error is reported through the event and returned as false, and
            // the finally closes the connection on every path after the open.
            MySqlCommand oSqlCommande;
            bool bTest = true;
            oSqlCommande = new MySqlCommand();
            this.CreateConnection(sConnectionString);
            try
            {
                oSqlCommande.Connection = this.oSqlConnection;
                oSqlCommande.CommandType = CommandType.Text;
                oSqlCommande.CommandText = sRequest;
                oSqlCommande.ExecuteNonQuery();
                string sMessage = "succes .";
                LaunchDelegueGenerationProgress(sRequest, sMessage, false);

            }
            catch (Exception ex)
            {
                bTest = false;
                string sMessage = "error : " + ex.Message;
                LaunchDelegueGenerationProgress(sRequest, sMessage, true);

            }
            finally
            {
                this.CloseConnection();
            }
            return bTest;
        }
        /// <summary>
        /// Also stores the connection string for later loads. Only MySqlException is caught: it is
        /// reported with bError true, and the table is returned as filled so far, possibly empty.
        /// Any other exception propagates after the finally closes the connection.
        /// </summary>
        public DataTable ExecuteFillRequest(string sRequest, string sConnectionString)
        {
            this.sConnectionString = sConnectionString;
            this.CreateConnection(sConnectionString);
            MySqlDataAdapter oMySqlDataAdapter = new MySqlDataAdapter();
            DataTable TablePrincipale = new DataTable();
            try
            {
                oMySqlDataAdapter.SelectCommand = new MySqlCommand();
                oMySqlDataAdapter.SelectCommand.Connection = this.oSqlConnection;
                oMySqlDataAdapter.SelectCommand.CommandType = CommandType.Text;
                oMySqlDataAdapter.SelectCommand.CommandText = sRequest;
                oMySqlDataAdapter.Fill(TablePrincipale);
                string sMessage = "succes .";
                this.LaunchDelegueGenerationProgress(sRequest, sMessage, false);
            }
            catch (MySqlException ex)
            {
                string sMessage = "error : " + ex.Message;
                this.LaunchDelegueGenerationProgress(sRequest, sMessage, true);
            }
            finally
            {
                this.CloseConnection();
            }
            return TablePrincipale;
        }
        /// <summary>
        /// Raises the event only when at least one handler is attached.
        /// </summary>
        public void LaunchDelegueGenerationProgress(string sRequest, string sMessage, bool bError)
        {
            if (null != EventDelegueGenerationProgress)
            {
                EventDelegueGenerationProgress(sRequest, sMessage, bError);
            }
        }
        #endregion


        /// <summary>
        /// Opens a new connection, independent of oSqlConnection, that the caller then owns and
        /// must close. If Open throws, the exception is caught, Close is called and the unopened
        /// connection is still returned, so the failure appears at the caller's first command.
        /// </summary>
        public static MySqlConnection TheConnect(String sConnectionString)
        {
            MySqlConnection conn = null;
            try
            {
                // create new mysql connection object
                conn = new MySqlConnection(sConnectionString);
                // open mysql database connection

                conn.Open();
            }
            catch (Exception)
            {
                conn.Close();
            }

            return conn;
        }
    }
}
