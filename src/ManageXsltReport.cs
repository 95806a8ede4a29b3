using System;
using System.Data.Common;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Xml;
using NET2CsSQL.BObject;
using NET2CsSQL.Trace;

namespace NET2CsSQL.BData
{
    /// <summary>
    /// Writes the traces to Traces.xml in the reports folder, applies Report.xslt to produce
    /// Report.html, and opens the result.
    /// </summary>
    public class ManageXsltReport
    {
        /// <summary>
        /// Logue de trace dans le rapport XSLT 
        /// </summary>
        /// <param name="oTraces"></param>
        /// <param name="sReportsPath"></param>
        public void BuildXsltReport(TraceCollection oTraces, Properties oProperties ,string sReportsPath)
        {
            XmlDocument oXmlDoc;
            string sXmlTracesPath = Path.Combine(sReportsPath, "Traces.xml");
            string sXsltPath = Path.Combine(sReportsPath, "Report.xslt");
            string sReportHtmlPath = Path.Combine(sReportsPath, "Report.html");
            try
            {
                // The transform runs only when GenerateXml reports success and both the XML file
                // and the stylesheet exist. Otherwise the method returns without doing anything
                // and without an error.
                if (this.GenerateXml(oTraces, oProperties, sXmlTracesPath))
                { 
                    if (File.Exists(sXmlTracesPath) && File.Exists(sXsltPath))
                    {
                        oXmlDoc = new XmlDocument();
                        // Passing true turns on XSLT debugging, which slows the transform down.
                        System.Xml.Xsl.XslCompiledTransform xslTransform = new System.Xml.Xsl.XslCompiledTransform(true);
                        // The HTML is written as Windows-1252 even though Traces.xml is UTF-8.
                        // Characters that code page cannot represent are replaced in the report.
                        // .NET knows that code page only once the code-pages provider is registered.
                        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                        using StreamWriter sw = new StreamWriter(sReportHtmlPath, false, Encoding.GetEncoding(1252));

                        oXmlDoc.Load(sXmlTracesPath);
                        xslTransform.Load(sXsltPath);
                        xslTransform.Transform(oXmlDoc, null, sw);
                        sw.Close();
                        if (File.Exists(sReportHtmlPath))
                        {
                            // Opens the HTML file with the shell's default handler for .html
                            // files (xdg-open on Linux); without UseShellExecute .NET would try to
                            // run the file itself.
                            Process.Start(new ProcessStartInfo(sReportHtmlPath) { UseShellExecute = true });
                        }
 
                    }
                }
            }
            #region Catch
            catch (System.Exception)
            {
                throw;
            }
            #endregion

        }

        /// <summary>
        /// Retourne un fichier Xml contenant les logues de trace.
        /// </summary>
        /// <param name="oTraces"></param>
        /// <param name="sXmlTracesPath"></param>
        public bool GenerateXml(TraceCollection oTraces, Properties oProperties ,string sXmlTracesPath)
        { 
            bool bRetour = false;
            XmlWriter oXmlWriter = null;
            try
            {
                XmlWriterSettings oSettings = new XmlWriterSettings();
                oSettings.Indent = true;
                oSettings.Encoding = System.Text.Encoding.UTF8;
                oXmlWriter = XmlWriter.Create(sXmlTracesPath, oSettings);

                oXmlWriter.WriteStartElement("Report");
                
                // General
                oXmlWriter.WriteStartElement("Properties");
                oXmlWriter.WriteElementString("Date", DateTime.Now.ToString());
                oXmlWriter.WriteElementString("DataSource", oProperties.DataSource );
                // Password values are masked before the connection string goes into the report
                // file.
                oXmlWriter.WriteElementString("ConnectionString", this.MaskPassword(oProperties.ConnectionString));
                oXmlWriter.WriteEndElement();
                
                
                // Traces
                oXmlWriter.WriteStartElement("Traces");
                
                foreach (NET2CsSQL.Trace.Trace oTrace in oTraces)
                {
                    oXmlWriter.WriteStartElement("Trace");
                    oXmlWriter.WriteElementString("IsInError", oTrace.IsInError.ToString());
                    oXmlWriter.WriteElementString("Request", oTrace.Request);
                    oXmlWriter.WriteElementString("Value", oTrace.Value);
                    oXmlWriter.WriteEndElement();

                }
                oXmlWriter.WriteEndElement();

                oXmlWriter.WriteEndElement();
 
                bRetour = true;
            }
            catch
            {
                bRetour = false;
            }
            finally
            {
                if (oXmlWriter != null)
                {
                    oXmlWriter.Close();
                }

            }
            
            return bRetour;
        }

        /// <summary>
        /// Masque le mot de passe de la chaine de connexion
        /// </summary>
        /// <param name="sConnectionString"></param>
        private string MaskPassword(string sConnectionString)
        {
            try
            {
                DbConnectionStringBuilder oBuilder = new DbConnectionStringBuilder();
                oBuilder.ConnectionString = sConnectionString;
                // DbConnectionStringBuilder matches keys case-insensitively, so "Password" and
                // "PWD" are masked as well. Rebuilding the string can change its quoting and key
                // casing, for example "Pwd=x" becomes "pwd=*****".
                foreach (string sKey in new string[] { "password", "pwd" })
                {
                    if (oBuilder.ContainsKey(sKey))
                    {
                        oBuilder[sKey] = "*****";
                    }
                }
                return oBuilder.ConnectionString;
            }
            catch (ArgumentException)
            {
                // A string the builder cannot parse yields an empty value, so an unparseable
                // string never reaches the report unmasked.
                return string.Empty;
            }
        }

    }
}
