/*
 * A WPF page for choosing and testing the first connection to the central unit. SetUI shows the
 * panel for the stored connection type, and SalvaDati copies the boxes into
 * ClsApplication.TipoConnessione and into the Centrale header. BtConnection_Click saves, sets up
 * the link and queues a command. The Centrale events raised afterwards come back on another thread
 * and are marshalled to the UI through the Dispatcher. A scan button runs an external scanner
 * process, and a polling timer fills the host and port from the file it writes; access to that
 * timer is guarded by lockScanner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ImxGate.Cls;
using iMX;
using iMX.CustomArgs;

namespace ImxGate.CtlVari
{
    /// <summary>
    /// Logica di interazione per CtlImpostaPrimaConnessione.xaml
    /// </summary>
    public partial class CtlImpostaPrimaConnessione : UserControl
    {
        #region "Definizione degli eventi"

        /// <summary>
        /// Raised after the settings are saved, either by the Save button or by the system-data
        /// request that follows a successful connection.
        /// </summary>
        public event EventHandler ImpostazioniSalvate;
        /// <summary>
        /// Raised from Centrale event handlers, so subscribers may be called off the UI thread.
        /// </summary>
        public event EventHandler ConnessioneRiuscita;
        public event EventHandler ConnessioneFallita;

        #endregion

        #region "Definizione dei membri"

        /// <summary>
        /// A single Process object reused for every scan; each click starts it again with the same
        /// StartInfo.
        /// </summary>
        private Process prc = new Process();

        /// <summary>
        /// The current scan-polling timer, or null when no scan is pending; it is replaced and
        /// cleared only through RilasciaTimerScanner and the scan button.
        /// </summary>
        private System.Timers.Timer tmrScanner;
        private readonly object lockScanner = new object();

        #endregion
        public CtlImpostaPrimaConnessione()
        {
            InitializeComponent();
        }

        #region "Eventi del controllo"

        /// <summary>
        /// Handlers are attached on each load and detached on unload, so the page only reacts to
        /// Centrale while it is shown. A scan timer paused by an earlier unload is resumed here.
        /// </summary>
        private void CtlSet_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ClockRequestEvent += Centrale_ClockRequestEvent;
            ClsApplication.Centrale.SystemDataRequestEvent += Centrale_SystemDataRequestEvent;
            ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;
            SetUI();
            lock (lockScanner)
            {
                if (tmrScanner != null) tmrScanner.Enabled = true;
            }
        }
        
        /// <summary>
        /// The timer is only disabled, not disposed, so a scan still running can resume polling if
        /// the page is loaded again.
        /// </summary>
        private void CtlSet_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ClockRequestEvent -= Centrale_ClockRequestEvent;
            ClsApplication.Centrale.SystemDataRequestEvent -= Centrale_SystemDataRequestEvent;
            ClsApplication.Centrale.ErrorEvent -= Centrale_ErrorEvent;
            lock (lockScanner)
            {
                if (tmrScanner != null) tmrScanner.Enabled = false;
            }
        }

        #endregion

        #region "Gestione dell0'interfaccia utente"

        /// <summary>
        /// Each connection type enables either Connect (TCP/IP and cloud, which need a live test)
        /// or Save (wired, radio and any other value). In the default case GridCodice keeps
        /// whatever visibility it already had.
        /// </summary>
        private void SetUI()
        {
            // The user code box is reset to a fixed default every time the page loads.
            TxtCodiceUtente.Text = "11111111";
            switch (ClsApplication.TipoConnessione.TipoConnessione) 
            { 
                //Hardware Wired
                case ClsApplication.EnumTipoConnessione.WIRED:
                    GridCodice.Visibility = Visibility.Visible;
                    BtConnection.IsEnabled = false;
                    BtSalva.IsEnabled = true;
                    SetButtonState(true, false, false, false);
                    break;
                //Hardware Radio
                case ClsApplication.EnumTipoConnessione.RADIO_WLINK:
                    GridCodice.Visibility = Visibility.Hidden;
                    BtConnection.IsEnabled = false;
                    BtSalva.IsEnabled = true;
                    SetButtonState(false, true, false, false);
                    break;
                //TCP_IP
                case ClsApplication.EnumTipoConnessione.TCP_IP:
                    GridCodice.Visibility = Visibility.Visible;
                    BtConnection.IsEnabled = true;
                    BtSalva.IsEnabled = false;
                    SetButtonState(false, false, true, false);
                    // TCP/IP starts from a default address and port, which the scanner or the user
                    // can overwrite.
                    TxtHostname.Text = "192.168.99.1";
                    TxtPort.Text = "1000";
                    break;
                //ZENLELIX_Cloud
                case ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD:
                    GridCodice.Visibility = Visibility.Visible;
                    BtConnection.IsEnabled = true;
                    BtSalva.IsEnabled = false;
                    SetButtonState(false, false, false, true);
                    break;
                default:
                    BtConnection.IsEnabled = false;
                    BtSalva.IsEnabled = true;
                    SetButtonState(true, false, false, false);
                    break;
            }
        }
        
        /// <summary>
        /// Also reached from Centrale_SystemDataRequestEvent with null arguments, so the arguments
        /// are not used.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            SalvaDati();
            ImpostazioniSalvate(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only the fields of the active connection type are read from the UI. The header
        /// assignments below still copy every stored field, including port and radio id from
        /// earlier sessions.
        /// </summary>
        private void SalvaDati()
        {
            ClsApplication.TipoConnessione.CodiceUtente = TxtCodiceUtente.Text;
            switch (ClsApplication.TipoConnessione.TipoConnessione) { 
                //Hardware Wired
                case ClsApplication.EnumTipoConnessione.WIRED:
                    ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.WIRED;
                    break;
                //Hardware Radio
                case ClsApplication.EnumTipoConnessione.RADIO_WLINK:
                    ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.RADIO_WLINK;
                    // If the check rejects the text, the box is reset to the default so that the
                    // conversion below reads a usable number.
                    if (!ClsApplication.CheckValueLimits(TxtIdRadio.Text, 512, 65535))
                    {
                        TxtIdRadio.Text = "6795";
                    }
                    ClsApplication.TipoConnessione.IdSistemaWlink = Convert.ToUInt16(TxtIdRadio.Text);
                    break;
                //TCP_IP
                case ClsApplication.EnumTipoConnessione.TCP_IP:
                    ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.TCP_IP;
                    ClsApplication.TipoConnessione.Hostname = TxtHostname.Text;
                    if (!ClsApplication.CheckValueLimits(TxtPort.Text, 512, 65535))
                    {
                        TxtPort.Text = "1000";
                    }
                    ClsApplication.TipoConnessione.Port = Convert.ToUInt16(TxtPort.Text);
                    break;
                case ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD:
                    ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD;
                    ClsApplication.TipoConnessione.UID = TxtUID.Text;
                    ClsApplication.TipoConnessione.UIDPassword = TxtPAssword.Text.Trim();
                    break;
            }

            // The header IP changes only when the stored hostname parses as an IP address;
            // otherwise the previous value stays.
            if (ClsApplication.IsIPAddress(ClsApplication.TipoConnessione.Hostname))
            {
                ClsApplication.Centrale.head.IpConnection = ClsApplication.GetIpValue(ClsApplication.TipoConnessione.Hostname);
            }

            ClsApplication.Centrale.head.ConnectionType = (byte)ClsApplication.TipoConnessione.TipoConnessione;
            ClsApplication.Centrale.head.PortConnection = ClsApplication.TipoConnessione.Port;
            ClsApplication.Centrale.head.RadioId = ClsApplication.TipoConnessione.IdSistemaWlink;
            // The password box is read for every connection type and adjusted to 26 characters
            // before being taken as ASCII bytes.
            ClsApplication.Centrale.head.CheckPassword = Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(TxtPAssword.Text, 26, true));
        }

        /// <summary>
        /// The user code is always sent; only TCP/IP and cloud need extra link data, and wired and
        /// radio use what Centrale already holds.
        /// </summary>
        private void ImpostaConnessione()
        {
            ClsApplication.Centrale.SetCode(ClsApplication.TipoConnessione.CodiceUtente);
            switch (ClsApplication.TipoConnessione.TipoConnessione) 
            { 
                case ClsApplication.EnumTipoConnessione.TCP_IP:
                    ClsApplication.Centrale.setIpConnectionData(ClsApplication.TipoConnessione.Hostname.Trim(), ClsApplication.TipoConnessione.Port);
                    break;
                case ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD:
                    ClsApplication.Centrale.setCloudConnectionData(ClsApplication.TipoConnessione.UID.Trim(), ClsApplication.TipoConnessione.UIDPassword.Trim());
                    break;
            }
        }

        /// <summary>
        /// Each flag shows or hides its mode label, and for every mode but wired also its settings
        /// grid. Any exception while doing so is swallowed.
        /// </summary>
        private void SetButtonState(bool Wired, bool Wlink, bool TCPIP, bool Cloud)
        {
            try
            {
                if (Wired)
                {
                    LbModeWired.Visibility = Visibility.Visible;
                }
                else
                {
                    LbModeWired.Visibility = Visibility.Hidden;
                }

                if (Wlink)
                {
                    LbModeRadio.Visibility = Visibility.Visible;
                    GridRadio.Visibility = Visibility.Visible;
                }
                else
                {
                    LbModeRadio.Visibility = Visibility.Hidden;
                    GridRadio.Visibility = Visibility.Hidden;
                }

                if (TCPIP)
                {
                    LbModeLan.Visibility = Visibility.Visible;
                    GridLan.Visibility = Visibility.Visible;
                }
                else
                {
                    LbModeLan.Visibility = Visibility.Hidden;
                    GridLan.Visibility = Visibility.Hidden;
                }

                if (Cloud)
                {
                    LbModeCloud.Visibility = Visibility.Visible;
                    GridCloud.Visibility = Visibility.Visible;
                }
                else
                {
                    LbModeCloud.Visibility = Visibility.Hidden;
                    GridCloud.Visibility = Visibility.Hidden;
                }

                WrapPanel.InvalidateVisual();
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Taking the control out of its parent Grid closes the page, which then raises Unloaded
        /// and detaches the Centrale handlers.
        /// </summary>
        private void BtIndietro_Click(object sender, RoutedEventArgs e)
        {
            ((Grid)this.Parent).Children.Remove(this);
        }

        #endregion

        #region "Gestione Eventi della centrale"

        /// <summary>
        /// A failed attempt disables Save, so settings that were not confirmed cannot be stored.
        /// </summary>
        private void Centrale_ErrorEvent(object sender, EventArgs e)
        {
            /// Necessario l'intervento della dispacher per sincronizzare la chiamata dalla classe della comunicazione con 
            /// il thread principale
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtSalva.IsEnabled = false;
            }));
            ErrorArgs ex = (ErrorArgs)e;
            ConnessioneFallita(this, e);
        } 

        /// <summary>
        /// A system-data request means the link works, so success is reported and the save path
        /// runs on the UI thread.
        /// </summary>
        private void Centrale_SystemDataRequestEvent(object sender, EventArgs e)
        {
            ConnessioneRiuscita(this, EventArgs.Empty);
            /// Necessario l'intervento della dispacher per sincronizzare la chiamata dalla classe della comunicazione con 
            /// il thread principale
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtSalva_Click(null, null);
            }));
        }

        /// <summary>
        /// A clock request from the unit is taken as proof of a working link and enables Save.
        /// </summary>
        private void Centrale_ClockRequestEvent(object? sender, EventArgs e)
        {
            /// Necessario l'intervento della dispacher per sincronizzare la chiamata dalla classe della comunicazione con 
            /// il thread principale
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtSalva.IsEnabled = true;
            }));
            ConnessioneRiuscita(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Settings must be saved before ImpostaConnessione because it reads them back from
        /// TipoConnessione. The result arrives later through the Centrale events, not from this
        /// call.
        /// </summary>
        private void BtConnection_Click(object sender, RoutedEventArgs e)
        {
            SalvaDati();
            ImpostaConnessione();
            ClsApplication.Centrale.AddCommand(1, null);
        }

        /// <summary>
        /// Order matters. The old timer is released first, the stale address file is deleted so it
        /// cannot be mistaken for a new result, and the marker file is written before the scanner
        /// starts.
        /// </summary>
        private void BtScanCentrali_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RilasciaTimerScanner(tmrScanner);
                if (File.Exists(Path.Combine(ClsApplication.ApplicationDocFilePath, "SystemAddress.zenlelix")))
                {
                    File.Delete(Path.Combine(ClsApplication.ApplicationDocFilePath, "SystemAddress.zenlelix"));
                }
                File.WriteAllText(Path.Combine(ClsApplication.ApplicationDocFilePath, "ScannerFromProgramming.zenlelix"), "0");
                prc.StartInfo.FileName = "ZenlelixScanner.exe";
                prc.Start();
                // Polls every 100 ms on a thread-pool thread until the result file appears or the
                // scanner exits. Each click replaces the previous timer.
                var timer = new System.Timers.Timer(100);
                timer.Elapsed += TmrCheckScanner_Elapsed;
                tmrScanner = timer;
                timer.Enabled = true;
            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile("CtlImpostaPrimaConnessione", "BtScanCentrali_Click", "-", ex.Message, false);
            }
        }

        /// <summary>
        /// HasExited is read before the file check, so a scanner that wrote its file and exited
        /// within one tick still has its result taken.
        /// </summary>
        private void TmrCheckScanner_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            bool scannerTerminato = prc.HasExited;
            if (File.Exists(Path.Combine(ClsApplication.ApplicationDocFilePath, "SystemAddress.zenlelix")))
            {
                var timer = (System.Timers.Timer)sender;
                timer.Enabled = false;
                try
                {
                    // The second and third lines of the address file become host and port. A read
                    // or index failure is caught below and logged.
                    string[] addressing = File.ReadAllLines(Path.Combine(ClsApplication.ApplicationDocFilePath, "SystemAddress.zenlelix"));
                    /// Necessario l'intervento della dispacher per sincronizzare la chiamata dalla classe della comunicazione con 
                    /// il thread principale
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        TxtHostname.Text = addressing[1];
                        TxtPort.Text = addressing[2];
                    }));
                }
                catch (Exception ex)
                {
                    ClsApplication.SaveLogsFile("MainWindow", "TmrCheckScanner_Elapsed", "-", ex.Message, false);
                }
                // The timer is released after a result whether or not the read succeeded, so a bad
                // file is not read again.
                RilasciaTimerScanner(timer);
            }
            else if (scannerTerminato)
            {
                RilasciaTimerScanner((System.Timers.Timer)sender);
            }
        }

        /// <summary>
        /// Under the lock the timer is unhooked and disposed. The field is cleared only if it still
        /// points to this timer, so a timer released late cannot null out a newer scan.
        /// </summary>
        private void RilasciaTimerScanner(System.Timers.Timer timer)
        {
            lock (lockScanner)
            {
                if (timer == null) return;
                timer.Elapsed -= TmrCheckScanner_Elapsed;
                timer.Dispose();
                if (tmrScanner == timer) tmrScanner = null;
            }
        }
    }
}
