// Stand-in for System.Data.OleDb and the Jet engine, which run on Windows only. It has the OleDb
// types and members that AccessSQL_Library calls and hands the SQL on to SQLite through
// Microsoft.Data.Sqlite: "Data Source" of the Jet connection string names a SQLite file (made by
// the build from the checked-in scripts, see OleDb.targets). The Jet password is not used.
using System.Collections;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection
    {
        private SqliteConnection cnn;

        public OleDbConnection() : this("") { }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
            DbConnectionStringBuilder jet = new DbConnectionStringBuilder() { ConnectionString = connectionString };
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder() { Mode = SqliteOpenMode.ReadWrite, Pooling = false };
            if (jet.TryGetValue("Data Source", out object file))
                sqlite.DataSource = (string)file;
            cnn = new SqliteConnection(sqlite.ToString());
        }

        /// <summary>
        /// Read-only in this stub; in System.Data.OleDb the connection string can also be set while
        /// the connection is closed.
        /// </summary>
        public string ConnectionString { get; }

        public ConnectionState State { get { return cnn.State; } }

        internal SqliteConnection Sqlite { get { return cnn; } }

        public void Open()
        {
            try
            {
                cnn.Open();
            }
            catch (SqliteException ex)
            {
                throw new OleDbException(ex);
            }
        }

        public void Close()
        {
            cnn.Close();
        }
    }

    public sealed class OleDbCommand
    {
        public OleDbConnection Connection { get; set; }
        /// <summary>
        /// Kept but never read: this stub runs every command as text, whatever its type.
        /// </summary>
        public CommandType CommandType { get; set; } = CommandType.Text;
        public string CommandText { get; set; } = "";
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>
        /// A command with no Connection fails here with a NullReferenceException, where
        /// System.Data.OleDb throws an InvalidOperationException.
        /// </summary>
        private SqliteCommand Comando()
        {
            SqliteCommand cmd = Connection.Sqlite.CreateCommand();
            // Jet's "DELETE * FROM" is "DELETE FROM" in SQLite; the rest of the SQL the library
            // builds (TRUE/FALSE, [names], "COUNT (x)") SQLite reads as it is.
            string sql = CommandText.StartsWith("DELETE * FROM ", StringComparison.OrdinalIgnoreCase) ? "DELETE FROM " + CommandText.Substring(14) : CommandText;
            // OleDb parameters are positional: the n-th ? outside a quoted text takes the n-th value.
            Text.StringBuilder sb = new Text.StringBuilder();
            bool quoted = false;
            int n = 0;
            foreach (char c in sql)
            {
                if (c == '\'')
                    quoted = !quoted;
                if (c == '?' && !quoted && n < Parameters.Count)
                {
                    sb.Append("@p" + n);
                    cmd.Parameters.AddWithValue("@p" + n, Parameters[n++].Value ?? DBNull.Value);
                }
                else
                    sb.Append(c);
            }
            cmd.CommandText = sb.ToString();
            return cmd;
        }

        public OleDbDataReader ExecuteReader()
        {
            try { return new OleDbDataReader(Comando().ExecuteReader()); }
            catch (SqliteException ex) { throw new OleDbException(ex); }
        }

        public object ExecuteScalar()
        {
            try { return Comando().ExecuteScalar(); }
            catch (SqliteException ex) { throw new OleDbException(ex); }
        }

        public int ExecuteNonQuery()
        {
            try { return Comando().ExecuteNonQuery(); }
            catch (SqliteException ex) { throw new OleDbException(ex); }
        }
    }

    public sealed class OleDbParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : Collections.Generic.List<OleDbParameter>
    {
        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            OleDbParameter p = new OleDbParameter() { ParameterName = parameterName, Value = value };
            Add(p);
            return p;
        }
    }

    /// <summary>
    /// ErrorCode carries the HRESULT that Jet gives for the same fault: E_FAIL for a broken
    /// constraint (such as a duplicate key), DB_E_CANTCONVERTVALUE for a type mismatch,
    /// DB_E_ERRORSINCOMMAND otherwise.
    /// </summary>
    public sealed class OleDbException : ExternalException
    {
        internal OleDbException(SqliteException ex) : base(ex.Message, Codice(ex.SqliteErrorCode)) { }

        private static int Codice(int sqliteError)
        {
            switch (sqliteError)
            {
                case 19: return -2147467259;
                case 20: return -2147217913;
                default: return -2147217900;
            }
        }
    }

    public sealed class OleDbDataReader : DbDataReader
    {
        private readonly SqliteDataReader rd;

        internal OleDbDataReader(SqliteDataReader reader) { rd = reader; }

        public override object this[int ordinal] => rd[ordinal];
        public override object this[string name] => rd[name];
        public override int Depth => rd.Depth;
        public override int FieldCount => rd.FieldCount;
        public override bool HasRows => rd.HasRows;
        public override bool IsClosed => rd.IsClosed;
        public override int RecordsAffected => rd.RecordsAffected;
        public override bool GetBoolean(int ordinal) => rd.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => rd.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => rd.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => rd.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => rd.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => rd.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => rd.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => rd.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => rd.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => rd.GetEnumerator();
        public override Type GetFieldType(int ordinal) => rd.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => rd.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => rd.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => rd.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => rd.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => rd.GetInt64(ordinal);
        public override string GetName(int ordinal) => rd.GetName(ordinal);
        public override int GetOrdinal(string name) => rd.GetOrdinal(name);
        public override string GetString(int ordinal) => rd.GetString(ordinal);
        public override object GetValue(int ordinal) => rd.GetValue(ordinal);
        public override int GetValues(object[] values) => rd.GetValues(values);
        public override bool IsDBNull(int ordinal) => rd.IsDBNull(ordinal);
        public override bool NextResult() => rd.NextResult();
        public override bool Read() => rd.Read();
        public override Task<bool> ReadAsync(CancellationToken cancellationToken) => rd.ReadAsync(cancellationToken);
        public override void Close() => rd.Close();
    }
}
