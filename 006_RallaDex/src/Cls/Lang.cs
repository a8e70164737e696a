/*
 * Loads localized UI strings from the TbMsg table of MsgConnect.mdb into memory and serves them by
 * numeric id. InitLanguage must run first to open the database. It loads no messages, so Messaggio
 * returns an empty string until CambiaLingua loads a language. CambiaLingua sets the language, and
 * CaricaMessaggi picks its column, refills the shared list and then raises LinguaModificata so
 * listeners can refresh their text.
 */
using System;
using System.Collections.Generic;
using AccessSQL_Library;
using System.Data.OleDb;
using System.IO;

namespace RallaDex.Cls
{
    public static class Lang
    {
        public class ClsMessaggio
        {
            public int IdMessaggio = 0;
            public string? Messaggio = "";
        }

        private static AccessSQL? cnnMsg;
        private static string MsgFilesPath = "";
        private static string DataKey = "<MESSAGE_DB_PASSWORD>";
        private static int _LinguaCorrente = (int)MyEnum.EnumLingua.Italiano;
        public static int LinguaCorrente { get { return _LinguaCorrente; } }
        private static string ColName = "";

        private static List<ClsMessaggio> ListMessaggi = new List<ClsMessaggio>();

        public static event EventHandler? LinguaModificata; // Evento per notificare il cambio di lingua

        /// <summary>
        /// Inizializzazione delle lingue
        /// </summary>
        public static void InitLanguage()
        {
            // The database is looked for next to the executable; a missing directory is logged and
            // replaced by the root path.
            MsgFilesPath = Path.GetDirectoryName(AppContext.BaseDirectory);
            if (!Directory.Exists(MsgFilesPath))
            {
                File.AppendAllText("logs.txt", $"FilePath: {MsgFilesPath}");
                MsgFilesPath = "/";
            }

            // A missing file is only logged; the connection is still attempted and its error, if
            // any, is reported below.
            if (!File.Exists(Path.Combine(MsgFilesPath,"MsgConnect.mdb")))
            {
                File.AppendAllText("logs.txt", "File not found at path");
            }

            cnnMsg = new AccessSQL(MsgFilesPath, "MsgConnect.mdb", DataKey);
            if (cnnMsg.LastError != "")
            {
                Console.WriteLine(cnnMsg.LastError);
                File.AppendAllText("logs.txt", cnnMsg.LastError);
            }
        }

        /// <summary>
        /// Funzione per cambiare la lingua
        /// </summary>
        /// <param name="NewLanguage">Nuova lingua da attivare</param>
        public static void CambiaLingua(MyEnum.EnumLingua NewLanguage)
        {
            _LinguaCorrente = (int)NewLanguage;
            CaricaMessaggi();
        }

        /// <summary>
        /// Ritorna il messaggio per l'id indicato
        /// </summary>
        /// <param name="IdMessaggio">Id del messaggio da visualizzare</param>
        /// <returns></returns>
        public static string? Messaggio(int IdMessaggio)
        {
            try
            {
                // With duplicate ids the first row loaded wins; an unknown id gives an empty
                // string rather than null.
                ClsMessaggio? msg = ListMessaggi.Find(t => t.IdMessaggio == IdMessaggio);

                if (msg == null)
                    return "";
                return msg.Messaggio;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Carica i messaggi utilizzando la lingua impostata
        /// </summary>
        private static void CaricaMessaggi()
        {
            // Clearing first means no message of the previous language survives a reload.
            ListMessaggi.Clear();

            switch (_LinguaCorrente)
            {
                case (int)MyEnum.EnumLingua.Italiano:
                    ColName = "Italiano";
                    break;
                case (int)MyEnum.EnumLingua.Inglese:
                    ColName = "Inglese";
                    break;
                // Any other value, such as an enum member without a column here, falls back to
                // Italian and also rewrites LinguaCorrente so it reports Italiano.
                default:
                    _LinguaCorrente = (int)MyEnum.EnumLingua.Italiano;
                    ColName = "Italiano";
                    break;
            }

            // Needs InitLanguage first. Column 0 must be an integer and column 1 text (an empty
            // cell gives ""); any failure stops loading and keeps only the rows already read.
            try
            {
                // Only the id column and the active language's column are selected, matching the
                // ordinals 0 and 1 read below.
                OleDbDataReader Rst = cnnMsg.RstReader("IdMessaggio, " + ColName, "TbMsg", "", "");

                while (Rst.Read())
                {
                    ClsMessaggio msg = new ClsMessaggio();
                    msg.IdMessaggio = Rst.GetInt32(0);
                    msg.Messaggio = Rst.IsDBNull(1) ? "" : Rst.GetString(1);
                    ListMessaggi.Add(msg);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Raised with a null sender, because the class is static, and even when loading
            // failed.
            LinguaModificata?.Invoke(null, EventArgs.Empty);
        }
    }
}
