/*
 * Checks the AccessSQL wrapper against a database file that Microsoft.Data.Sqlite builds in a temp
 * folder for each test. The constructor creates two tables with known rows, then hands the folder,
 * file name and password to AccessSQL. Each test reads, writes and counts through the wrapper and
 * checks its return codes and LastError. Dispose closes the wrapper's connection before the folder
 * is deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using AccessSQL_Library;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests.AccessSQL
{
    public class AccessSQLTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance gives each test its own folder, since xUnit builds a new
        /// class instance for every test, so no test sees rows another one changed.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "accesssql-" + Guid.NewGuid().ToString("N"));
        private readonly AccessSQL_Library.AccessSQL sql;

        public AccessSQLTests()
        {
            Directory.CreateDirectory(dir);
            // Pooling=False lets the file be released when the using block ends, so no pooled
            // handle keeps it open for the wrapper or for the later recursive delete.
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(dir, "Prova.mdb") + ";Pooling=False"))
            {
                c.Open();
                SqliteCommand cmd = c.CreateCommand();
                // IdRecord is the primary key, so inserting id 1 again must fail. InitText is
                // UNIQUE, one row per key. Of the three Voci rows, rows 1 and 3 have Attivo 1, and
                // their values are 10, 20 and 30.
                cmd.CommandText = "CREATE TABLE Voci (IdRecord INTEGER PRIMARY KEY, Nome TEXT, Valore INTEGER, Attivo BOOLEAN);" +
                                  "CREATE TABLE InitTable (IdRecord INTEGER PRIMARY KEY, InitText TEXT UNIQUE, InitVal TEXT);" +
                                  "INSERT INTO Voci VALUES (1, 'uno', 10, 1), (2, 'due', 20, 0), (3, 'tre', 30, 1);" +
                                  "INSERT INTO InitTable (InitText, InitVal) VALUES ('TipoCentrale', '3');";
                cmd.ExecuteNonQuery();
            }
            sql = new AccessSQL_Library.AccessSQL(dir, "Prova.mdb", "psw");
        }

        public void Dispose()
        {
            // The wrapper's connection is closed first so the database file is no longer held when
            // the folder is deleted.
            sql.CloseConnection();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Turns (field, value) tuples into the ordered name/value list that RstUpdate and
        /// RstInsert take; the values are SQL text already formatted by GetFieldString.
        /// </summary>
        private static List<KeyValuePair<string, object>> Campi(params (string, object)[] campi)
        {
            List<KeyValuePair<string, object>> l = new List<KeyValuePair<string, object>>();
            foreach ((string k, object v) in campi)
                l.Add(new KeyValuePair<string, object>(k, v));
            return l;
        }

        [Fact]
        public void ReadsUpdatesInsertsCountsAndDeletes()
        {
            Assert.Equal("", sql.LastError);
            // Only rows 1 and 3 match, so the reader yields uno and tre; column 1 is Nome and
            // column 2 is Valore.
            var rst = sql.RstReader("*", "Voci", "Attivo = TRUE", "");
            List<string> nomi = new List<string>();
            while (rst.Read())
                nomi.Add(rst.GetString(1) + rst.GetInt16(2));
            rst.Close();
            Assert.Equal(new[] { "uno10", "tre30" }, nomi);

            // The apostrophe in l'altro must come back unchanged from GetValue, and exactly one
            // row matches IdRecord=2.
            Assert.Equal(1, sql.RstUpdate(Campi(("Nome", sql.GetFieldString("l'altro")), ("Valore", sql.GetFieldString(25))), "Voci", "IdRecord=2"));
            Assert.Equal("l'altro", sql.GetValue("Nome", "Voci", "IdRecord=2"));
            Assert.Equal(1, sql.RstInsert(Campi(("IdRecord", sql.GetFieldString(4)), ("Nome", sql.GetFieldString("quattro")), ("Valore", sql.GetFieldString(40))), "Voci"));
            // The values are now 10, 25, 30 and 40: four rows, three above 20, and a maximum of
            // 40. A filter that matches nothing makes RstMaxValue return 0.
            Assert.Equal(4, sql.RstCount("Voci"));
            Assert.Equal(3, sql.RstCount("Voci", "Valore > 20"));
            Assert.Equal(40, sql.RstMaxValue("Voci", "Valore"));
            Assert.Equal(0, sql.RstMaxValue("Voci", "Valore", "Valore > 1000"));

            // Valore < 30 matches 10 and 25, so two rows are deleted and the rows with 30 and 40
            // remain.
            Assert.Equal(2, sql.RstDelete("Voci", "Valore < 30", false));
            Assert.Equal(2, sql.RstCount("Voci"));
            // The Rst calls leave the connection open until CloseConnection.
            Assert.Equal(ConnectionState.Open, sql.State);
            sql.CloseConnection();
            Assert.Equal(ConnectionState.Closed, sql.State);
        }

        [Fact]
        public void ErrorsGiveTheLibrarysCodes()
        {
            // A duplicate key is a broken constraint: -1, as Jet's E_FAIL.
            Assert.Equal(-1, sql.RstInsert(Campi(("IdRecord", "1"), ("Nome", "'doppio'")), "Voci"));
            Assert.NotEqual("", sql.LastError);
            // An update with an empty value is a syntax error: 0 rows, and LastError says why.
            Assert.Equal(0, sql.RstUpdate(Campi(("Nome", sql.GetFieldString(null))), "Voci", "IdRecord=1"));
            Assert.NotEqual("", sql.LastError);
            // A missing table makes RstReader return null rather than throw.
            Assert.Null(sql.RstReader("*", "Assente"));
        }

        [Fact]
        public void InitWriteUpdatesOrCreatesAndInitReadReadsBack()
        {
            // InitWrite overwrites an existing key and adds a row for a new one; the byte 7 reads
            // back as the text 7.
            Assert.Equal("3", sql.InitRead("TipoCentrale"));
            sql.InitWrite("TipoCentrale", (byte)7);
            sql.InitWrite("Nuova", "valore");
            Assert.Equal("7", sql.InitRead("TipoCentrale"));
            Assert.Equal("valore", sql.InitRead("Nuova"));
            Assert.Equal("def", sql.InitRead("Assente", "def"));
            // Unlike the Rst calls, the Init calls leave the connection closed.
            Assert.Equal(ConnectionState.Closed, sql.State);
            // A database with no InitTable gives the default too.
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(dir, "Prova.mdb") + ";Pooling=False"))
            {
                c.Open();
                SqliteCommand cmd = c.CreateCommand();
                cmd.CommandText = "DROP TABLE InitTable";
                cmd.ExecuteNonQuery();
            }
            Assert.Equal("def", sql.InitRead("TipoCentrale", "def"));
        }

        // Jet reads #month/day/year# dates and a point as the decimal mark, whatever the
        // program's culture.
        [Fact]
        public void ValuesAreWrittenInJetsFormatUnderAnItalianCulture()
        {
            // The culture is saved and restored in finally. Otherwise it-IT would stay current for
            // the tests that run after this one in the process.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("it-IT");
            try
            {
                // Under it-IT the default formats would put the day first and write 1,5. The
                // expected strings have March 4 in month/day order and a point as the decimal
                // mark.
                Assert.Equal("#03/04/2024 00:00:00#", sql.GetFieldString(new DateTime(2024, 3, 4)));
                Assert.Equal("1.5", sql.GetFieldString(1.5m));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
