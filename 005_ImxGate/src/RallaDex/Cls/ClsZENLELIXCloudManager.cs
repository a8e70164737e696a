/*
 * Client for a cloud service reached over HTTP POST. Each public request method builds a list of
 * form fields, which always includes the API password, records the pending request in
 * CSICLOUD_OPERATION and posts it through one ClsHttpClient. Only one request can be pending at a
 * time; while CSICLOUD_OPERATION is not NOTHING, every request method returns without doing
 * anything. The reply arrives in WebClient_DataReceived, which picks how to read it from the
 * pending phase. Each branch resets the phase to NOTHING before raising its event, most after
 * storing a result in a public field, so a subscriber can start the next request. LoginToCloud
 * comes first, because the later calls other than SendBetaProgramData send the credentials and
 * UserID it leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ClsHttpClient;
using System.Net.NetworkInformation;

namespace RallaDex.Cls
{
    public partial class ClsZENLELIXCloudManager
    {
        /// <summary>
        /// Shared by every request; its DataReceived and ClientError events are wired once, in the
        /// constructor.
        /// </summary>
        private ClsHttpClient.ClsHttpClient WebClient;
        /// <summary>
        /// Set from the login reply, and 0 after a failed login; sent as UserId by ListaCentrali,
        /// AddCentrale and CancellaCentrale.
        /// </summary>
        public int UserID;
        /// <summary>
        /// Stored by LoginToCloud and resent with every later request except SendBetaProgramData;
        /// empty strings until a login is attempted.
        /// </summary>
        private string _username;
        private string _password;

        /// <summary>
        /// Replaced by a new list on each list reply, so it holds only the rows of the latest
        /// reply.
        /// </summary>
        public List<structCentrale> mCentrali;
        /// <summary>
        /// Replaced on each UID-info reply and left at default values when that reply is blank.
        /// </summary>
        public structUidInfo UidInfo;


        //Password API
        private const string API_PSW = "<API_PASSWORD>"; 
        /// <summary>
        /// Each URL is rebuilt from the configured base address on every access, so a changed
        /// UrlCloud setting applies to the next request.
        /// </summary>
        private static string URL_CSICLOUD_LOGIN => ClsCloudSettings.Default.UrlCloud + "GetUtenteLogin.php";
        private static string URL_CSICLOUD_CENTRALI => ClsCloudSettings.Default.UrlCloud + "GetUtenteCentrali.php";
        private static string URL_CSICLOUD_GET_UID_INFO => ClsCloudSettings.Default.UrlCloud + "GetUidInfo.php";
        private static string URL_CSICLOUD_INSERT_NEW => ClsCloudSettings.Default.UrlCloud + "AddNewCentrale.php";
        private static string URL_CSICLOUD_DELETE => ClsCloudSettings.Default.UrlCloud + "DeleteCentrale.php";
        private static string URL_CSICLOUD_BETA_PROGRAM => ClsCloudSettings.Default.UrlCloud + "SetBetaMessaggio.php";

        /// <summary>
        /// Pending request, with NOTHING meaning idle. It is set just before posting, reset when a
        /// reply or client error arrives, and decides how WebClient_DataReceived reads the reply.
        /// </summary>
        private CLOUD_FASE CSICLOUD_OPERATION;


        //EVENT HANDLER
        public event EventHandler RequestError;
        /// <summary>
        /// Every event is raised with EventArgs.Empty; subscribers read the outcome from the public
        /// fields, e.g. UserID after LoginResult or mCentrali after CentraliResult.
        /// </summary>
        public event EventHandler LoginError;
        public event EventHandler LoginResult;
        public event EventHandler CentraliResult;
        public event EventHandler StatoConnessione;
        public event EventHandler StatoUidInfo;
        public event EventHandler BetaProgramInfo;
        public event EventHandler CentraleAggiunta;

        /// <summary>
        /// Esito dell'ultima AddCentrale, valido quando scatta CentraleAggiunta.
        /// </summary>
        public bool CentraleAggiuntaOk;
        public event EventHandler CentraleCancellata;

        /// <summary>
        /// Esito dell'ultima CancellaCentrale, valido quando scatta CentraleCancellata.
        /// </summary>
        public bool CentraleCancellataOk;

       


   

        /**************************************************************************************************************************************
        * 
        * 
        * 
        * 
        * COSTRUTTORE
        * 
        * 
        * 
        * 
        ***************************************************************************************************************************************/
        public ClsZENLELIXCloudManager()
        {
            mCentrali = new List<structCentrale>();
            WebClient = new ClsHttpClient.ClsHttpClient();

            _username = "";
            _password = "";
            AggiungiEventHandler();
        }

        /// <summary>
        /// Called only from the constructor, so each handler is added once.
        /// </summary>
        private void AggiungiEventHandler()
        {
            WebClient.ClientError += new ClsHttpClient.ClsHttpClient.ClientErrorEventHandler(WebClient_ClientError);
            WebClient.DataReceived += new ClsHttpClient.ClsHttpClient.DataReceivedEventHandler(WebClient_DataReceived);
        }


        /**************************************************************************************************************************************
         * 
         * 
         * 
         * 
         * METODI PULBLICI - Chiamate web al cloud
         * 
         * 
         * 
         * 
         ***************************************************************************************************************************************/


        //Invia dati centrale test per BETA PROGRAM
        public void SendBetaProgramData(string Nome, string Software, string Funzione, string ErrorString)
        {
            // While another request is pending, this returns at once: nothing is posted and no
            // event fires for the call.
            if (CSICLOUD_OPERATION != CLOUD_FASE.NOTHING)
                return;

            // Only the API password and the four given strings are sent, with no user credentials.
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("ApiPsw", API_PSW));
            list.Add(new KeyValuePair<string, string>("Nome", Nome));
            list.Add(new KeyValuePair<string, string>("Software", Software));
            list.Add(new KeyValuePair<string, string>("Funzione", Funzione));
            list.Add(new KeyValuePair<string, string>("ErrorString", ErrorString));
            

            // The phase is set before posting so that WebClient_DataReceived can tell which reply
            // arrives.
            CSICLOUD_OPERATION = CLOUD_FASE.SET_BETA_MESSAGGIO;
            WebClient.GetStringFromUriWithPOST(URL_CSICLOUD_BETA_PROGRAM, list);
        }




        //Login
        public void LoginToCloud(string Username, string Password)
        {
            if (CSICLOUD_OPERATION != CLOUD_FASE.NOTHING)
                return;

            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("username", Username));
            list.Add(new KeyValuePair<string, string>("password", Password));
            list.Add(new KeyValuePair<string, string>("ApiPsw", API_PSW));

            // Stored before any reply arrives, so they are kept even when the login fails.
            _username = Username;
            _password = Password;

            CSICLOUD_OPERATION = CLOUD_FASE.LOGIN;
            WebClient.GetStringFromUriWithPOST(URL_CSICLOUD_LOGIN, list);
        }

        //Ottiene lista delle centrali
        public void ListaCentrali()
        {
            if (CSICLOUD_OPERATION != CLOUD_FASE.NOTHING)
                return;

            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("username", _username));
            list.Add(new KeyValuePair<string, string>("password", _password));
            // UserID goes out as decimal text, e.g. 42 becomes "42", and as "0" after a failed
            // login.
            list.Add(new KeyValuePair<string, string>("UserId", Convert.ToString(UserID)));
            list.Add(new KeyValuePair<string, string>("ApiPsw", API_PSW));

            CSICLOUD_OPERATION = CLOUD_FASE.DOWNLOAD_CENTRALI;
            WebClient.GetStringFromUriWithPOST(URL_CSICLOUD_CENTRALI, list);
        }


        //Stato registrazione UID
        public void StatoRegistrazioneUID(string UID)
        {
            if (CSICLOUD_OPERATION != CLOUD_FASE.NOTHING)
                return;

            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("username", _username));
            list.Add(new KeyValuePair<string, string>("password", _password));
            list.Add(new KeyValuePair<string, string>("ApiPsw", API_PSW));
            list.Add(new KeyValuePair<string, string>("UID", UID));

            CSICLOUD_OPERATION = CLOUD_FASE.GET_UID_INFO;
            WebClient.GetStringFromUriWithPOST(URL_CSICLOUD_GET_UID_INFO, list);
        }


        //Aggiungi nuova centrale al cloud
        public void AddCentrale(string Username, string Password, structCentrale Centrale)
        {
            if (CSICLOUD_OPERATION != CLOUD_FASE.NOTHING)
                return;

            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            // The credentials stored by LoginToCloud are sent; the Username and Password
            // parameters are not read.
            list.Add(new KeyValuePair<string, string>("username", _username));
            list.Add(new KeyValuePair<string, string>("password", _password));
            list.Add(new KeyValuePair<string, string>("ApiPsw", API_PSW));
            list.Add(new KeyValuePair<string, string>("UserId", Convert.ToString(UserID)));
            list.Add(new KeyValuePair<string, string>("UID", Centrale.UID));
            list.Add(new KeyValuePair<string, string>("Nome", Centrale.Nome));
            // Type and Id are sent as decimal text.
            list.Add(new KeyValuePair<string, string>("TipoSistema", Convert.ToString(Centrale.Type)));
            list.Add(new KeyValuePair<string, string>("IdSistema", Convert.ToString(Centrale.Id)));

            CSICLOUD_OPERATION = CLOUD_FASE.ADD_CENTRALE;
            WebClient.GetStringFromUriWithPOST(URL_CSICLOUD_INSERT_NEW, list);
        }


        //Toglie una centrale dal cloud dell'utente
        public void CancellaCentrale(string UID)
        {
            if (CSICLOUD_OPERATION != CLOUD_FASE.NOTHING)
                return;

            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("username", _username));
            list.Add(new KeyValuePair<string, string>("password", _password));
            list.Add(new KeyValuePair<string, string>("ApiPsw", API_PSW));
            list.Add(new KeyValuePair<string, string>("UserId", Convert.ToString(UserID)));
            list.Add(new KeyValuePair<string, string>("UID", UID));

            CSICLOUD_OPERATION = CLOUD_FASE.DELETE_CENTRALE;
            WebClient.GetStringFromUriWithPOST(URL_CSICLOUD_DELETE, list);
        }


        #region EVENT

        void WebClient_ClientError(Exception Exc, string ErrorString)
        {
            // Resetting the phase first lets the manager accept new requests after a failed call.
            CSICLOUD_OPERATION = CLOUD_FASE.NOTHING;
            RequestError.Invoke(this, EventArgs.Empty);
        }

        void WebClient_DataReceived(byte[] buffer)
        {
            // Replies are routed by the pending phase, not by their content; a reply that arrives
            // in phase NOTHING matches no case and is ignored.
            switch(CSICLOUD_OPERATION)
            {
                case CLOUD_FASE.LOGIN:
                    ElaboraRispostaLogin(ref buffer);
                    break;
                case CLOUD_FASE.DOWNLOAD_CENTRALI:
                    ElaboraRichiestaCentrali(ref buffer);
                    break;
                case CLOUD_FASE.GET_UID_INFO:
                    ElaboraRispostaGetUidInfo(ref buffer);
                    break;
                case CLOUD_FASE.ADD_CENTRALE:
                    ElaboraCentraleAggiunta(ref buffer);
                    break;
                case CLOUD_FASE.DELETE_CENTRALE:
                    CSICLOUD_OPERATION = CLOUD_FASE.NOTHING;
                    // Success only when the reply is exactly "0", with no trimming, so "0\n"
                    // counts as a failure.
                    CentraleCancellataOk = System.Text.Encoding.ASCII.GetString(buffer) == "0";
                    CentraleCancellata?.Invoke(this, EventArgs.Empty);
                    break;
                case CLOUD_FASE.SET_BETA_MESSAGGIO:
                    // The reply text is read but not checked, so any reply counts as delivered.
                    string res = System.Text.Encoding.ASCII.GetString(buffer);
                    CSICLOUD_OPERATION = CLOUD_FASE.NOTHING;
                    BetaProgramInfo.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        #endregion



        #region PROCESSAMENTO DEI DATI RICEVUTI
        private void ElaboraRispostaLogin(ref byte[] buffer)
        {
            CSICLOUD_OPERATION = CLOUD_FASE.NOTHING;        //OPERAZIONE TERMINATA
            string userid = System.Text.Encoding.ASCII.GetString(buffer).Trim();
            int id;
            // The trimmed reply "1", "2" or "3" (password error, password empty, database
            // unreachable), or any non-numeric reply, counts as a failed login. Any other
            // reply is a decimal user id, e.g. "42" gives UserID 42.
            if (userid == Convert.ToString((UInt32)EnumStatusAPI.API_PASSWORD_ERROR)
                || userid == Convert.ToString((UInt32)EnumStatusAPI.API_PASSWORD_EMPTY)
                || userid == Convert.ToString((UInt32)EnumStatusAPI.API_MASTER_DB_NO_CONNECT)
                || !int.TryParse(userid, out id))
            {
                UserID = 0;
                LoginError.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // TryParse has already accepted this text, so this gives the same number. A reply
                // of "0" also lands here and raises LoginResult with UserID 0.
                UserID = Convert.ToInt32(userid);
                LoginResult.Invoke(this, EventArgs.Empty);
            }
        }

        private void ElaboraRichiestaCentrali(ref byte[] buffer)
        {
            CSICLOUD_OPERATION = CLOUD_FASE.NOTHING;        //OPERAZIONE TERMIONATA
            string str = System.Text.Encoding.ASCII.GetString(buffer);

            // The new list replaces the old one before parsing, so a reply with no valid rows
            // leaves it empty, and CentraliResult still fires.
            mCentrali = new List<structCentrale>();
            foreach(string row in str.Split('\n'))
            {
                // A row that throws, for example because it has fewer than 13 fields, a
                // non-numeric Id or Type, or an unparsable date, is dropped by the empty catch,
                // and the loop moves on.
                try
                {
                    if (row.Trim() == "")
                        continue;

                  
              
                    // Brackets are stripped and the row is split on commas. Indexes 0 Id, 1
                    // connection flag, 2 Nome, 3 UID, 4 CheckPassword, 5 PushSuffix, 9 RegData, 10
                    // Type and 12 last connection are used. E.g. "[7,,Casa,AB12,..." gives Id 7,
                    // Nome "Casa" and UID "AB12".
                    string[] arr = row.Replace("[", "").Replace("]", "").Split(',');
                    structCentrale entry = new structCentrale();
                    entry.Id = Convert.ToUInt32(arr[0]);
                    entry.Nome = (arr[2]);
                    entry.UID = (arr[3]);
                    entry.CheckPassword = (arr[4]);
                    entry.PushSuffix = (arr[5]);
                    entry.RegData = (arr[9]);
                    entry.Type = Convert.ToUInt32(arr[10]);
                    // An empty field leaves LastConnect at DateTime's default value; otherwise the
                    // parsed time is moved one hour forward.
                    if (arr[12] != "")
                        entry.LastConnect = DateTime.Parse(arr[12]).AddHours(1);
                    entry.CheckDone = false;
                    // An empty field 1 gives ConnectionStatus 0, and any other content gives 3.
                    if(arr[1] == "")
                        entry.ConnectionStatus = 0;
                    else
                        entry.ConnectionStatus = 3;
                    mCentrali.Add(entry);
                }
                catch(Exception) { }
            }

            CentraliResult.Invoke(this, EventArgs.Empty);
        }

        private void ElaboraRispostaGetUidInfo(ref byte[] buffer)
        {
            CSICLOUD_OPERATION = CLOUD_FASE.NOTHING;        //OPERAZIONE TERMINATA
            string str = System.Text.Encoding.ASCII.GetString(buffer);

            // Reset before parsing, so a blank reply leaves every field at its default.
            UidInfo = new structUidInfo();
            try
            {
                if (str.Trim() != "")
                {
                    // The fields come in the order StatoRegistrazione, UID, IdImpianto,
                    // CheckPassword, e.g. "1,AB12,5,pw" gives 1, "AB12", 5, "pw". If parsing
                    // throws partway, the fields already set are kept and StatoUidInfo still
                    // fires.
                    string[] arr = str.Split(',');
                    UidInfo.StatoRegistrazione = Convert.ToInt32(arr[0]);
                    UidInfo.UID = arr[1];
                    UidInfo.IdImpianto = Convert.ToInt32(arr[2]);
                    UidInfo.CheckPassword = arr[3];
                }
            }
            catch (Exception) { }

            StatoUidInfo.Invoke(this, EventArgs.Empty);
        }

        private void ElaboraCentraleAggiunta(ref byte[] buffer)
        {
            CSICLOUD_OPERATION = CLOUD_FASE.NOTHING;        //OPERAZIONE TERMINATA
            bool b;
            // Success only on an exact "0" reply, with no trimming, as for deletion.
            if (System.Text.Encoding.ASCII.GetString(buffer) == "0")
                b = true;
            else
                b = false;
            CentraleAggiuntaOk = b;
            CentraleAggiunta?.Invoke(this, EventArgs.Empty);
        }
        #endregion



        #region STRUCT, ENUM ECC...

        /// <summary>
        /// NOTHING (0) marks the manager idle; each request method sets its own value before
        /// posting.
        /// </summary>
        private enum CLOUD_FASE
        {
            NOTHING = 0,
            LOGIN = 1,
            DOWNLOAD_CENTRALI = 2,
            ADD_CENTRALE = 3,
            EDIT_CENTRALE = 4,
            DELETE_CENTRALE = 5,
            EDIT_USER = 6,
            RICERCA_CENTRALI = 7,
            GET_UID_INFO = 8,
            SET_BETA_MESSAGGIO = 255
        }

        /// <summary>
        /// Reply codes of the cloud API; the login parser treats 1, 2 and 3 as a failed login.
        /// </summary>
        public enum EnumStatusAPI
        {
            API_SCRIPT_OK = 0,
            API_PASSWORD_ERROR = 1,
            API_PASSWORD_EMPTY = 2,
            API_MASTER_DB_NO_CONNECT = 3,

            API_NO_DATA = 4,
            API_UPDATE_FAIL = 5,
            API_UID_EMPTY = 6,
            API_DATA_EMPTY = 7,
            API_EXECUTE_COMMAND = 0,
            API_COMMAND_UNKNOWN = 9,
            API_CLOUDID_EMPTY = 10,
            API_UID_DELETE_ERROR = 11,
            API_REPORT_INSERT_ERROR =12,
            API_UPDATE_RECORD = 13
        }

        /// <summary>
        /// One row of the list reply; when filled by ElaboraRichiestaCentrali, ConnectionStatus is
        /// 0 or 3 and CheckDone starts false.
        /// </summary>
        public struct structCentrale
        {
            public UInt32 Id;
            public string Nome;
            public UInt32 Type;
            public string UID;
            public string CheckPassword;
            public string PushSuffix;
            public string RegData;
            public DateTime LastConnect;
            public bool CheckDone;
            public int ConnectionStatus;
        };

        public struct structUidInfo
        {
            public int StatoRegistrazione;
            public string UID;
            public int IdImpianto;
            public string CheckPassword;
        }

        /// <summary>
        /// Evento rilevato in notifica push ricevuta
        /// </summary>
        public class MyArgs : EventArgs
        {
            public string Nome;
            public string UID;
            public int Stato;
        }
        #endregion
    }
}
