/*
 * Lists nearby Wi-Fi access points and returns the one the user picks. On load it awaits a scan
 * and binds the grid to ClsWifiScanner.AccessPointList, then starts a 10-second timer. The timer
 * handler stops the timer, rescans and, on the UI thread, rebinds the grid and restarts the timer
 * unless the window has closed. The button and a double-click both store the selected row in
 * ApSelezionato and close with DialogResult true only when a row was selected.
 */
using ImxGate.Cls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using static ImxGate.Cls.ClsWifiScanner;

namespace ImxGate.FormsUtils
{
    public partial class FrmScansioneWifi : Window
    {
        public AccessPoint? ApSelezionato { get; set; }
        public FrmScansioneWifi()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While enabled, Elapsed fires on a thread-pool thread every 10000 ms.
        /// </summary>
        private System.Timers.Timer TmrPoll = new System.Timers.Timer(10000);

        /// <summary>
        /// Set on the UI thread when the window closes, after which the timer is disposed.
        /// </summary>
        private bool FinestraChiusa;

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await ClsWifiScanner.Scan();
            GridReti.DataContext = ClsWifiScanner.AccessPointList;
            GridReti.ItemsSource = ClsWifiScanner.AccessPointList;
            GridReti.Items.Refresh();
            // The window can close while the first scan is awaited; in that case the timer is
            // never started.
            if (FinestraChiusa)
            {
                return;
            }
            TmrPoll.Elapsed += new System.Timers.ElapsedEventHandler(TmrPoll_Elapsed);
            TmrPoll.Enabled = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            FinestraChiusa = true;
            TmrPoll.Enabled = false;
            TmrPoll.Elapsed -= TmrPoll_Elapsed;
            TmrPoll.Dispose();
            GC.Collect();
        }

        private async void TmrPoll_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped for the length of each scan so scans never overlap; it is restarted only
            // from the dispatcher block below.
            TmrPoll.Enabled = false;
            await ClsWifiScanner.Scan();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                GridReti.ItemsSource = ClsWifiScanner.AccessPointList;
                GridReti.Items.Refresh();
                if (!FinestraChiusa)
                {
                    TmrPoll.Enabled = true;
                }
            }));
        }

        private void BtSelezione_Click(object sender, RoutedEventArgs e)
        {
            ApSelezionato = (AccessPoint)GridReti.SelectedItem;
            if (ApSelezionato == null)
            {
                DialogResult = false;
            }
            else
            {
                DialogResult = true;
            }
            Close();
            GC.Collect();
        }

        private void GridReti_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ApSelezionato = (AccessPoint)GridReti.SelectedItem;
            if (ApSelezionato == null)
            {
                DialogResult = false;
            }
            else
            {
                DialogResult = true;
            }
            Close();
            GC.Collect();
        }
    }
}
