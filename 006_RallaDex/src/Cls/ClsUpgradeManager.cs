/*
 * Updates installed files from a remote list in three steps, each driven by the caller.
 * GetVersionInfo fills versioni and raises UpgradeInfoObtained. FileDaAggiornare or
 * NewVersionAvailable then compares that list with the installation folder. DownloadUpgrade
 * streams the newer files into CartellaDownload, and once UpgradeDownloaded arrives,
 * ReplaceDownloadedBinaries moves them into place. Failures in both the list read and the download
 * raise UpgradeInfoError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace RallaDex.Cls
{
    /// <summary>
    /// Aggiornamenti dei programmi: legge l'elenco "file;versione" (una riga per file) da
    /// UrlAggiornamenti + "versioni.txt", lo confronta con i file installati, scarica quelli più
    /// nuovi e li mette al posto dei vecchi.
    /// </summary>
    public class ClsUpgradeManager
    {
        public event EventHandler UpgradeInfoObtained;
        public event EventHandler UpgradeInfoError;
        public event EventHandler DownloadProgress;
        public event EventHandler UpgradeDownloaded;

        /// <summary>
        /// Name and percentage of the file being downloaded; DownloadProgress subscribers read them
        /// here.
        /// </summary>
        public string DownloadingFileName = "";
        public double DownloadingPercentage;

        public string CartellaInstallazione = AppContext.BaseDirectory;
        public string CartellaDownload = Path.Combine(Path.GetTempPath(), "OmniaUpgrade");

        private static readonly HttpClient client = new HttpClient();
        private readonly List<KeyValuePair<string, Version>> versioni = new List<KeyValuePair<string, Version>>();

        private static string UrlAggiornamenti { get { return Properties.Settings.Default.UrlAggiornamenti; } }

        public void GetVersionInfo()
        {
            _ = LeggiVersioni();
        }

        private async Task LeggiVersioni()
        {
            try
            {
                // Back on the caller's thread: MainWindow opens FrmAggiornamenti from UpgradeInfoObtained.
                string testo = await client.GetStringAsync(UrlAggiornamenti + "versioni.txt");
                // The list is cleared only after the text arrived, so a failed request keeps the
                // previous list.
                versioni.Clear();
                foreach (string riga in testo.Split('\n'))
                {
                    // Trim drops the carriage return of CRLF lines; blank lines, lines without
                    // exactly one ';' and versions that do not parse, such as a bare "3", are
                    // skipped.
                    string[] campi = riga.Trim().Split(';');
                    if (campi.Length == 2 && Version.TryParse(campi[1], out Version v))
                        versioni.Add(new KeyValuePair<string, Version>(campi[0], v));
                }
            }
            catch (Exception)
            {
                UpgradeInfoError?.Invoke(this, EventArgs.Empty);
                return;
            }
            UpgradeInfoObtained?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The listed files that are missing here or carry a lower file version.
        /// </summary>
        public List<string> FileDaAggiornare()
        {
            List<string> files = new List<string>();
            foreach (KeyValuePair<string, Version> kv in versioni)
            {
                string path = Path.Combine(CartellaInstallazione, kv.Key);
                // A present file with no parsable FileVersion counts as 0.0, so it is listed for
                // update unless the listed version is 0.0 too.
                Version locale = new Version(0, 0);
                if (File.Exists(path) && Version.TryParse(FileVersionInfo.GetVersionInfo(path).FileVersion, out Version v))
                    locale = v;
                if (!File.Exists(path) || locale < kv.Value)
                    files.Add(kv.Key);
            }
            return files;
        }

        public bool NewVersionAvailable()
        {
            return FileDaAggiornare().Count > 0;
        }

        /// <summary>
        /// Downloads the newer files into CartellaDownload, raising DownloadProgress as it goes and
        /// UpgradeDownloaded at the end (UpgradeInfoError on failure).
        /// </summary>
        public void DownloadUpgrade()
        {
            _ = Scarica(FileDaAggiornare());
        }

        private async Task Scarica(List<string> files)
        {
            try
            {
                // Creating a folder that already exists does nothing, so repeated downloads reuse
                // it.
                Directory.CreateDirectory(CartellaDownload);
                foreach (string nome in files)
                {
                    DownloadingFileName = nome;
                    DownloadingPercentage = 0;
                    DownloadProgress?.Invoke(this, EventArgs.Empty);
                    using HttpResponseMessage resp = await client.GetAsync(UrlAggiornamenti + nome, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                    resp.EnsureSuccessStatusCode();
                    // Without a Content-Length the total is 0, and every chunk then reports 100.
                    long totale = resp.Content.Headers.ContentLength ?? 0;
                    using Stream src = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false);
                    using FileStream dst = File.Create(Path.Combine(CartellaDownload, nome));
                    byte[] buffer = new byte[65536];
                    long letti = 0;
                    int n;
                    // After ConfigureAwait(false) the events below may be raised on pool threads,
                    // so subscribers that touch the UI must marshal.
                    while ((n = await src.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                    {
                        await dst.WriteAsync(buffer, 0, n).ConfigureAwait(false);
                        letti += n;
                        // Example: 200000 bytes total, first chunk 65536 gives 32.768.
                        DownloadingPercentage = totale > 0 ? letti * 100.0 / totale : 100;
                        DownloadProgress?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception)
            {
                // The first failing file stops the loop; files already downloaded stay in the
                // folder.
                UpgradeInfoError?.Invoke(this, EventArgs.Empty);
                return;
            }
            UpgradeDownloaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Puts each downloaded file in the installation folder; the old one, which may be running,
        /// is first renamed to .old.
        /// </summary>
        public void ReplaceDownloadedBinaries()
        {
            // Every file in the folder is moved, not just those from the latest download; GetFiles
            // throws if the folder does not exist yet.
            foreach (string scaricato in Directory.GetFiles(CartellaDownload))
            {
                string target = Path.Combine(CartellaInstallazione, Path.GetFileName(scaricato));
                if (File.Exists(target))
                    File.Move(target, target + ".old", true);
                File.Move(scaricato, target);
            }
        }
    }
}
