/*
 * Lists nearby Wi-Fi access points by running netsh "wlan show networks mode=bssid" and cutting
 * its text with regexes. The output is split first into network blocks and then into BSSID blocks,
 * which gives one AccessPoint per BSSID. Scan merges these by SSID, ignoring case and keeping the
 * strongest signal. It then replaces the static list with the result sorted from strongest to
 * weakest.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Linq;
using System.Windows.Media.Imaging;
using System;

namespace ImxGate.Cls
{
    public static class ClsWifiScanner
    {
        /// <summary>
        /// Scan assigns a new list rather than clearing this one, so code holding the old list
        /// keeps the old results.
        /// </summary>
        public static List<AccessPoint> AccessPointList = new List<AccessPoint>();

        public class AccessPoint
        {
            public string SSID { get; set; } = null!;

            public int Signal { get; set; } = 0;

            public bool Auth { get; set; }

            /// <summary>
            /// A new BitmapImage is built on every read. Networks without authentication get an
            /// empty image with no source.
            /// </summary>
            public BitmapImage ImgAuth
            {
                get
                {
                    BitmapImage img = new BitmapImage();
                    if (this.Auth)
                    {
                        img.BeginInit();
                        img.UriSource = new Uri(@"/Img/lock_64.png", UriKind.RelativeOrAbsolute);
                        img.EndInit();
                    }
                    return img;
                }
            }

        }

        public async static Task Scan()
        {
            AccessPoint[] accessPoints = await GetSignalOfNetworks();
            AccessPointList = new List<AccessPoint>();
            foreach (AccessPoint ap in accessPoints)
            {
                // Example: "Casa" at 40% followed by "CASA" at 70% leaves one entry at 70%,
                // carrying the stronger entry's spelling.
                int signalIndex = AccessPointList.FindIndex(a => a.SSID.ToUpper() == ap.SSID.ToUpper());
                if (signalIndex > -1)
                {
                    //TROVATA: controllo se è più forte la seconda
                    if (Convert.ToInt32(AccessPointList[signalIndex].Signal) < Convert.ToInt32(ap.Signal)) AccessPointList[signalIndex] = ap;
                }
                else
                {
                    AccessPointList.Add(ap);
                }
            }
            // OrderByDescending is stable, so equal signals keep their first-seen order.
            AccessPointList = AccessPointList.OrderByDescending(x => x.Signal).ToList();
        }

        private async static Task<AccessPoint[]> GetSignalOfNetworks()
        {
            // The [^B] prevents "BSSID n" lines from splitting a network, and it consumes one
            // character before each header. Skip(1) drops the text before the first network.
            return Regex
                .Split(await ExecuteProcessAsync(@"C:\Windows\System32\netsh.exe", "wlan show networks mode=bssid"), @"[^B]SSID \d+")
                .Skip(1)
                .SelectMany(network =>
                {
                    return GetAccessPointFromNetwork(network);
                }).ToArray();
        }

        private static AccessPoint[] GetAccessPointFromNetwork(string network)
        {
            string[] split = Regex.Split(network, @"[\r\n]+");
            // Newlines become spaces so that BSSID blocks can be found by the four whitespace
            // characters before "BSSID n". Every block shares this network's SSID and auth.
            string accessInfo = Regex.Replace(network, @"[\r\n]+", @" ").Trim();
            // The third line is taken as the authentication line. Only the exact value "Aperta"
            // after ": " counts as open.
            bool auth = split[2].Substring(split[2].IndexOf(":") + 2) != "Aperta";
            string ssid = Regex.Replace(split[0].TrimStart(), @"^:", "");
            return Regex
                .Split(accessInfo, @"\s{4}BSSID \d+")
                .Skip(1)
                .Select(ap =>
                {
                    return GetAccessPoint(ssid, ap, auth);
                }).ToArray();
        }

        private static AccessPoint GetAccessPoint(string ssid, string ap, bool Auth)
        {

            string apInfo = Regex.Replace(ap, @"[\r\n]+", @" ").Trim();
            string bssid = Regex.Replace(apInfo, @"^:\s+([a-f0-9]{2}(:[a-f0-9]{2}){5}).*$", "$1").Trim();
            // Both the English and Italian labels are accepted. Example: "Segnale : 82%" gives 82.
            // With neither label the text stays unchanged and Convert.ToInt32 throws.
            int signal = Convert.ToInt32(Regex.Replace(apInfo, @"^.*(Signal|Segnale)\s+:\s+(\d+)%.*$", "$2").Trim());
            return new AccessPoint { SSID = ssid, Signal = signal, Auth = Auth };
        }

        private async static Task<string> ExecuteProcessAsync(string cmd, string? args = null)
        {
            Process process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = cmd,
                    Arguments = args,
                    RedirectStandardInput = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8
                },
            };
            process.Start();
            // Standard output is read to the end before WaitForExit, so a full output pipe cannot
            // keep the process from exiting.
            string output = await process.StandardOutput.ReadToEndAsync();
            process.WaitForExit();
            return output;
        }
    }
}
