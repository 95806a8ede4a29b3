/*
 * Converts between XML files and the Project, Table, Row and Cell model, and also loads and saves
 * two small XML lists. OpenXmlFile reads a file through a DataSet into tables. GenerateXml writes
 * the tables marked Generate back out, raising the progress event once per table. It then calls
 * GenerateXsdSchema to write a schema beside the output file. LoadIntellisenseKeywordCollection
 * and GetExternalTools stream through an XmlReader, and SaveTools writes the Tools layout that
 * GetExternalTools reads back.
 */
using System.Xml;
using System.Data;
using NET2CsSQL.BObject;

namespace NET2CsSQL.BData
{
    public class ManagementXml
    {

        /// <summary>
        /// Open xml file
        /// </summary>
        /// <param name="sFilePath"></param>
        /// <returns>Project</returns>
        public Project OpenXmlFile(string sFilePath)
        {
            Project oProject = new Project();
            DataSet oDataSet = new DataSet();
            // DataSet.ReadXml infers the tables from the XML itself, so a repeating element
            // becomes a table named after it and its child elements or attributes become columns.
            oDataSet.ReadXml(sFilePath);
            foreach (DataTable oXmlTable in oDataSet.Tables)
            {

                Table oTable = new Table();
                oTable.TableName = oXmlTable.TableName;

                foreach (DataRow oRow in oXmlTable.Rows)
                { 
                    // ItemArray gives the values in column order, so cell i lines up with column i
                    // added below; a missing value is DBNull, whose ToString gives an empty
                    // string.
                    System.Collections.IEnumerator myEnumerator = oRow.ItemArray.GetEnumerator();

                    Row oNewRow = new Row();

                    while (myEnumerator.MoveNext())
                    {
                        Cell oCell = new Cell();
                        oCell.Value = myEnumerator.Current.ToString();
                        oNewRow.Cells.Add(oCell);
                    }

                    oTable.Rows.Add(oNewRow);
                }

                // Columns follow the DataTable's own column order, including any linking key
                // columns the DataSet adds for nested elements, so they stay aligned with the
                // cells read above.
                foreach (DataColumn oColumn in oXmlTable.Columns)
                {
                    Column oNewColumn = new Column();
                    oNewColumn.ColumnName = oColumn.ColumnName;
                    oTable.Columns.Add(oNewColumn);
                }

                oProject.Tables.Add(oTable);
            }
            return oProject;
        }

        /// <summary>
        /// Delegue pour la generation
        /// </summary>
        /// <param name="sRequest"></param>
        /// <param name="sMessage"></param>
        public delegate void DelegueGenerationProgress(string sRequest, string sMessage, bool bError);

        /// <summary>
        /// Event Delegue de généeration
        /// </summary>
        public event DelegueGenerationProgress EventDelegueGenerationProgress;

        /// <summary>
        /// Generate xml
        /// </summary>
        /// <param name="oProject"></param>
        /// <param name="sFilePath"></param>
        public void GenerateXml(Project oProject, string sFilePath)
        {
            try
            {
                XmlWriterSettings oSettings = new XmlWriterSettings();
                oSettings.Indent = true;
                oSettings.Encoding = System.Text.Encoding.UTF8;
                using XmlWriter oXmlWriter = XmlWriter.Create(sFilePath, oSettings);

                // A single root element wraps every table, and each row becomes an element named
                // after its table with one child per column, the same shape ReadXml infers back
                // into tables.
                oXmlWriter.WriteStartElement("root");
                foreach (Table oTable in oProject.Tables)
                {
                    if (oTable.Generate)
                    {
                        string sRequest = "Table " + oTable.TableName;
                        string sMessage = "succes .";
                        // The event is raised before the table is written, so success is reported
                        // even if writing that table then throws.
                        this.LaunchDelegueGenerationProgress(sRequest, sMessage, false);


                        // A table without rows still gets one element holding an empty child per
                        // column, so its name and columns appear in the file and in the inferred
                        // schema; reading it back gives one row of empty cells.
                        if (oTable.Rows.Count == 0 )
                        {
                            oXmlWriter.WriteStartElement(this.FormatElement(oTable.TableName));

                            for (int iColumn = 0; iColumn <= oTable.Columns.Count - 1 ; iColumn++)
                            {
                                oXmlWriter.WriteElementString(this.FormatElement(oTable.Columns[iColumn].ColumnName), "");
                            }

                            oXmlWriter.WriteEndElement();
                        }
                        else
                        {
                            for (int iRow = 0; iRow <= oTable.Rows.Count - 1; iRow++)
                            {

                                oXmlWriter.WriteStartElement(this.FormatElement(oTable.TableName));

                                for (int iColumn = 0; iColumn <= oTable.Columns.Count - 1; iColumn++)
                                {
                                    // Cells are read by column index, so a row with fewer cells
                                    // than the table has columns throws here. The exception is
                                    // rethrown, the writer closed and no schema written.
                                    oXmlWriter.WriteElementString(this.FormatElement(oTable.Columns[iColumn].ColumnName), this.FormatString(oTable.Rows[iRow].Cells[iColumn].Value.ToString()));
                                }

                                oXmlWriter.WriteEndElement();
                            }
                        }

                    }
                }
                // Closing here flushes the finished file before GenerateXsdSchema reads it; the
                // later dispose from the using declaration has nothing left to do.
                oXmlWriter.WriteEndElement();
                oXmlWriter.Close();
                GenerateXsdSchema(sFilePath);
            }

            #region Catch
            catch (System.Exception oEx)
            {
                throw oEx;
            }
            #endregion
        }

        /// <summary>
        /// Generate Xsd Schema
        /// </summary>
        /// <param name="sFilePath"></param>
        private void GenerateXsdSchema(string sFilePath)
        {
            try
            {
                // When the file is absent, no schema is written and nothing tells the caller.
                if (System.IO.File.Exists(sFilePath))
                {
                    DataSet oDataSet = new DataSet();
                    ManagementIO oManagementIO = new ManagementIO();
                    // The file holds data and no schema, so ReadXmlSchema infers the schema from
                    // the element structure.
                    oDataSet.ReadXmlSchema(sFilePath);
                    // For example "Data/export.xml" gives "Data/export.xsd", written next to the
                    // data file.
                    string sFilePathShema = System.IO.Path.ChangeExtension(sFilePath, "xsd");
                    oManagementIO.WriteAllText(sFilePathShema, oDataSet.GetXmlSchema());
                }
            }
            #region Catch
            catch (System.Exception oEx)
            {
                throw oEx;
            }
            #endregion
        }

        /// <summary>
        /// Formatage string pour xml
        /// </summary>
        /// <param name="sReceived"></param>
        public string FormatString(string sReceived)
        {
            // WriteElementString escapes what XML needs, such as < and >, so the value is kept as
            // it is: "a/b <c>" is read back as "a/b <c>".
            return sReceived;
        }

        /// <summary>
        /// Removes "/", "<", ">" and "°", and spaces become underscores because element names
        /// cannot contain spaces. For example "Order Date" becomes "Order_Date". Names that start
        /// with a digit or hold other punctuation are passed through unchanged, and XmlWriter
        /// throws on them.
        /// </summary>
        public string FormatElement(string sReceived)
        {
            // Spaces are replaced last, after the other characters are removed, so "A / B" becomes
            // "A  B" and then "A__B".
            return sReceived.Replace("/", "").Replace("<", "").Replace(">", "").Replace("°", "").Replace(" ", "_");
        } 

        /// <summary>
        /// Declenchement progression generation
        /// </summary>
        /// <param name="sRequest"></param>
        /// <param name="sMessage"></param>
        public void LaunchDelegueGenerationProgress(string sRequest, string sMessage, bool bError)
        {
            // Raising the event only when a handler is attached avoids calling a null delegate
            // when nothing has subscribed.
            if (this.EventDelegueGenerationProgress != null)
            {
                this.EventDelegueGenerationProgress(sRequest, sMessage, bError);
            }
        }

        /// <summary>
        /// Load Intellisense keywords
        /// </summary>
        /// <param name="sXmlKeywordFilePath"></param>
        public NETIntelli.IntellisenseKeywordCollection LoadIntellisenseKeywordCollection(string sXmlKeywordFilePath)
        {
            NETIntelli.IntellisenseKeywordCollection oIntellisenseKeywordCollection;

            try
            {
                oIntellisenseKeywordCollection = new NETIntelli.IntellisenseKeywordCollection();

                using XmlReader oXmlReader = XmlReader.Create(sXmlKeywordFilePath);

                while (oXmlReader.Read())
                {
                    // Any element named Keyword is taken, at whatever depth it sits, and
                    // ReadString gives its text, so an empty Keyword element adds a keyword with
                    // an empty name.
                    if (oXmlReader.NodeType == XmlNodeType.Element && oXmlReader.Name == "Keyword")
                    {
                        NETIntelli.IntellisenseKeyword oIntellisenseKeyword = new NETIntelli.IntellisenseKeyword();
                        oIntellisenseKeyword.Name = oXmlReader.ReadString();
                        oIntellisenseKeywordCollection.Add(oIntellisenseKeyword);
                    }
                }

            }
            #region Catch
            catch (System.Exception oEx)
            {
                throw oEx;
            }
            #endregion
            return oIntellisenseKeywordCollection;

        }

        /// <summary>
        /// Get External Tools
        /// </summary>
        /// <param name="sXmlToolsPath"></param>
        public ToolCollection GetExternalTools(string sXmlToolsPath)
        {
            ToolCollection oToolCollection;

            try
            {
                oToolCollection = new ToolCollection();

                // A new Tool is created at each Tool start tag, and the Name and Path elements
                // that follow fill that current one; a Name or Path met before any Tool start
                // finds it null and the exception reaches the caller.
                Tool oTool = null;

                using XmlReader oXmlReader = XmlReader.Create(sXmlToolsPath);

                while (oXmlReader.Read())
                {
                    if (oXmlReader.NodeType == XmlNodeType.Element && oXmlReader.Name == "Tool")
                    {
                        oTool = new Tool();
                    }
                    if (oXmlReader.NodeType == XmlNodeType.Element && oXmlReader.Name == "Name")
                    {
                        oTool.Name = oXmlReader.ReadString();
                    }
                    if (oXmlReader.NodeType == XmlNodeType.Element && oXmlReader.Name == "Path")
                    {
                        oTool.Path = oXmlReader.ReadString();
                    }
                    // The tool is added on its end tag, so a self-closed empty Tool element, which
                    // produces no end-tag node, is never added.
                    if (oXmlReader.NodeType == XmlNodeType.EndElement && oXmlReader.Name == "Tool")
                    {
                        oToolCollection.Add(oTool);
                    }
                }

                // The reader is closed here, and the using declaration disposes it again on
                // leaving the block.
                oXmlReader.Close();

            }
            #region Catch
            catch (System.Exception oEx)
            {
                throw oEx;
            }
            #endregion
            return oToolCollection;
        }

        /// <summary>
        /// Save Tools
        /// </summary>
        /// <param name="oToolCollection"></param>
        /// <param name="sXmlToolsPath"></param>
        public void SaveTools(ToolCollection oToolCollection, string sXmlToolsPath)
        {
            try
            {
                XmlWriterSettings oSettings = new XmlWriterSettings();
                oSettings.Indent = true;
                oSettings.Encoding = System.Text.Encoding.UTF8;
                using XmlWriter oXmlWriter = XmlWriter.Create(sXmlToolsPath, oSettings);

                // Writes Tools/Tool/Name and Path, the same layout that GetExternalTools reads.
                // Any exception, such as an unwritable path, reaches the caller, and the writer
                // is closed.
                oXmlWriter.WriteStartElement("Tools");
                // Each tool becomes one Tool element in collection order, so loading the file back
                // yields the tools in the same order.
                foreach (Tool oTool in oToolCollection)
                {
                    oXmlWriter.WriteStartElement("Tool");
                    oXmlWriter.WriteElementString("Name", oTool.Name );
                    oXmlWriter.WriteElementString("Path",  oTool.Path );
                    oXmlWriter.WriteEndElement();

                }
                oXmlWriter.WriteEndElement();
                oXmlWriter.Close();

            }
            catch (System.Exception)
            {
                throw;
            }

        }


    }
}
