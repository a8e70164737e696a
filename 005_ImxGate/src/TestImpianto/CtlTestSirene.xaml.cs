/*
 * A WPF panel for testing alarm sirens and outputs on the control unit held by
 * ClsApplication.Centrale. On load it subscribes to the unit's reply and error events, builds one
 * button per wired siren and per enabled wireless siren slot, and enables the wired test controls
 * only for a qualifying firmware and device type. The button handlers queue one-byte test commands
 * or a six-byte output snapshot through Centrale.AddCommand. Every reply event goes through
 * AggiornaDatiUI, which hides the progress indicator on the UI thread and shows a timed check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ImxGate.Cls;
using iMX;
using System.Windows.Threading;
using ImxGate.TestImpianto;
using iMX.CustomArgs;

namespace ImxGate.TestImpianto
{
    /// <summary>
    /// Logica di interazione per CtlTestSirene.xaml
    /// </summary>
    public partial class CtlTestSirene : UserControl
    {
        public CtlTestSirene()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Set after the first Loaded, so that a later Loaded, which WPF raises each time the
        /// control rejoins the visual tree, does not add a second set of siren buttons.
        /// </summary>
        private bool FormLoaded;

        /// <summary>
        /// Subscriptions made here are matched one-for-one in UserControl_Unloaded, so repeated
        /// load and unload cycles leave at most one handler per event.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.WlinkSirenTestCommandEvent += Centrale_WlinkSirenTestCommandEvent;
            ClsApplication.Centrale.RsSirenTestCommandEvent += Centrale_RsSirenTestCommandEvent;
            ClsApplication.Centrale.OutputStateCommandEvent += Centrale_OutputStateCommandEvent;
            ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;

            if (!FormLoaded) CaricaDatiCentrale();
            FormLoaded = true;

            byte versionePrincipale = ClsApplication.Centrale.head.VersionePrincipale;
            int versioniRevisioni = ClsApplication.Centrale.head.VersioneRevisioni;
            // The constants 11 and 11 match the "11.11" in the tooltip text. The wired panel and
            // buttons are enabled only when ClsApplication.IsFirmwareUpdated accepts the unit's
            // main version and revision against them and the device is classified as IMX.
            if (ClsApplication.IsFirmwareUpdated(versionePrincipale, versioniRevisioni, 11, 11) && ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) == ClsApplication.EnumTipoDevice.IMX)
            {
                this.BtRsOn.IsEnabled = true;
                this.BtRsOff.IsEnabled = true;
                this.BtRsOn.ToolTip = "";
                this.BtRsOff.ToolTip = "";
                this.PnlRs.IsEnabled = true;


            }
            else
            {
                this.BtRsOn.IsEnabled = false;
                this.BtRsOff.IsEnabled = false;
                this.BtRsOn.ToolTip = "Firmware centrale 11.11 richiesto";
                this.BtRsOff.ToolTip = "Firmware centrale 11.11 richiesto";
                this.PnlRs.IsEnabled = false;
            }
        }

        /// <summary>
        /// Detaches the handlers so the shared Centrale object no longer calls into this control
        /// after it leaves the tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.WlinkSirenTestCommandEvent -= Centrale_WlinkSirenTestCommandEvent;
            ClsApplication.Centrale.RsSirenTestCommandEvent -= Centrale_RsSirenTestCommandEvent;
            ClsApplication.Centrale.OutputStateCommandEvent -= Centrale_OutputStateCommandEvent;
            ClsApplication.Centrale.ErrorEvent -= Centrale_ErrorEvent;
           
        }

        /// <summary>
        /// Builds a 100x100 button for each siren, with a 48x48 image above a name label, and
        /// stores the siren's index in Tag.
        /// </summary>
        private void CaricaDatiCentrale()
        {
            // Wired sirens are numbered 0 to NumSirene-1 with no gaps, so with NumSirene = 3 the
            // buttons get the tags 0, 1 and 2 in PnlRs.
            for (int i = 0; i < ClsApplication.Centrale.head.NumSirene; i++)
            {
                Button btn = new Button();
                btn.Tag = i;
                btn.Height = 100;
                btn.Width = 100;
                btn.Margin = new Thickness(10);

                StackPanel stk = new StackPanel();
                Image img = new Image();
                img.Width = 48;
                img.Height = 48;

                Label lbl = new Label();
                lbl.Margin = new Thickness(2);
                lbl.Background = null;
                lbl.BorderBrush = null;
                // The NUL padding becomes spaces before the ends are trimmed.
                lbl.Content = ClsApplication.GetSirenName(i).Replace('\0', ' ').Trim();
                img.Source = ClsApplication.ImmagineSirena(2, i);

                stk.Orientation = Orientation.Vertical;
                stk.Children.Add(img);
                stk.Children.Add(lbl);

                btn.Content = stk;

                this.PnlRs.Children.Add(btn);
            }

            // Wireless slots are scanned up to MaxSireneWlink, and any slot whose type is
            // DISABILITATO is skipped. Tag holds the slot index rather than a running count, so
            // enabled slots 0 and 2 give the tags 0 and 2.
            for (int i = 0; i < ClsApplication.Centrale.MaxSireneWlink; i++)
            {
                if (ClsApplication.Centrale.prog.PrgWlinkSireneTipo[i] != (byte)ClsApplication.EnumWlinkTipi.DISABILITATO)
                {
                    Button btn = new Button();
                    btn.Tag = i;
                    btn.Height = 100;
                    btn.Width = 100;
                    btn.Margin = new Thickness(10);

                    StackPanel stk = new StackPanel();
                    Image img = new Image();
                    img.Width = 48;
                    img.Height = 48;

                    Label lbl = new Label();
                    lbl.Margin = new Thickness(2);
                    lbl.Background = null;
                    lbl.BorderBrush = null;
                    lbl.Content = ClsApplication.GetWlinkSirenName(i).Replace('\0', ' ').Trim();
                    // The icon is chosen from the slot's programmed peripheral type, not from its
                    // position.
                    img.Source = ClsApplication.ImmaginePeriferica(ClsApplication.Centrale.prog.PrgWlinkSireneTipo[i]);

                    stk.Orientation = Orientation.Vertical;
                    stk.Children.Add(img);
                    stk.Children.Add(lbl);

                    btn.Content = stk;

                    this.PnlRs_Copy.Children.Add(btn);
             
                }
            }
        }

        /// <summary>
        /// The cast requires the event to carry ErrorArgs, and any other EventArgs type throws
        /// InvalidCastException. The only reaction is to hide the progress indicator, on the UI
        /// thread.
        /// </summary>
        private void Centrale_ErrorEvent(object sender, EventArgs e)
        {
            ErrorArgs errorEventArgs = (ErrorArgs)e;
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsApplication.HideProgress();

            });
        }

        private void Centrale_RsSirenTestCommandEvent(object sender, EventArgs e)
        {
            AggiornaDatiUI();
        }

        private void Centrale_WlinkSirenTestCommandEvent(object sender, EventArgs e)
        {
            AggiornaDatiUI();
        }

        private void Centrale_OutputStateCommandEvent(object sender, EventArgs e)
        {
            AggiornaDatiUI();
        }

        /// <summary>
        /// Queues command 75 with a one-byte parameter. The wired buttons pass 1 and 0.
        /// </summary>
        private void InviaTestRs(byte val = 0)
        {
            byte[] cmdPar = new byte[1];
            cmdPar[0] = val;
            ClsApplication.Centrale.AddCommand(75, cmdPar);
        }

        /// <summary>
        /// Queues command 33 with a one-byte parameter. The wireless buttons pass 1 and 2, and the
        /// default is 2.
        /// </summary>
        private void InviaTestRadio(byte val = 2)
        {
            byte[] cmdPar = new byte[1];
            cmdPar[0] = val;
            ClsApplication.Centrale.AddCommand(33, cmdPar);
        }

        /// <summary>
        /// Records the requested state for one output in the shared temp.SystemCheck, then sends
        /// all six request bytes together. For outIndex 0 and true, data becomes [1, r2, r3, r4,
        /// r5, r6], where r2 to r6 are whatever was stored before.
        /// </summary>
        private void CambiaStatoUscite(byte outIndex, bool value)
        {
            byte val = 0;
            if (value) val = 1;

            // An outIndex outside 0–5 matches no branch, so the command resends the stored six
            // values unchanged.
            if (outIndex == 0) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest1 = val;
            if (outIndex == 1) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest2 = val;
            if (outIndex == 2) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest3 = val;
            if (outIndex == 3) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest4 = val;
            if (outIndex == 4) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest5 = val;
            if (outIndex == 5) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest6 = val;

            byte[] data = new byte[6];

            data[0] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest1;
            data[1] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest2;
            data[2] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest3;
            data[3] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest4;
            data[4] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest5;
            data[5] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest6;
            ClsApplication.Centrale.AddCommand(17, data);

        }


        /// <summary>
        /// All three reply events end here. Dispatcher.Invoke runs the UI calls synchronously on
        /// the WPF UI thread, because controls can only be touched there.
        /// </summary>
        private void AggiornaDatiUI()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsApplication.HideProgress();
                ClsApplication.ShowTimedCheck(0.5f);

            });
        }

        private void BtRsOn_Click(object sender, RoutedEventArgs e)
        {
            this.InviaTestRs(1);
        }

        private void BtRsOff_Click(object sender, RoutedEventArgs e)
        {
            this.InviaTestRs(0);
        }

        private void BtWlinkOn_Click(object sender, RoutedEventArgs e)
        {
            this.InviaTestRadio(1);
        }

        private void BtWlinkOff_Click(object sender, RoutedEventArgs e)
        {
            this.InviaTestRadio(2);
        }

        /// <summary>
        /// Only output 1 has buttons here. They pass index 0, which maps to OutStateRequest1.
        /// </summary>
        private void BtOut1Off_Click(object sender, RoutedEventArgs e)
        {
            this.CambiaStatoUscite(0, false);
        }

        private void BtOut1On_Click(object sender, RoutedEventArgs e)
        {
            this.CambiaStatoUscite(0, true);

        }

    }
}
