/*
 * Reads and writes whole text files for the rest of the program, rethrowing any I/O error to the
 * caller.
 */
using System;
using System.Text;
using System.IO;

namespace NET2CsSQL.BData
{
    public class ManagementIO
    {

        #region Lecture de fichier

        /// <summary>
        /// File.ReadAllText detects the encoding from a byte-order mark and falls back to UTF-8.
        /// </summary>
        public string ReadAllText(string sFilePath)
        {
            string sCodeSource = string.Empty;

            try
            {
                sCodeSource = File.ReadAllText(sFilePath);
            }
            catch (Exception oE)
            {
                throw oE;
            }

            return sCodeSource;
        }

        #endregion

        #region Ecriture des fichiers 

            /// <summary>
            /// Writes through a StreamWriter, which creates or overwrites the file and uses UTF-8
            /// without a byte-order mark; the second Close in finally is allowed on an already
            /// closed writer.
            /// </summary>
            public void StreamWrite(string sFilePath, string sCodeSql)
            {
                StreamWriter oFileWriter = null;

                try
                {
                    oFileWriter = new StreamWriter(sFilePath);
                    oFileWriter.Write(sCodeSql);
                    oFileWriter.Close();
                }
                catch (Exception oE)
                {
                    throw oE;
                }
                finally
                {
                    if (oFileWriter != null)
                    {
                        oFileWriter.Close();
                    }
                }
            }

            public void WriteAllText(string sFilePath, string sCodeSql)
            {
                try
                {
                    // Encoding.UTF8 makes the file start with a UTF-8 byte-order mark, unlike
                    // StreamWrite.
                    File.WriteAllText(sFilePath, sCodeSql, Encoding.UTF8);
                }
                catch (Exception oE)
                {
                    throw oE;
                }

            }

        #endregion

    }
}
