/*
 * A WPF user control lets the user pick a control-unit type and a connection mode when connecting
 * for the first time. Each combo item's Tag is converted to a byte and cast to enumPeriferiche.
 * setView uses that value to show the unit's image and to show or hide the five mode buttons. A
 * mode click stores the selected unit type with SetTipoCentrale, writes the mode into the shared
 * ClsApplication.TipoConnessione, sets its Set flag and raises ConnessioneScelta for the host.
 */
using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;
using static ImxGate.Cls.ClsApplication;

namespace ImxGate.CtlVari
{
    /// <summary>
    /// Logica di interazione per CtlPrimaConnessione.xaml
    /// </summary>
    public partial class CtlPrimaConnessione : UserControl
    {
        /// <summary>
        /// Stays false until Loaded runs and is never reset, so selection changes raised earlier,
        /// for example while the XAML is being built, do not touch the image or the buttons.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// Starts as null! with no default handler, so the host must subscribe before any mode
        /// button can be clicked; otherwise the Invoke in the click handlers throws.
        /// </summary>
        public event EventHandler ConnessioneScelta = null!;

        public CtlPrimaConnessione()
        {
            InitializeComponent();
        }
        private void CtlConn_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is set before setView so that later SelectionChanged events are handled,
            // and setView here applies the initial selection once.
            FormLoaded = true;
            setView();
        }

        /// <summary>
        /// With nothing selected the method returns and the previously stored unit type is kept.
        /// Convert.ToByte throws if the Tag cannot be read as a number from 0 to 255.
        /// </summary>
        private void ImpostaTipoCentrale()
        {
            ComboBoxItem CbItem = (ComboBoxItem)ComboTipoCentrale.SelectedItem;
            if (CbItem == null) return;

            ClsApplication.SetTipoCentrale((enumPeriferiche)Convert.ToByte(CbItem.Tag));
        }
        /// <summary>
        /// Every mode handler uses the same order: unit type, then connection type, then Set, then
        /// the event, so a subscriber reading ClsApplication already sees both values.
        /// </summary>
        private void BtModeOffline_Click(object sender, RoutedEventArgs e)
        {
            ImpostaTipoCentrale();
            ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.OFFLINE;
            ClsApplication.TipoConnessione.Set = true;
            ConnessioneScelta.Invoke(this, EventArgs.Empty);
        }

        private void BtModeRadio_Click(object sender, RoutedEventArgs e)
        {
            ImpostaTipoCentrale();
            ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.RADIO_WLINK;
            ClsApplication.TipoConnessione.Set = true;
            ConnessioneScelta.Invoke(this, EventArgs.Empty);

        }

        private void BtModeLan_Click(object sender, RoutedEventArgs e)
        {
            ImpostaTipoCentrale();
            ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.TCP_IP;
            ClsApplication.TipoConnessione.Set = true;
            ConnessioneScelta.Invoke(this, EventArgs.Empty);

        }

        private void BtModeCloud_Click(object sender, RoutedEventArgs e)
        {
            ImpostaTipoCentrale();
            ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD;
            ClsApplication.TipoConnessione.Set = true;
            ConnessioneScelta.Invoke(this, EventArgs.Empty);

        }

        private void BtModeWired_Click(object sender, RoutedEventArgs e)
        {
            ImpostaTipoCentrale();
            ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.WIRED;
            ClsApplication.TipoConnessione.Set = true;
            ConnessioneScelta.Invoke(this, EventArgs.Empty);
        }

        private void ComboTipoCentrale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded) return;
            setView();
        }

        private void setView()
        {
            // The same null check as in ImpostaTipoCentrale, so with no selection the image and
            // the buttons keep their current state.
            ComboBoxItem CbItem = (ComboBoxItem)ComboTipoCentrale.SelectedItem;
            if (CbItem == null) return;

            ClsApplication.enumPeriferiche CentraleTipo = (enumPeriferiche)Convert.ToByte(CbItem.Tag);

            ImgCentrale.Source = ClsApplication.ImmagineCentrale((int)CentraleTipo);

            // Arguments are in the order Offline, Wired, Wlink, TCPIP, Cloud. For example, GATE_X1
            // passes true, false, true, false, true, which shows Offline, Radio and Cloud and
            // hides Wired and Lan. Any type not listed here falls to default and shows all five
            // buttons.
            switch (CentraleTipo)
            {
                case ClsApplication.enumPeriferiche.IMX:
                    SetButtonState(true, true, true, true, true);
                    break;
                case ClsApplication.enumPeriferiche.IMX_LITE:
                    SetButtonState(true, true, true, false, false);
                    break;
                case ClsApplication.enumPeriferiche.IMX_PRO:
                    SetButtonState(true, true, true, true, true);
                    break;
                case ClsApplication.enumPeriferiche.IMX_M:
                    SetButtonState(true, true, true, true, true);
                    break;
                case ClsApplication.enumPeriferiche.IMX_LITE_PLUS:
                    SetButtonState(true, true, false, false, false);
                    break;

                case ClsApplication.enumPeriferiche.IMX_LITE_PLUS_DISPLAY:
                    SetButtonState(true, true, false, false, false);
                    break;
                case ClsApplication.enumPeriferiche.IMX_4G_WIFI:
                    SetButtonState(true, true, true, true, true);
                    break;
                case ClsApplication.enumPeriferiche.GATE_X1:
                    SetButtonState(true, false, true, false, true);
                    break;
                case ClsApplication.enumPeriferiche.GATE_X2:
                    SetButtonState(true, false, true, true, true);
                    break;
                case ClsApplication.enumPeriferiche.GATE_X1_ML:
                    SetButtonState(true, false, true, false, true);
                    break;
                default:
                    SetButtonState(true, true, true, true, true);
                    break;
            }
        }

        /// <summary>
        /// Wlink drives BtModeRadio and TCPIP drives BtModeLan. Hidden, unlike Collapsed, keeps
        /// each button's space in the layout, so the remaining buttons in the WrapPanel do not
        /// move.
        /// </summary>
        private void SetButtonState(bool Offline, bool Wired, bool Wlink, bool TCPIP, bool Cloud)
        {
            try
            {
                if (!Offline)
                {
                    BtModeOffline.Visibility = Visibility.Hidden;
                }
                else
                {
                    BtModeOffline.Visibility = Visibility.Visible;
                }

                if (!Wired)
                {
                    BtModeWired.Visibility = Visibility.Hidden;
                }
                else
                {
                    BtModeWired.Visibility = Visibility.Visible;
                }

                if (!Wlink)
                {
                    BtModeRadio.Visibility = Visibility.Hidden;
                }
                else
                {
                    BtModeRadio.Visibility = Visibility.Visible;
                }

                if (!TCPIP)
                {
                    BtModeLan.Visibility = Visibility.Hidden;
                }
                else
                {
                    BtModeLan.Visibility = Visibility.Visible;
                }

                if (!Cloud)
                {
                    BtModeCloud.Visibility = Visibility.Hidden;
                }
                else
                {
                    BtModeCloud.Visibility = Visibility.Visible;
                }

                // Asks the panel to redraw after the visibility changes.
                WrapPanel.InvalidateVisual();
            }
            catch (Exception) { }
        }
    }
}
