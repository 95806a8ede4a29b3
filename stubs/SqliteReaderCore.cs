// Stand-in core, not a real client: the data reader that the OLE DB and SQL Server stand-ins of this
// folder hand on from SQLite (Microsoft.Data.Sqlite).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    /// <summary>
    /// SQLite's reader, whose schema table is made to tell what a database engine tells.
    /// </summary>
    public abstract class SqliteReaderCore : DbDataReader
    {
        #region Private

        private readonly SqliteDataReader oReader;
        private readonly SqliteConnection oConnection;

        /// <summary>
        /// The .NET type of each declared SQL type, by the type's first word.
        /// </summary>
        private static readonly Dictionary<string, Type> aDataTypes = new Dictionary<string, Type>
        {
            ["char"] = typeof(string), ["varchar"] = typeof(string), ["text"] = typeof(string), ["memo"] = typeof(string),
            ["int"] = typeof(int), ["integer"] = typeof(int), ["long"] = typeof(int), ["counter"] = typeof(int),
            ["tinyint"] = typeof(byte), ["byte"] = typeof(byte),
            ["bit"] = typeof(bool), ["yesno"] = typeof(bool), ["boolean"] = typeof(bool),
            ["date"] = typeof(DateTime), ["datetime"] = typeof(DateTime),
            ["decimal"] = typeof(decimal), ["numeric"] = typeof(decimal), ["currency"] = typeof(decimal), ["money"] = typeof(decimal),
            ["double"] = typeof(double), ["float"] = typeof(double), ["real"] = typeof(double),
            ["image"] = typeof(byte[]), ["binary"] = typeof(byte[]), ["longbinary"] = typeof(byte[]),
            ["guid"] = typeof(Guid), ["uniqueidentifier"] = typeof(Guid),
        };

        #endregion

        protected SqliteReaderCore(SqliteDataReader oReader, SqliteConnection oConnection)
        {
            this.oReader = oReader;
            this.oConnection = oConnection;
        }

        #region Schema

        /// <summary>
        /// SQLite's schema table, with DataType and ColumnSize taken from each column's declared
        /// type (SQLite gives the value's storage class and -1), IsIdentity added, and no DBNull
        /// in the flags. A string's size is its declared length, or int.MaxValue when it has none,
        /// as text and memo have. A declared type that holds IDENTITY is an identity and
        /// auto-increment column, and a key column never allows nulls.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            DataTable oSchema = oReader.GetSchemaTable();
            oSchema.Columns.Add("IsIdentity", typeof(bool));
            foreach (DataRow oRow in oSchema.Rows)
            {
                string sDeclared = DeclaredType(oRow["BaseTableName"], oRow["BaseColumnName"]).ToLowerInvariant();
                Match oMatch = Regex.Match(sDeclared, @"^\s*(\w*)[^(]*(?:\((\d+))?");
                if (aDataTypes.TryGetValue(oMatch.Groups[1].Value, out Type oDataType))
                {
                    oRow["DataType"] = oDataType;
                }
                if (oDataType == typeof(string))
                {
                    oRow["ColumnSize"] = oMatch.Groups[2].Success ? int.Parse(oMatch.Groups[2].Value) : int.MaxValue;
                }
                bool bIdentity = sDeclared.Contains("identity");
                bool bKey = oRow["IsKey"] is true;
                oRow["IsIdentity"] = bIdentity;
                oRow["IsKey"] = bKey;
                oRow["IsAutoIncrement"] = oRow["IsAutoIncrement"] is true || bIdentity;
                oRow["AllowDBNull"] = oRow["AllowDBNull"] is not false && !bKey;
            }
            return oSchema;
        }

        /// <summary>
        /// The type as the table declares it, length included, such as "varchar(40)"; empty for
        /// a column that is not a table's.
        /// </summary>
        private string DeclaredType(object oTableName, object oColumnName)
        {
            using (SqliteCommand oCommand = new SqliteCommand("SELECT type FROM pragma_table_info(@table) WHERE name = @column", oConnection))
            {
                oCommand.Parameters.AddWithValue("@table", oTableName);
                oCommand.Parameters.AddWithValue("@column", oColumnName);
                return Convert.ToString(oCommand.ExecuteScalar());
            }
        }

        #endregion

        #region Reading

        public override object this[int iOrdinal] => oReader[iOrdinal];
        public override object this[string sName] => oReader[sName];
        public override int Depth => oReader.Depth;
        public override int FieldCount => oReader.FieldCount;
        public override bool HasRows => oReader.HasRows;
        public override bool IsClosed => oReader.IsClosed;
        public override int RecordsAffected => oReader.RecordsAffected;

        public override bool Read() => oReader.Read();
        public override bool NextResult() => oReader.NextResult();
        public override void Close() => oReader.Close();
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override bool GetBoolean(int iOrdinal) => oReader.GetBoolean(iOrdinal);
        public override byte GetByte(int iOrdinal) => oReader.GetByte(iOrdinal);
        public override long GetBytes(int iOrdinal, long lDataOffset, byte[] aBuffer, int iBufferOffset, int iLength) => oReader.GetBytes(iOrdinal, lDataOffset, aBuffer, iBufferOffset, iLength);
        public override char GetChar(int iOrdinal) => oReader.GetChar(iOrdinal);
        public override long GetChars(int iOrdinal, long lDataOffset, char[] aBuffer, int iBufferOffset, int iLength) => oReader.GetChars(iOrdinal, lDataOffset, aBuffer, iBufferOffset, iLength);
        public override string GetDataTypeName(int iOrdinal) => oReader.GetDataTypeName(iOrdinal);
        public override DateTime GetDateTime(int iOrdinal) => oReader.GetDateTime(iOrdinal);
        public override decimal GetDecimal(int iOrdinal) => oReader.GetDecimal(iOrdinal);
        public override double GetDouble(int iOrdinal) => oReader.GetDouble(iOrdinal);
        public override Type GetFieldType(int iOrdinal) => oReader.GetFieldType(iOrdinal);
        public override float GetFloat(int iOrdinal) => oReader.GetFloat(iOrdinal);
        public override Guid GetGuid(int iOrdinal) => oReader.GetGuid(iOrdinal);
        public override short GetInt16(int iOrdinal) => oReader.GetInt16(iOrdinal);
        public override int GetInt32(int iOrdinal) => oReader.GetInt32(iOrdinal);
        public override long GetInt64(int iOrdinal) => oReader.GetInt64(iOrdinal);
        public override string GetName(int iOrdinal) => oReader.GetName(iOrdinal);
        public override int GetOrdinal(string sName) => oReader.GetOrdinal(sName);
        public override string GetString(int iOrdinal) => oReader.GetString(iOrdinal);
        public override object GetValue(int iOrdinal) => oReader.GetValue(iOrdinal);
        public override int GetValues(object[] aValues) => oReader.GetValues(aValues);
        public override bool IsDBNull(int iOrdinal) => oReader.IsDBNull(iOrdinal);

        #endregion
    }
}
