/*
 * Wraps one OleDbConnection to a password-protected database file and offers helpers that build
 * SQL text from caller-supplied fragments and run it. The constructor stores the path, file name
 * and password, then SetConnection builds the connection string and opens and closes the
 * connection once to test it. Each query method opens the shared connection if it is closed and
 * leaves it open afterwards. Most of them clear LastError first, record an OleDbException message
 * there and return a sentinel instead of throwing. GetFieldString turns values into SQL literals,
 * and InitRead and InitWrite use it to read and write text keys in InitTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace AccessSQL_Library
{
    public class AccessSQL
    {
        private const string APPLICATION_CONNECTION_1 = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";
        private const string APPLICATION_CONNECTION_2 = ";Persist Security Info=False; Jet OLEDB:DataBase Password=";
        public const string AUTHOR = "BRINOTOR";
        public const string AUTHOR_NAME = "PAOLO VERDI";
        private string ApplicationFileName = "";
        private string ApplicationPath = "";
        private string DbPath = "";
        private string DbPsw = "";
        private const string INIT_TABLE = "InitTable";
        private const string INIT_TEXT = "InitText";
        private const string INIT_VAL = "InitVal";
        /// <summary>
        /// Holds the message of the last caught exception. Most query methods reset it to empty at
        /// the start, so it describes only the latest call.
        /// </summary>
        private string _lastErr = "";

        /// <summary>
        /// The one connection shared by every method. SetConnection replaces it, and sets it to
        /// null when the file or path is missing or opening fails. The query methods read
        /// CnnSql.State directly, so they need SetConnection to have succeeded first.
        /// </summary>
        private OleDbConnection CnnSql = new OleDbConnection();

        public string LastError
        {
            get
            {
                return this._lastErr;
            }
        }

        public ConnectionState State
        {
            get
            {
                // A null connection, left by a failed SetConnection, is reported as Closed rather
                // than throwing.
                return this.CnnSql == null ? ConnectionState.Closed : this.CnnSql.State;
            }
        }

        public void CloseConnection()
        {
            if (this.CnnSql != null)
            {
                this.CnnSql.Close();
            }
        }

        public AccessSQL(string StartupPath, string FileName, string DatabasePassword)
        {
            this.ApplicationPath = StartupPath;
            this.ApplicationFileName = FileName;
            this.DbPsw = DatabasePassword;
            this.DbPath = Path.Combine(this.ApplicationPath, this.ApplicationFileName);
            // The connection is tested right away, so a bad path or password shows a message box
            // during construction.
            this.SetConnection(this.ApplicationPath, this.ApplicationFileName);
        }

        /// <summary>
        /// Validates the path, the file name and that the file exists, in that order. The first
        /// check that fails shows a message box and leaves CnnSql null. Otherwise the old
        /// connection is closed and replaced.
        /// </summary>
        public void SetConnection(string PathName, string FileName)
        {
            string strName;
            try
            {
                if (!string.IsNullOrEmpty(PathName))
                {
                    if (!string.IsNullOrEmpty(FileName))
                    {
                        strName = Path.Combine(PathName, FileName);
                        if (File.Exists(strName))
                        {
                            if (this.CnnSql != null)
                            {
                                if (this.CnnSql.State != ConnectionState.Closed)
                                {
                                    this.CnnSql.Close();
                                }
                                this.CnnSql = null;
                            }
                            // The string is the provider and data source prefix, then the combined
                            // path, then the password settings and the password, and a trailing
                            // semicolon. It uses the same text as the two APPLICATION_CONNECTION
                            // constants.
                            this.CnnSql = new OleDbConnection(string.Format("{0}{1}{2}{3};", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=", strName, ";Persist Security Info=False; Jet OLEDB:DataBase Password=", this.DbPsw));
                            // Opening and closing at once checks that the file and password work.
                            // The query methods reopen the connection on demand.
                            this.CnnSql.Open();
                            this.CnnSql.Close();
                            this._lastErr = "";
                        }
                        else
                        {
                            Interaction.MsgBox("File " + strName + " non trovato !", MsgBoxStyle.Exclamation, "ERRORE");
                            this.CnnSql = null;
                        }
                    }
                    else
                    {
                        Interaction.MsgBox("Nome file mancante !", MsgBoxStyle.Exclamation, "ERRORE");
                        this.CnnSql = null;
                    }
                }
                else
                {
                    Interaction.MsgBox("Percorso dati mancante !", MsgBoxStyle.Exclamation, "ERRORE");
                    this.CnnSql = null;
                }
            }
            catch (Exception err)
            {
                // Sets and then clears the Visual Basic Err object around the handler, so Err is
                // clear again once the failure has been recorded in LastError.
                ProjectData.SetProjectError(err);
                Exception ex = err;
                Interaction.MsgBox("Connessione ai dati impossibile !", MsgBoxStyle.Exclamation, "ERRORE");
                this._lastErr = ex.Message;
                this.CnnSql = null;
                ProjectData.ClearProjectError();
            }
            return;
        }

        /// <summary>
        /// Formats a value as a literal for the SQL these helpers build. A date becomes #MM/dd/yyyy
        /// HH:mm:ss# in invariant culture. Text is quoted with its single quotes doubled, so O'Neil
        /// becomes 'O''Neil'. Numbers use invariant culture, so 1.5 never becomes 1,5. A Boolean
        /// becomes True or False. Null and any other type give an empty string.
        /// </summary>
        public string GetFieldString(object obj)
        {
            switch (Information.VarType(RuntimeHelpers.GetObjectValue(obj)))
            {
                case VariantType.Date:
                    {
                        return string.Format(CultureInfo.InvariantCulture, "#{0:MM/dd/yyyy HH:mm:ss}#", RuntimeHelpers.GetObjectValue(obj));
                    }
                case VariantType.Char:
                case VariantType.String:
                    {
                        return string.Format("'{0}'", obj.ToString().Replace("'", "''"));
                    }
                case VariantType.Byte:
                case VariantType.Short:
                case VariantType.Integer:
                case VariantType.Long:
                case VariantType.Single:
                case VariantType.Double:
                case VariantType.Currency:
                case VariantType.Decimal:
                    {
                        return string.Format(CultureInfo.InvariantCulture, "{0}", RuntimeHelpers.GetObjectValue(obj));
                    }
                case VariantType.Boolean:
                    {
                        return string.Format("{0}", RuntimeHelpers.GetObjectValue(obj));
                    }
            }
            return string.Empty;
        }

        /// <summary>
        /// The statement is concatenated, for example "a, b", "T", "x=1", "b" gives SELECT a, b
        /// FROM T WHERE x=1 ORDER BY b. The returned reader keeps the shared connection busy until
        /// the caller closes it. On an OleDbException it returns null and sets LastError.
        /// </summary>
        public OleDbDataReader RstReader(string FldList, string tName, string strCondition = "", string strOrder = "")
        {
            OleDbDataReader result;
            this._lastErr = "";
            OleDbCommand CommandSql = new OleDbCommand();
            if (this.CnnSql.State == ConnectionState.Closed)
            {
                this.CnnSql.Open();
            }
            CommandSql.Connection = this.CnnSql;
            CommandSql.CommandType = CommandType.Text;
            CommandSql.CommandText = Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject("SELECT " + FldList + " FROM " + tName, Interaction.IIf(strCondition != "", " WHERE " + strCondition, "")), Interaction.IIf(strOrder != "", " ORDER BY " + strOrder, "")));
            try
            {
                result = CommandSql.ExecuteReader();
            }
            catch (OleDbException err)
            {
                ProjectData.SetProjectError(err);
                OleDbException ex = err;
                this._lastErr = ex.Message;
                result = null;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Builds the same SELECT as RstReader but runs ExecuteScalar. It returns the first column
        /// of the first row, or null on an OleDbException.
        /// </summary>
        public object GetValue(string FldName, string tName, string strCondition = "", string strOrder = "")
        {
            object result;
            this._lastErr = "";
            OleDbCommand CommandSql = new OleDbCommand();
            if (this.CnnSql.State == ConnectionState.Closed)
            {
                this.CnnSql.Open();
            }
            CommandSql.Connection = this.CnnSql;
            CommandSql.CommandType = CommandType.Text;
            CommandSql.CommandText = Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject("SELECT " + FldName + " FROM " + tName, Interaction.IIf(strCondition != "", " WHERE " + strCondition, "")), Interaction.IIf(strOrder != "", " ORDER BY " + strOrder, "")));
            try
            {
                result = CommandSql.ExecuteScalar();
            }
            catch (OleDbException err)
            {
                ProjectData.SetProjectError(err);
                OleDbException ex = err;
                this._lastErr = ex.Message;
                result = null;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Values are pasted into the SQL as they are, so they must already be literals, for
        /// example from GetFieldString. [("A","1"),("B","'x'")] builds " A=1, B='x'," and the last
        /// comma is cut off. Returns the rows affected, or 0 on an OleDbException. An empty list
        /// makes Substring throw ArgumentOutOfRangeException, which is not caught.
        /// </summary>
        public int RstUpdate(List<KeyValuePair<string, object>> FldValueList, string tName, string strCondition = "")
        {
            int result;
            this._lastErr = "";
            OleDbCommand CommandSql = new OleDbCommand();
            if (this.CnnSql.State == ConnectionState.Closed)
            {
                this.CnnSql.Open();
            }
            StringBuilder sb = new StringBuilder();
            CommandSql.Connection = this.CnnSql;
            CommandSql.CommandType = CommandType.Text;
            // Each pair adds " key=value," to the SET clause.
            FldValueList.ForEach(delegate(KeyValuePair<string, object> fvl)
            {
                sb.AppendFormat(" {0}={1},", fvl.Key, RuntimeHelpers.GetObjectValue(fvl.Value));
            });
            CommandSql.CommandText = Conversions.ToString(Operators.ConcatenateObject("UPDATE " + tName + " SET" + sb.ToString().Substring(0, sb.Length - 1), Interaction.IIf(strCondition != "", " WHERE " + strCondition, "")));
            try
            {
                result = CommandSql.ExecuteNonQuery();
            }
            catch (OleDbException err)
            {
                ProjectData.SetProjectError(err);
                OleDbException ex = err;
                this._lastErr = ex.Message;
                result = 0;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// UPDATE with the values passed as parameters, not pasted into the SQL: FldValueList holds
        /// the plain values, and each ? in strCondition takes the next of ConditionValues.
        /// </summary>
        public int RstUpdateParam(List<KeyValuePair<string, object>> FldValueList, string tName, string strCondition, params object[] ConditionValues)
        {
            this._lastErr = "";
            OleDbCommand CommandSql = new OleDbCommand();
            if (this.CnnSql.State == ConnectionState.Closed)
            {
                this.CnnSql.Open();
            }
            StringBuilder sb = new StringBuilder();
            CommandSql.Connection = this.CnnSql;
            CommandSql.CommandType = CommandType.Text;
            // OleDb binds parameters by position, not by name. So the SET placeholders must be
            // added in the same order as the list, before the condition values.
            foreach (KeyValuePair<string, object> fvl in FldValueList)
            {
                sb.AppendFormat(" {0}=?,", fvl.Key);
                // A null value is sent as DBNull so that the column is set to NULL.
                CommandSql.Parameters.AddWithValue("@" + fvl.Key, fvl.Value ?? DBNull.Value);
            }
            foreach (object v in ConditionValues)
            {
                // Names follow the running count. With two SET fields, the first condition value
                // is named @p2. Only the position matters to OleDb.
                CommandSql.Parameters.AddWithValue("@p" + CommandSql.Parameters.Count.ToString(), v);
            }
            // An empty FldValueList makes the length negative and ToString throws, outside the try
            // block.
            CommandSql.CommandText = "UPDATE " + tName + " SET" + sb.ToString(0, sb.Length - 1) + (strCondition != "" ? " WHERE " + strCondition : "");
            try
            {
                // Returns the rows affected, or 0 with LastError set on an OleDbException.
                return CommandSql.ExecuteNonQuery();
            }
            catch (OleDbException ex)
            {
                this._lastErr = ex.Message;
                return 0;
            }
        }

        /// <summary>
        /// Field names are bracketed and values are pasted as they are, so values must already be
        /// literals. [("Name","'a'"),("N","3")] gives INSERT INTO T ( [Name], [N]) VALUES ( 'a',
        /// 3). Returns the rows inserted, or a code of 0 or less on an OleDbException.
        /// </summary>
        public int RstInsert(List<KeyValuePair<string, object>> FldValueList, string tName)
        {
            int result;
            this._lastErr = "";
            OleDbCommand CommandSql = new OleDbCommand();
            if (this.CnnSql.State == ConnectionState.Closed)
            {
                this.CnnSql.Open();
            }
            StringBuilder sbField = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();
            CommandSql.Connection = this.CnnSql;
            CommandSql.CommandType = CommandType.Text;
            FldValueList.ForEach(delegate(KeyValuePair<string, object> fvl)
            {
                sbField.AppendFormat(" [{0}],", fvl.Key);
            });
            FldValueList.ForEach(delegate(KeyValuePair<string, object> fvl)
            {
                sbValue.AppendFormat(" {0},", RuntimeHelpers.GetObjectValue(fvl.Value));
            });
            try
            {
                CommandSql.CommandText = "INSERT INTO " + tName + " (" + sbField.ToString().Substring(0, sbField.Length - 1) + ") VALUES (" + sbValue.ToString().Substring(0, sbValue.Length - 1) + ")";
                result = CommandSql.ExecuteNonQuery();
            }
            catch (OleDbException err)
            {
                ProjectData.SetProjectError(err);
                OleDbException ex = err;
                // Two specific provider error codes are returned as -1 and -2, so callers can tell
                // them apart from other failures, which return 0. LastError gets the message in
                // every case.
                if (ex.ErrorCode == -2147467259)
                {
                    this._lastErr = ex.Message;
                    result = -1;
                    ProjectData.ClearProjectError();
                }
                else if (ex.ErrorCode == -2147217913)
                {
                    this._lastErr = ex.Message;
                    result = -2;
                    ProjectData.ClearProjectError();
                }
                else
                {
                    this._lastErr = ex.Message;
                    result = 0;
                    ProjectData.ClearProjectError();
                }
            }
            return result;
        }

        /// <summary>
        /// When fMessage is true, nothing is deleted unless the user answers Yes, and a No returns
        /// 0. This method neither resets LastError nor catches exceptions, so provider errors reach
        /// the caller. An empty condition deletes every row.
        /// </summary>
        public int RstDelete(string tName, string strCondition = "", bool fMessage = true)
        {
            int result;
            MsgBoxResult Response = MsgBoxResult.Yes;
            if (fMessage)
            {
                Response = Interaction.MsgBox("Confermare operazione !", MsgBoxStyle.YesNo, "Eliminazione dati");
            }
            if (Response == MsgBoxResult.Yes)
            {
                OleDbCommand CommandSql = new OleDbCommand();
                if (this.CnnSql.State == ConnectionState.Closed)
                {
                    this.CnnSql.Open();
                }
                CommandSql.Connection = this.CnnSql;
                CommandSql.CommandType = CommandType.Text;
                CommandSql.CommandText = Conversions.ToString(Operators.ConcatenateObject("DELETE * FROM " + tName, Interaction.IIf(strCondition != "", " WHERE " + strCondition, "")));
                result = CommandSql.ExecuteNonQuery();
            }
            else
            {
                result = 0;
            }
            return result;
        }

        public int RstCount(string tName, string strCondition = "")
        {
            int result;
            this._lastErr = "";
            OleDbCommand CommandSql = new OleDbCommand();
            if (this.CnnSql.State == ConnectionState.Closed)
            {
                this.CnnSql.Open();
            }
            CommandSql.Connection = this.CnnSql;
            CommandSql.CommandType = CommandType.Text;
            // Counts non-null IdRecord values, so the table must have an IdRecord column. An error
            // returns -1, which keeps 0 as a valid count.
            CommandSql.CommandText = Conversions.ToString(Operators.ConcatenateObject("SELECT COUNT (IdRecord) FROM " + tName, Interaction.IIf(strCondition != "", " WHERE " + strCondition, "")));
            try
            {
                result = Conversions.ToInteger(CommandSql.ExecuteScalar());
            }
            catch (OleDbException err)
            {
                ProjectData.SetProjectError(err);
                OleDbException ex = err;
                this._lastErr = ex.Message;
                result = -1;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        public int RstMaxValue(string tName, string fieldName, string strCondition = "")
        {
            int result;
            this._lastErr = "";
            OleDbCommand CommandSql = new OleDbCommand();
            if (this.CnnSql.State == ConnectionState.Closed)
            {
                this.CnnSql.Open();
            }
            CommandSql.Connection = this.CnnSql;
            CommandSql.CommandType = CommandType.Text;
            // The WHERE clause is appended to the table name before formatting, giving SELECT MAX
            // (f) FROM T WHERE c.
            CommandSql.CommandText = string.Format("SELECT MAX ({0}) FROM {1}", fieldName, Operators.ConcatenateObject(tName, Interaction.IIf(strCondition != "", " WHERE " + strCondition, "")));
            try
            {
                object maxVal = CommandSql.ExecuteScalar();
                // MAX over no rows returns DBNull, which is mapped to 0, so an empty match and a
                // real maximum of 0 look the same. A non-numeric maximum makes ToInteger throw,
                // and that is not caught.
                result = Convert.IsDBNull(maxVal) ? 0 : Conversions.ToInteger(maxVal);
            }
            catch (OleDbException err)
            {
                ProjectData.SetProjectError(err);
                OleDbException ex = err;
                this._lastErr = ex.Message;
                result = -1;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Looks up a key in InitTable with a condition such as InitText = 'Lang'; and returns the
        /// InitVal of the first matching row as a string. If there is no match, it returns vDefault
        /// unchanged. With AutoCreate it also inserts the key with the default.
        /// </summary>
        public object InitRead(string vInitTxt, [Optional, DefaultParameterValue("")] object vDefault, bool AutoCreate = false)
        {
            object result;
            if (this.CnnSql.State == ConnectionState.Closed)
            {
                this.CnnSql.Open();
            }
            // A null key is looked up as an empty string. A failed query returns a null reader and
            // is treated the same as a missing key.
            OleDbDataReader initRst = this.RstReader("InitText, InitVal", "InitTable", "InitText = " + this.GetFieldString(vInitTxt ?? "") + ";", "");
            if (initRst != null && initRst.Read())
            {
                result = initRst["InitVal"].ToString();
            }
            else
            {
                result = RuntimeHelpers.GetObjectValue(vDefault);
                if (AutoCreate)
                {
                    List<KeyValuePair<string, object>> myeslist = new List<KeyValuePair<string, object>>();
                    // Both values go through GetFieldString because RstInsert pastes values into
                    // the SQL as they are.
                    myeslist.Add(new KeyValuePair<string, object>("InitText", this.GetFieldString(vInitTxt)));
                    myeslist.Add(new KeyValuePair<string, object>("InitVal", this.GetFieldString(RuntimeHelpers.GetObjectValue(vDefault))));
                    // Only a result of 0 shows the box. The -1 and -2 codes from RstInsert pass
                    // silently.
                    if (this.RstInsert(myeslist, "InitTable") == 0)
                    {
                        Interaction.MsgBox("IMPOSSIBILE CREARE LA VOCE", MsgBoxStyle.OkOnly, "ERRORE");
                    }
                    myeslist = null;
                }
            }
            if (initRst != null)
            {
                initRst.Close();
            }
            initRst = null;
            // Closes the shared connection even if it was open before the call, which also ends
            // any reader the caller still has open.
            this.CnnSql.Close();
            return result;
        }

        /// <summary>
        /// Upserts a key. It first updates InitVal for a matching InitText, and if no row is
        /// affected it inserts a new row. An update error also returns 0 and so leads to an insert
        /// attempt.
        /// </summary>
        public void InitWrite(string vInitTxt, object vInitVal)
        {
            List<KeyValuePair<string, object>> myeslist = new List<KeyValuePair<string, object>>();
            // InitVal is added first so that the update sets only this column. InitText is
            // appended later only for the insert.
            myeslist.Add(new KeyValuePair<string, object>("InitVal", this.GetFieldString(RuntimeHelpers.GetObjectValue(vInitVal))));

            if (this.CnnSql.State == ConnectionState.Closed)
            {
                this.CnnSql.Open();
            }
            // The key is quoted by GetFieldString, so a key such as It's is matched as 'It''s'.
            if (this.RstUpdate(myeslist, "InitTable", "InitText = " + this.GetFieldString(vInitTxt ?? "") + ";") == 0)
            {
                myeslist.Add(new KeyValuePair<string, object>("InitText", this.GetFieldString(vInitTxt)));
                this.RstInsert(myeslist, "InitTable");
            }
            // Closes the shared connection when done, just as InitRead does.
            this.CnnSql.Close();
        }
    }

}
