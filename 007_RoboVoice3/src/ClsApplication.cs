/*
 * Keeps the application's shared static state: how the program was started, the panel object pImx,
 * and the Access database wrapper sql. InitSql opens the database, and the Carica…DaDatabase
 * methods replace the ClsTesti lists with rows from matching tables. CaricaProgrammazioneCentrale
 * loads a programming file into pImx. ParseImxProgrammingToLists then overwrites each row's
 * TestoProg with the name decoded from pImx's fixed-width byte buffers and trims each list to the
 * panel's capacity; AdattaDatabaseToTipoCentrale only trims. The Aggiorna…Database methods write
 * TestoProg back to the database row by row, keyed by IdRecord. The lists must be loaded before
 * parsing or trimming, because those methods index into them, and sql must be open before any read
 * or write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AccessSQL_Library;
using System.IO;
using iMX;
using System.Data;
using System.Data.OleDb;
using System.Security.Policy;

namespace RoboVoice3
{
    static public class ClsApplication
    {
        /// <summary>
        /// Set by App.Application_Startup from the first command-line argument; empty when none was
        /// given.
        /// </summary>
        public static string StartFilePath = "";
        public const int START_TYPE_NULL = 0;
        public const int START_TYPE_CSIAUD = 1;
        public const int START_TYPE_PROGRAMMING = 2;
        public const int START_TYPE_RBV = 3;
        /// <summary>
        /// Holds one of the START_TYPE_* constants above and tells startup code how to treat
        /// StartFilePath.
        /// </summary>
        public static int StartFileType = START_TYPE_NULL;
        /// <summary>
        /// Computed once, as a subfolder of the user's temporary folder; nothing in this class
        /// creates it.
        /// </summary>
        public static string TempDataFolderPath = Path.Combine(Microsoft.VisualBasic.FileIO.SpecialDirectories.Temp, "RobovoiceExport");
        /// <summary>
        /// Never assigned here; it must be set before parsing, loading programming or reading the
        /// panel configuration, since all of these dereference it.
        /// </summary>
        static public iMX.Core pImx;
        /// <summary>
        /// The database is looked for in the folder that holds the executable unless the
        /// InitSql(string) overload supplies another folder.
        /// </summary>
        static public string DbPath = AppDomain.CurrentDomain.BaseDirectory;
        static public string DbName = "Rbv.zenlelix";
        static public string DbPass = "DB_PASSWORD_PLACEHOLDER";
        static public AccessSQL_Library.AccessSQL sql;
        /// <summary>
        /// Leaves sql null when the database file is missing; each loader tests for that and
        /// returns false instead of throwing.
        /// </summary>
        public static void InitSql()
        {
            if (File.Exists(Path.Combine(DbPath, DbName)))
            {
                sql = new AccessSQL_Library.AccessSQL(DbPath, DbName, DbPass);
            }
            else
            {
                sql = null;
            }
        }
        
        /// <summary>
        /// Any existing temporary copy is deleted first because File.Copy without the overwrite
        /// flag throws if the target exists. Every exception, including a missing
        /// TempDataFolderPath, is caught and discarded, so callers cannot tell whether the copy was
        /// made.
        /// </summary>
        public static void CopyDbToTemp()
        {
            try
            {
                if (File.Exists(Path.Combine(TempDataFolderPath, DbName)))
                {
                    File.Delete(Path.Combine(TempDataFolderPath, DbName));
                }
                File.Copy(Path.Combine(DbPath, DbName), Path.Combine(TempDataFolderPath, DbName));
            }
            catch (Exception ex)
            {

            }
           
        }
        /// <summary>
        /// Opens the database from another folder with the same file name and password; DbPath is
        /// not changed, so CopyDbToTemp still copies from the executable's folder.
        /// </summary>
        public static void InitSql(string DatabaseFolderPath)
        {
            if (File.Exists(Path.Combine(DatabaseFolderPath, DbName)))
            {
                sql = new AccessSQL_Library.AccessSQL(DatabaseFolderPath, DbName, DbPass);
            }
            else
            {
                sql = null;
            }
        }
      
        /// <summary>
        /// Reads the whole file into memory and passes the bytes to pImx. It returns true whenever
        /// it finishes; read and parse errors reach the caller as exceptions.
        /// </summary>
        public static async Task<bool> CaricaProgrammazioneCentrale(string FileName)
        {
            var fileContent = await File.ReadAllBytesAsync(FileName);
            pImx.ReadProgrammingFromFile(fileContent);
            return true;
        }
        /// <summary>
        /// Runs on the thread pool. For each category it writes a name from the panel buffers into
        /// the first Max entries, then removes the rest of the list. An exception stops the work
        /// and returns false, and categories already handled stay changed; a list shorter than its
        /// Max is one such case, because its indexer then throws.
        /// </summary>
        public static async Task<bool> ParseImxProgrammingToLists()
        {
            try
            {
                await Task.Run(() =>
                {
                    int cnt = 0;
                    int remove = 0;
                    //Linee
                    for (int i = 0; i < pImx.MaxLineeFilari; i++)
                    {
                        ClsTesti.Linee[i].TestoProg = GetLineaName(i);
                        cnt++;
                    }
                    // When the loop ends, cnt equals the panel maximum, so the removal starts
                    // right after the last named entry. Example: 128 loaded lines with
                    // MaxLineeFilari 64 gives remove = 64, and RemoveRange(64, 64) leaves indices
                    // 0–63.
                    remove = ClsTesti.Linee.Count - cnt;
                    ClsTesti.Linee.RemoveRange(cnt, remove);
                    //Canali
                    cnt = 0;
                    for (int i = 0; i < pImx.MaxCanali; i++)
                    {
                        ClsTesti.Canali[i].TestoProg = GetChannelName(i);
                        cnt++;
                    }
                    remove = ClsTesti.Canali.Count - cnt;
                    ClsTesti.Canali.RemoveRange(cnt, remove);
                    //Codici
                    cnt = 0;
                    for (int i = 0; i < pImx.MaxUtenti; i++)
                    {
                        ClsTesti.Utenti[i].TestoProg = GetCodiceName(i);
                        cnt++;
                    }
                    remove = ClsTesti.Utenti.Count - cnt;
                    ClsTesti.Utenti.RemoveRange(cnt, remove);
                    //Gruppi
                    cnt = 0;
                    // The number of groups is fixed at 8 rather than read from pImx.
                    for (int i = 0; i < 8; i++)
                    {
                        ClsTesti.Gruppi[i].TestoProg = GetGroupName(i);
                        cnt++;
                    }
                    remove = ClsTesti.Gruppi.Count - cnt;
                    ClsTesti.Gruppi.RemoveRange(cnt, remove);
                    //Sirene
                    cnt = 0;
                    for (int i = 0; i < pImx.MaxSireneRS; i++)
                    {
                        ClsTesti.Sirene[i].TestoProg = GetSirenName(i);
                        cnt++;
                    }
                    remove = ClsTesti.Sirene.Count - cnt;
                    ClsTesti.Sirene.RemoveRange(cnt, remove);
                    //Sirene Wlink
                    cnt = 0;
                    for (int i = 0; i < pImx.MaxSireneWlink; i++)
                    {
                        ClsTesti.SireneWlink[i].TestoProg = GetWlinkSirenName(i);
                        cnt++;
                    }
                    remove = ClsTesti.SireneWlink.Count - cnt;
                    ClsTesti.SireneWlink.RemoveRange(cnt, remove);
                    //Espansioni
                    cnt = 0;
                    for (int i = 0; i < pImx.MaxIplus; i++)
                    {
                        ClsTesti.Espansioni[i].TestoProg = GetEspansioneName(i);
                        cnt++;
                    }
                    remove = ClsTesti.Espansioni.Count - cnt;
                    ClsTesti.Espansioni.RemoveRange(cnt, remove);
                    //Sistema
                    ClsTesti.Sistema[0].TestoProg = System.Text.Encoding.ASCII.GetString(pImx.prog.PrgNomeInstallatore, 0, 20);
                    // System texts are decoded at their full fixed widths of 20, 48 and 48 bytes
                    // with padding included; AggiornaSistemaDatabase turns the NULs into spaces
                    // and trims them before saving.
                    ClsTesti.Sistema[1].TestoProg = System.Text.Encoding.ASCII.GetString(pImx.prog.PrgNomeSistema, 0, 48);
                    ClsTesti.Sistema[2].TestoProg = System.Text.Encoding.ASCII.GetString(pImx.prog.PrgCommSmsTextBase, 0, 48);
                });
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Trims each list to the panel's capacity without touching any text. If a list is shorter
        /// than its maximum, remove is negative, RemoveRange throws, and the exception is ignored,
        /// leaving earlier lists trimmed and later ones untouched.
        /// </summary>
        public static async Task AdattaDatabaseToTipoCentrale()
        {
            try
            {
                await Task.Run(() =>
                {
                    int remove = 0;
                    //Linee
                    remove = ClsTesti.Linee.Count - pImx.MaxLineeFilari;
                    ClsTesti.Linee.RemoveRange(pImx.MaxLineeFilari, remove);
                    //Canali
                    remove = ClsTesti.Canali.Count - pImx.MaxCanali;
                    ClsTesti.Canali.RemoveRange(pImx.MaxCanali, remove);
                    //Utenti
                    remove = ClsTesti.Utenti.Count - pImx.MaxUtenti;
                    ClsTesti.Utenti.RemoveRange(pImx.MaxUtenti, remove);
                    //Gruppi
                    remove = ClsTesti.Gruppi.Count - 8;
                    ClsTesti.Gruppi.RemoveRange(8, remove);
                    //Sirene
                    remove = ClsTesti.Sirene.Count - pImx.MaxSireneRS;
                    ClsTesti.Sirene.RemoveRange(pImx.MaxSireneRS, remove);
                    //SireneWlink
                    remove = ClsTesti.SireneWlink.Count - pImx.MaxSireneWlink;
                    ClsTesti.SireneWlink.RemoveRange(pImx.MaxSireneWlink, remove);
                    //Espansioni
                    remove = ClsTesti.Espansioni.Count - pImx.MaxIplus;
                    ClsTesti.Espansioni.RemoveRange(pImx.MaxIplus, remove);
                });

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Reads the stored "TipoCentrale" setting into the panel header's device id. There is no
        /// await and no null check on sql, so it runs synchronously, and a value above 255 makes
        /// Convert.ToByte throw.
        /// </summary>
        public static async Task CaricaConfigDatabase()
        {
            pImx.head.IdDispositivo = Convert.ToByte(sql.InitRead("TipoCentrale"));
        }

        /// <summary>
        /// Replaces ClsTesti.Canali with a new list before reading, so an error part-way returns
        /// false and leaves a partly filled list.
        /// </summary>
        public static async Task<bool> CaricaCanaliDaDatabase()
        {
            if (sql == null)
                return false;
            try
            {
                ClsTesti.Canali = new List<ClsTesto>();
                var rst = sql.RstReader("*", "Canali", "", "");
                while (await rst.ReadAsync())
                {
                    ClsTesto rec = new ClsTesto();
                    rec.IdRecord = rst.GetInt32("IdRecord");
                    rec.Numero = rst.GetInt16("NumProg");
                    rec.Testo = rst.GetString("Testo");
                    rec.NomeFile = rst.GetString("NomeFile");
                    // A NULL TestoProg is skipped, so the record keeps the ClsTesto default for
                    // that property.
                    if (!rst.IsDBNull("TestoProg"))
                        rec.TestoProg = rst.GetString("TestoProg");
                    // Among the loaders, only the channel loader reads the Tipo column.
                    rec.Tipo = rst.GetByte("Tipo");
                    ClsTesti.Canali.Add(rec);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }


        }

        /// <summary>
        /// Same pattern as the channel loader, with the Linee table and no Tipo column.
        /// </summary>
        public static async Task<bool> CaricaLineeDaDatabase()
        {
            if (sql == null)
                return false;
            try
            {
                ClsTesti.Linee = new List<ClsTesto>();
                var rst = sql.RstReader("*", "Linee", "", "");
                while (await rst.ReadAsync())
                {
                    ClsTesto rec = new ClsTesto();
                    rec.IdRecord = rst.GetInt32("IdRecord");
                    rec.Numero = rst.GetInt16("NumProg");
                    rec.Testo = rst.GetString("Testo");
                    rec.NomeFile = rst.GetString("NomeFile");
                    if (!rst.IsDBNull("TestoProg"))  
                        rec.TestoProg = rst.GetString("TestoProg");
                    ClsTesti.Linee.Add(rec);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }


        }

        /// <summary>
        /// Same pattern as the channel loader, with the Utenti table and no Tipo column.
        /// </summary>
        public static async Task<bool> CaricaUtentiDaDatabase()
        {
            if (sql == null)
                return false;
            try
            {
                ClsTesti.Utenti = new List<ClsTesto>();
                var rst = sql.RstReader("*", "Utenti", "", "");
                while (await rst.ReadAsync())
                {
                    ClsTesto rec = new ClsTesto();
                    rec.IdRecord = rst.GetInt32("IdRecord");
                    rec.Numero = rst.GetInt16("NumProg");
                    rec.Testo = rst.GetString("Testo");
                    rec.NomeFile = rst.GetString("NomeFile");
                    if (!rst.IsDBNull("TestoProg"))
                        rec.TestoProg = rst.GetString("TestoProg");
                    ClsTesti.Utenti.Add(rec);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }


        }

        /// <summary>
        /// Same pattern as the channel loader, with the Gruppi table and no Tipo column.
        /// </summary>
        public static async Task<bool> CaricaGruppiDaDatabase()
        {
            if (sql == null)
                return false;
            try
            {
                ClsTesti.Gruppi = new List<ClsTesto>();
                var rst = sql.RstReader("*", "Gruppi", "", "");
                while (await rst.ReadAsync())
                {
                    ClsTesto rec = new ClsTesto();
                    rec.IdRecord = rst.GetInt32("IdRecord");
                    rec.Numero = rst.GetInt16("NumProg");
                    rec.Testo = rst.GetString("Testo");
                    rec.NomeFile = rst.GetString("NomeFile");
                    if (!rst.IsDBNull("TestoProg"))
                        rec.TestoProg = rst.GetString("TestoProg");
                    ClsTesti.Gruppi.Add(rec);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }


        }
        /// <summary>
        /// The panel's I-plus expansion modules.
        /// </summary>
        public static async Task<bool> CaricaEspansioniDaDatabase()
        {
            // Same pattern as the other loaders, reading the Espansioni table.
            if (sql == null)
                return false;
            try
            {
                ClsTesti.Espansioni = new List<ClsTesto>();
                var rst = sql.RstReader("*", "Espansioni", "", "");
                while (await rst.ReadAsync())
                {
                    ClsTesto rec = new ClsTesto();
                    rec.IdRecord = rst.GetInt32("IdRecord");
                    rec.Numero = rst.GetInt16("NumProg");
                    rec.Testo = rst.GetString("Testo");
                    rec.NomeFile = rst.GetString("NomeFile");
                    if (!rst.IsDBNull("TestoProg"))
                        rec.TestoProg = rst.GetString("TestoProg");
                    ClsTesti.Espansioni.Add(rec);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static async Task<bool> CaricaSireneDaDatabase()
        {
            if (sql == null)
                return false;
            try
            {
                ClsTesti.Sirene = new List<ClsTesto>();
                // Wired and Wlink sirens share the Sirene table and are split by its Wlink flag;
                // CaricaSireneWlinkDaDatabase reads the rows where it is TRUE.
                var rst = sql.RstReader("*", "Sirene", "Wlink = FALSE", "");
                while (await rst.ReadAsync())
                {
                    ClsTesto rec = new ClsTesto();
                    rec.IdRecord = rst.GetInt32("IdRecord");
                    rec.Numero = rst.GetInt16("NumProg");
                    rec.Testo = rst.GetString("Testo");
                    rec.NomeFile = rst.GetString("NomeFile");
                    if (!rst.IsDBNull("TestoProg"))
                        rec.TestoProg = rst.GetString("TestoProg");
                    rec.Wlink = rst.GetBoolean("Wlink");
                    ClsTesti.Sirene.Add(rec);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static async Task<bool> CaricaSireneWlinkDaDatabase()
        {
            if (sql == null)
                return false;
            try
            {
                ClsTesti.SireneWlink = new List<ClsTesto>();
                // Both siren lists are written back to the same Sirene table by IdRecord, so each
                // row keeps its own flag.
                var rst = sql.RstReader("*", "Sirene", "Wlink = TRUE", "");
                while (await rst.ReadAsync())
                {
                    ClsTesto rec = new ClsTesto();
                    rec.IdRecord = rst.GetInt32("IdRecord");
                    rec.Numero = rst.GetInt16("NumProg");
                    rec.Testo = rst.GetString("Testo");
                    rec.NomeFile = rst.GetString("NomeFile");
                    if (!rst.IsDBNull("TestoProg"))
                        rec.TestoProg = rst.GetString("TestoProg");
                    rec.Wlink = rst.GetBoolean("Wlink");
                    ClsTesti.SireneWlink.Add(rec);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static async Task<bool> CaricaVocaboliDaDatabase(string Lingua = "Italiano")
        {
            if (sql == null)
                return false;
            // Lingua is added to the column list as plain text, so it is accepted only when it is
            // non-empty and made of letters or digits. "Inglese" passes; "it-IT" returns false
            // before any query runs.
            if (string.IsNullOrEmpty(Lingua) || !Lingua.All(char.IsLetterOrDigit))
                return false;
            try
            {
                ClsTesti.Vocaboli = new List<ClsTesto>();
                // With the default value, the query reads the columns "IdRecord, NomeFile,
                // Italiano", and that language column becomes each record's TestoProg.
                var rst = sql.RstReader("IdRecord, NomeFile, " + Lingua, "Vocaboli", "", "");
                while (await rst.ReadAsync())
                {
                    ClsTesto rec = new ClsTesto();
                    rec.IdRecord = rst.GetInt32("IdRecord");
                    rec.TestoProg = rst.GetString(Lingua);
                    rec.NomeFile = rst.GetString("NomeFile");
                    ClsTesti.Vocaboli.Add(rec);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Uses the same Lingua rule as the vocabulary loader, but here the language column fills
        /// Descrizione, and TestoProg comes from its own column.
        /// </summary>
        public static async Task<bool> CaricaSistemaDaDatabase(string Lingua = "Italiano")
        {
            if (sql == null)
                return false;
            if (string.IsNullOrEmpty(Lingua) || !Lingua.All(char.IsLetterOrDigit))
                return false;
            try
            {
                ClsTesti.Sistema = new List<ClsTesto>();
                var rst = sql.RstReader("IdRecord, NomeFile, Testo, TestoProg, " + Lingua, "Sistema", "", "");
                while (await rst.ReadAsync())
                {
                    ClsTesto rec = new ClsTesto();
                    rec.IdRecord = rst.GetInt32("IdRecord");
                    rec.Testo = rst.GetString("Testo");
                    if (!rst.IsDBNull("TestoProg"))
                        rec.TestoProg = rst.GetString("TestoProg");
                    rec.NomeFile = rst.GetString("NomeFile");
                    rec.Descrizione = rst.GetString(Lingua);
                    ClsTesti.Sistema.Add(rec);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The reverse of CaricaConfigDatabase: stores the header's device id under "TipoCentrale".
        /// It runs synchronously and needs sql open.
        /// </summary>
        public static async Task SalvaConfigCentrale()
        {
            sql.InitWrite("TipoCentrale", pImx.head.IdDispositivo);
        }
       

        /// <summary>
        /// Issues one update per record on the thread pool and changes only TestoProg in the row
        /// with the matching IdRecord. The value goes through sql.GetFieldString first, and
        /// exceptions reach the caller through the awaited task.
        /// </summary>
        public static async Task AggiornaCanaliDatabase()
        {
            await Task.Run(() =>
            {
                foreach(var testo in ClsTesti.Canali)
                {
                    List<KeyValuePair<string, object>> cv = new List<KeyValuePair<string, object>>();
                    cv.Add(new KeyValuePair<string, object>("TestoProg", sql.GetFieldString(testo.TestoProg)));
                    sql.RstUpdate(cv, "Canali", "IdRecord=" + testo.IdRecord.ToString());
                }
                
            });
        }
        /// <summary>
        /// Same per-record update as AggiornaCanaliDatabase, for the Linee table.
        /// </summary>
        public static async Task AggiornaLineeDatabase()
        {
            await Task.Run(() =>
            {
                foreach(var testo in ClsTesti.Linee)
                {
                    List<KeyValuePair<string, object>> cv = new List<KeyValuePair<string, object>>();
                    cv.Add(new KeyValuePair<string, object>("TestoProg", sql.GetFieldString(testo.TestoProg)));
                    sql.RstUpdate(cv, "Linee", "IdRecord=" + testo.IdRecord.ToString());
                }
               
            });
        }
        /// <summary>
        /// Same per-record update as AggiornaCanaliDatabase, for the Utenti table.
        /// </summary>
        public static async Task AggiornaUtentiDatabase()
        {
            await Task.Run(() =>
            {
                foreach(var testo in ClsTesti.Utenti)
                {
                    List<KeyValuePair<string, object>> cv = new List<KeyValuePair<string, object>>();
                    cv.Add(new KeyValuePair<string, object>("TestoProg", sql.GetFieldString(testo.TestoProg)));
                    sql.RstUpdate(cv, "Utenti", "IdRecord=" + testo.IdRecord.ToString());
                }
               
            });
        }
        /// <summary>
        /// Same per-record update as AggiornaCanaliDatabase, for the Gruppi table.
        /// </summary>
        public static async Task AggiornaGruppiDatabase()
        {
            await Task.Run(() =>
            {
                foreach(var testo in ClsTesti.Gruppi)
                {
                    List<KeyValuePair<string, object>> cv = new List<KeyValuePair<string, object>>();
                    cv.Add(new KeyValuePair<string, object>("TestoProg", sql.GetFieldString(testo.TestoProg)));
                    sql.RstUpdate(cv, "Gruppi", "IdRecord=" + testo.IdRecord.ToString());
                }
                
            });
        }
        /// <summary>
        /// Writes to the Sirene table; AggiornaSireneWlinkDatabase writes to the same table for the
        /// Wlink rows.
        /// </summary>
        public static async Task AggiornaSireneDatabase()
        {
            await Task.Run(() =>
            {
                foreach(var testo in ClsTesti.Sirene)
                {
                    List<KeyValuePair<string, object>> cv = new List<KeyValuePair<string, object>>();
                    cv.Add(new KeyValuePair<string, object>("TestoProg", sql.GetFieldString(testo.TestoProg)));
                    sql.RstUpdate(cv, "Sirene", "IdRecord=" + testo.IdRecord.ToString());
                }
                
            });
        }
        public static async Task AggiornaSireneWlinkDatabase()
        {
            await Task.Run(() =>
            {
                foreach(var testo in ClsTesti.SireneWlink)
                {
                    List<KeyValuePair<string, object>> cv = new List<KeyValuePair<string, object>>();
                    cv.Add(new KeyValuePair<string, object>("TestoProg", sql.GetFieldString(testo.TestoProg)));
                    sql.RstUpdate(cv, "Sirene", "IdRecord=" + testo.IdRecord.ToString());
                }
               
            });
        }
        /// <summary>
        /// Unlike the other list writers, this one passes TestoProg unchanged and gives IdRecord as
        /// the value of the positional "?" placeholder through RstUpdateParam.
        /// </summary>
        public static async Task AggiornaEspansioniDatabase()
        {
            await Task.Run(() =>
            {
                foreach(var testo in ClsTesti.Espansioni)
                {
                    List<KeyValuePair<string, object>> cv = new List<KeyValuePair<string, object>>();
                    cv.Add(new KeyValuePair<string, object>("TestoProg", testo.TestoProg));
                    sql.RstUpdateParam(cv, "Espansioni", "IdRecord=?", testo.IdRecord);
                }
            });
        }
        /// <summary>
        /// Vocabulary rows keep their text in the language column they were read from.
        /// </summary>
        public static async Task AggiornaVocaboliDatabase(string Lingua = "Italiano")
        {
            // Lingua names the target column; passing the same value used in
            // CaricaVocaboliDaDatabase returns each text to the column it was read from.
            await Task.Run(() =>
            {
                foreach(var testo in ClsTesti.Vocaboli)
                {
                    List<KeyValuePair<string, object>> cv = new List<KeyValuePair<string, object>>();
                    cv.Add(new KeyValuePair<string, object>(Lingua, testo.TestoProg));
                    sql.RstUpdateParam(cv, "Vocaboli", "IdRecord=?", testo.IdRecord);
                }
            });
        }
        public static async Task AggiornaSistemaDatabase()
        {
            await Task.Run(() =>
            {
                foreach(var testo in ClsTesti.Sistema)
                {
                    List<KeyValuePair<string, object>> cv = new List<KeyValuePair<string, object>>();
                    // System texts come from raw fixed-width buffers. NULs become spaces and are
                    // trimmed away before storing. A row with no text (NULL) stays as it is.
                    cv.Add(new KeyValuePair<string, object>("TestoProg", sql.GetFieldString(testo.TestoProg?.Replace('\0', ' ').Trim())));
                    sql.RstUpdate(cv, "Sistema", "IdRecord=" + testo.IdRecord.ToString());
                }
                
            });
        }
        /// <summary>
        /// Channel names take 32-byte slots laid end to end: channel 3 reads bytes 96–127. The
        /// buffer must hold 32 × (chIndex + 1) bytes, or GetString throws. Whitespace is trimmed
        /// before NULs are removed.
        /// </summary>
        public static string GetChannelName(int chIndex)
        {
            int nameLenghtChannel = 32;
            int offSetChannelName = nameLenghtChannel * chIndex;
            return System.Text.Encoding.ASCII.GetString(pImx.prog.PrgCanaleNome, offSetChannelName, nameLenghtChannel)
                   .Trim()
                   .Replace("\0", "");
        }

        /// <summary>
        /// An index above MaxLineeFilari returns the index as text instead of reading the buffer:
        /// with a maximum of 64, index 70 gives "70". Index 64 itself is still read from the
        /// buffer.
        /// </summary>
        public static string GetLineaName(int ioIndex)
        {
            if (ioIndex > pImx.MaxLineeFilari)
                return Convert.ToString(ioIndex);

            int nameLenghtLinea = 32;
            int offSetLineaName = nameLenghtLinea * ioIndex;
            return System.Text.Encoding.ASCII.GetString(pImx.prog.PrgLineaNome, offSetLineaName, nameLenghtLinea)
                   .Trim()
                   .Replace("\0", "");
        }
        /// <summary>
        /// User code names take 16-byte slots, so index 5 starts at byte 80.
        /// </summary>
        public static string GetCodiceName(int codeIndex)
        {
            int nameLenghtCodice = 16;
            int offSetCodiceName = nameLenghtCodice * codeIndex;     //offset 
            return System.Text.Encoding.ASCII.GetString(pImx.prog.PrgCodiceNome, offSetCodiceName, nameLenghtCodice)
                   .Trim()
                   .Replace("\0", "");
        }
        /// <summary>
        /// Copies the 32-byte slot into a separate array before decoding; group 2 reads bytes
        /// 64–95, the same result an offset-based GetString would give.
        /// </summary>
        public static string GetGroupName(int groupIndex)
        {
            int nameLenghtGroup = 32;
            byte[] cg = new byte[32];
            for (int i = 0; i < nameLenghtGroup; i++)
            {
                cg[i] = pImx.prog.PrgNomiGruppi[i + (nameLenghtGroup * groupIndex)];
            }
            return System.Text.Encoding.ASCII.GetString(cg).Trim().Replace("\0", "");

        }
        /// <summary>
        /// Siren names are stored as a two-dimensional array, one row of 24 bytes per siren, so
        /// Index selects the row and the loop copies its bytes.
        /// </summary>
        public static string GetSirenName(int Index)
        {
            int nameLenghtGroup = 24;
            var name = new byte[nameLenghtGroup];
            for (int i=0;i<nameLenghtGroup;i++)
            {
                name[i] = pImx.prog.PrgRsSirenNames[Index, i];
            }
            return System.Text.Encoding.ASCII.GetString(name).Trim().Replace("\0", "");

        }
        /// <summary>
        /// Same 24-byte row layout as the siren names, read from the I-plus name array.
        /// </summary>
        public static string GetEspansioneName(int Index)
        {
            int nameLenghtGroup = 24;
            var name = new byte[nameLenghtGroup];
            for (int i = 0; i < nameLenghtGroup; i++)
            {
                name[i] = pImx.prog.PrgIplusNames[Index, i];
            }
            return System.Text.Encoding.ASCII.GetString(name).Trim().Replace("\0", "");
        }
        /// <summary>
        /// Same 24-byte row layout, read from the Wlink siren name array.
        /// </summary>
        public static string GetWlinkSirenName(int Index)
        {
            int nameLenghtGroup = 24;
            var name = new byte[nameLenghtGroup];
            for (int i = 0; i < nameLenghtGroup; i++)
            {
                name[i] = pImx.prog.PrgWlinkSirenNames[Index, i];
            }
            return System.Text.Encoding.ASCII.GetString(name).Trim().Replace("\0", "");
        }
    }
}
