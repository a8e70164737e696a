// Stand-in for the ZENLELIX cloud's HTTP server: the scripts that ClsZENLELIXCloudManager posts to
// (GetUtenteLogin, GetUtenteCentrali, GetUidInfo, AddNewCentrale, DeleteCentrale, SetBetaMessaggio,
// under /cloud/)
// and the update files that RallaDex's ClsUpgradeManager reads (under /update/). It keeps users
// and panels in memory and answers in the plain-text formats the client parses. Tests start it on
// 127.0.0.1 with a free port.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace CloudStub
{
    public sealed class CloudServer : IDisposable
    {
        public class Utente { public int Id; public string Username; public string Password; }

        /// <summary>A panel known to the cloud; IdUtente 0 while no user has registered it.</summary>
        public class Centrale
        {
            public uint Id; public int IdUtente; public string Nome = ""; public string UID = "";
            public string CheckPassword = ""; public string PushSuffix = ""; public string RegData = "";
            public uint Type; public DateTime LastConnect; public bool Online;
        }

        /// <summary>A file of the update: its name, its version and its bytes.</summary>
        public class FileAggiornamento { public string Nome; public string Versione; public byte[] Dati; }

        public readonly List<Utente> Utenti = new List<Utente>();
        public readonly List<Centrale> Centrali = new List<Centrale>();
        public readonly List<FileAggiornamento> Aggiornamento = new List<FileAggiornamento>();
        public readonly List<string> MessaggiBeta = new List<string>();

        private readonly string apiPsw;
        private readonly HttpListener listener = new HttpListener();

        /// <summary>Base address, e.g. http://127.0.0.1:40123/</summary>
        public string Url { get; }

        public CloudServer(string ApiPsw)
        {
            apiPsw = ApiPsw;
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Ascolta);
        }

        private async Task Ascolta()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Rispondi(ctx); }
                catch (Exception) { ctx.Response.StatusCode = 500; }
                ctx.Response.Close();
            }
        }

        private void Rispondi(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            byte[] risposta;
            if (path.StartsWith("/cloud/"))
            {
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                risposta = Encoding.ASCII.GetBytes(Script(path.Substring(7), HttpUtility.ParseQueryString(body)));
            }
            else if (path == "/update/versioni.txt")
            {
                risposta = Encoding.ASCII.GetBytes(string.Join("\n", Aggiornamento.Select(f => f.Nome + ";" + f.Versione)));
            }
            else
            {
                FileAggiornamento file = Aggiornamento.Find(f => "/update/" + f.Nome == path);
                if (file == null)
                {
                    ctx.Response.StatusCode = 404;
                    return;
                }
                risposta = file.Dati;
            }
            ctx.Response.ContentLength64 = risposta.Length;
            ctx.Response.OutputStream.Write(risposta, 0, risposta.Length);
        }

        // Answers as the client reads them: "1" wrong API password or credentials, "2" empty
        // password, "5" update failed, "6" empty UID, "11" UID not deleted, "0" done.
        private string Script(string nome, NameValueCollection f)
        {
            lock (Centrali)
            {
                if (f["ApiPsw"] != apiPsw)
                    return "1";
                if (nome == "SetBetaMessaggio.php")
                {
                    MessaggiBeta.Add(f["Nome"] + "|" + f["Software"] + "|" + f["Funzione"] + "|" + f["ErrorString"]);
                    return "0";
                }
                if (string.IsNullOrEmpty(f["password"]))
                    return "2";
                Utente u = Utenti.Find(x => x.Username == f["username"] && x.Password == f["password"]);
                if (u == null)
                    return "1";
                switch (nome)
                {
                    case "GetUtenteLogin.php":
                        return u.Id.ToString();
                    case "GetUtenteCentrali.php":
                        if (f["UserId"] != u.Id.ToString())
                            return "1";
                        return string.Join("\n", Centrali.Where(c => c.IdUtente == u.Id).Select(c =>
                            $"[{c.Id},{(c.Online ? "1" : "")},{c.Nome},{c.UID},{c.CheckPassword},{c.PushSuffix},,,,{c.RegData},{c.Type},,{c.LastConnect:yyyy-MM-dd HH:mm:ss}]"));
                    case "GetUidInfo.php":
                        {
                            if (string.IsNullOrEmpty(f["UID"]))
                                return "6";
                            Centrale c = Centrali.Find(x => x.UID == f["UID"]);
                            // 0 unknown to the cloud, 1 known and free to register, 2 registered.
                            if (c == null)
                                return $"0,{f["UID"]},0,";
                            return $"{(c.IdUtente == 0 ? 1 : 2)},{c.UID},{c.Id},{c.CheckPassword}";
                        }
                    case "AddNewCentrale.php":
                        {
                            if (string.IsNullOrEmpty(f["UID"]))
                                return "6";
                            if (f["UserId"] != u.Id.ToString())
                                return "1";
                            Centrale c = Centrali.Find(x => x.UID == f["UID"]);
                            if (c == null || c.IdUtente != 0 || f["IdSistema"] != c.Id.ToString())
                                return "5";
                            c.IdUtente = u.Id;
                            c.Nome = f["Nome"];
                            c.Type = Convert.ToUInt32(f["TipoSistema"]);
                            c.RegData = DateTime.Now.ToString("yyyy-MM-dd");
                            return "0";
                        }
                    case "DeleteCentrale.php":
                        {
                            Centrale c = Centrali.Find(x => x.UID == f["UID"] && x.IdUtente == u.Id);
                            if (f["UserId"] != u.Id.ToString() || c == null)
                                return "11";
                            c.IdUtente = 0;
                            return "0";
                        }
                }
                return "9";
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
