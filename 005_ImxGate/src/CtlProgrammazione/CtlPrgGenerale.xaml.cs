/*
 * Shows and edits the general programming of the central unit held in ClsApplication.Centrale
 * (system name, installer name, language, Wlink site code), plus a read-only summary of the
 * hardware it reports: terminal and siren counts, modules and RF slots. On Loaded it subscribes to
 * two Centrale events, fills the combos and fields, and may open a warning form whose
 * LeggiProgrammazione event stamps head.TimeStamp and starts a programming download over the
 * current connection type. When those Centrale events fire, the loaders run again, and Unloaded
 * removes the subscriptions. DatiCorretti validates the edited fields and writes them back into
 * Centrale.prog. The loaders run their work through the UI dispatcher and log exceptions instead
 * of throwing them.
 */
using ImxGate.Cls;
using ImxGate.FormsUtils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgGenerale.xaml
    /// </summary>
    public partial class CtlPrgGenerale : UserControl
    {
        /// <summary>
        /// Becomes true only at the end of Loaded. Until then, selection changes raised while the
        /// loaders fill ComboTipoCentrale only refresh the image: they do not overwrite
        /// head.IdDispositivo or raise CentraleCambiata.
        /// </summary>
        bool formLoaded = false;
        /// <summary>
        /// A single warning form is created together with the control and reused. Its
        /// LeggiProgrammazione handler is attached when Loaded offers the form and detaches itself
        /// when it runs.
        /// </summary>
        FrmAvvisoProgrammazioneNuova frmWarningProgrammazione = new FrmAvvisoProgrammazioneNuova();

        /// <summary>
        /// Raised only after load, on an OFFLINE connection, when the user picks another central
        /// type in ComboTipoCentrale.
        /// </summary>
        public event EventHandler CentraleCambiata;

        #region Metodi

        public CtlPrgGenerale()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: SetComboBoxWlink must fill the Wlink items before
        /// CaricaDatiProgrammazione selects one of them by index.
        /// </summary>
        private void CtlProgGenerale_Loaded(object sender, RoutedEventArgs e)
        {
            ClsLiveHelp.AddHelpEventMouseUp(this);

            // Paired with the removals in Unloaded. Incoming programming or system data triggers a
            // reload of the displayed values.
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ClsApplication.Centrale.SystemDataRequestEvent += Centrale_SystemDataRequestEvent;

            SetForm();
            SetComboBoxWlink();
            CaricaDatiUI();
            CaricaDatiProgrammazione();

            formLoaded = true;

            // The warning is offered only when the unit has no timestamp or still has default
            // settings, and only on TCP_IP, ZENLELIX_CLOUD or RADIO_WLINK.
            if (ClsApplication.Centrale.head.TimeStamp == 0 || ClsApplication.ProgrammazioneDefault())
            {
                if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.TCP_IP ||
                    ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD ||
                    ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK)
                {
                    // The handler removes itself when it runs, so each Show is answered by at most
                    // one download request.
                    frmWarningProgrammazione.LeggiProgrammazione += FrmWarningProgrammazione_LeggiProgrammazione;
                    frmWarningProgrammazione.Show();
                }
            }
        }

        private void FrmWarningProgrammazione_LeggiProgrammazione(object sender, EventArgs e)
        {
            frmWarningProgrammazione.LeggiProgrammazione -= FrmWarningProgrammazione_LeggiProgrammazione;

            // Packs today's date with the day in bits 0-7, the month in bits 8-15 and the year
            // minus 2000 from bit 16 up. For example, day 9, month 7 and year offset 25 give 9 +
            // 1792 + 1638400 = 1640201. Being nonzero, this value no longer meets the TimeStamp ==
            // 0 test in Loaded.
            ClsApplication.Centrale.head.TimeStamp = (uint)((DateTime.Today.Day) | (DateTime.Today.Month << 8) | ((DateTime.Today.Year - 2000) << 16));

            // When TipoConnessione.Set is false, nothing is requested and only the timestamp
            // changes.
            if (ClsApplication.TipoConnessione.Set)
            {
                if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK)
                {
                    ClsApplication.ShowProgress("Download programmazione", "0%");
                    ClsApplication.Centrale.usbPod.numTxStream = 0;
                    // Over Wlink, the read goes through the USB pod and is addressed to the
                    // control panel as a central unit on the configured Wlink system id.
                    ClsApplication.Centrale.usbPod.LetturaProgrammazioneWlink(ClsApplication.TipoConnessione.IdSistemaWlink, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, UsbPod.ClsUsbPod.UsbPodDeviceType.CENTRAL_UNIT);
                }
                else if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.TCP_IP ||
                         ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD)
                {
                    ClsApplication.ShowProgress("Download programmazione", "0%");
                    // Over TCP/IP and cloud, the read is queued as a command through
                    // Centrale.AddCommand with a one-byte parameter, not sent directly.
                    byte[] param = { 1 };
                    ClsApplication.Centrale.AddCommand((byte)ClsZenlelixFunctions.EZenlelixFunction.CSIFUNC_PROG_READ, param);
                }
                else if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.WIRED)
                {
                    // Over a wired link, only the user code is sent through the USB pod, and no
                    // progress window is opened on this path.
                    ClsApplication.Centrale.usbPod.InviaCodice(ClsApplication.TipoConnessione.CodiceUtente);
                }
            }
        }

        /// <summary>
        /// Detaching is required because the events belong to the shared Centrale object. Without
        /// it, Centrale would keep a reference to this control and keep running its loaders after
        /// it leaves the view.
        /// </summary>
        private void CtlProgGenerale_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
            ClsApplication.Centrale.SystemDataRequestEvent -= Centrale_SystemDataRequestEvent;

            ClsLiveHelp.RemoveHelpEventMouseUp(this);
        }

        /// <summary>
        /// Reloads both the hardware summary and the editable programming fields, so any unsaved
        /// edits in those fields are overwritten.
        /// </summary>
        public void ReloadData()
        {
            SetForm();
            CaricaDatiUI();
            CaricaDatiProgrammazione();
        }

        /// <summary>
        /// Skips CaricaDatiProgrammazione, so pending edits to names, language and Wlink code
        /// survive a change of central view.
        /// </summary>
        public void ReloadVistaCentrale()
        {
            SetForm();
            CaricaDatiUI();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the body synchronously on the UI thread. The device search button
        /// is hidden only for the GATE device type.
        /// </summary>
        void SetForm()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) == ClsApplication.EnumTipoDevice.GATE)
                {
                    BtRicercaPeriferiche.Visibility = Visibility.Collapsed;
                }
                else
                {
                    BtRicercaPeriferiche.Visibility = Visibility.Visible;
                }
            });
        }

        /// <summary>
        /// Item i shows WlinkLetter[i] followed by WlinkCodes[i]. Keeping the combo index aligned
        /// with WlinkCodes lets DatiCorretti map SelectedIndex straight back to a code. This runs
        /// without the dispatcher and is called from Loaded.
        /// </summary>
        void SetComboBoxWlink()
        {
            ComboIdWlink.Items.Clear();

            for (int i = 0; i < ClsApplication.WlinkCodes.Length; i++)
            {
                ComboBoxItem item = new()
                {
                    Content = new Label { Content = ClsApplication.WlinkLetter[i] + System.Convert.ToString(ClsApplication.WlinkCodes[i]) },
                };
                ComboIdWlink.Items.Add(item);
            }
        }

        void CaricaDatiProgrammazione()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Removes NUL padding from the fixed-length byte fields so that only the text
                    // reaches the box.
                    TxtNomeSistema.Text = iMX.Utils.BytesToString(ClsApplication.Centrale.prog.PrgNomeSistema).Trim().Replace("\0", "");
                    TxtNomeInstallatore.Text = iMX.Utils.BytesToString(ClsApplication.Centrale.prog.PrgNomeInstallatore).Trim().Replace("\0", "");
                    // Language value and combo index share the same numbering; DatiCorretti writes
                    // SelectedIndex back as the byte value.
                    ComboLingua.SelectedIndex = (int)ClsApplication.Centrale.prog.PrgLingua;
                    
                    // Looks for the stored site code in the known list. For example, a stored code
                    // of 1234 that is not in the list leaves index at -1, clears the selection and
                    // puts "1234" in the combo text. DatiCorretti then parses that text.
                    int index = -1;
                    for (int i = 0; i < ClsApplication.WlinkCodes.Length; i++)
                    {
                        if (ClsApplication.WlinkCodes[i] == ClsApplication.Centrale.prog.PrgWlinkSiteCode)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index != -1)
                    {
                        ComboIdWlink.SelectedIndex = index;
                    }
                    else
                    {
                        ComboIdWlink.SelectedIndex = -1;
                        ComboIdWlink.Text = System.Convert.ToString(ClsApplication.Centrale.prog.PrgWlinkSiteCode);
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the remaining assignments, leaving the later fields with
                    // their previous contents, and is only logged.
                    ClsApplication.SaveLogsFile("CtlPrgGenerale", "CaricaDatiProgrammazione", "-", ex.Message, false);
                }
            });
        }

        void CaricaDatiUI()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    int idCentrale = ClsApplication.Centrale.head.IdDispositivo;
                    // When the unit has not sent its id, tag 60 is shown and the combo is unlocked
                    // so the user can choose a type. An OFFLINE connection unlocks the combo in
                    // every case.
                    if (idCentrale == 0) // la centrale non ha inviato il codice
                    {
                        idCentrale = 60;
                        ComboTipoCentrale.IsEnabled = true;
                    }
                    else
                    {
                        ComboTipoCentrale.IsEnabled = false;
                    }

                    if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.OFFLINE)
                    {
                        ComboTipoCentrale.IsEnabled = true;
                    }

                    // Selecting an item here raises ComboTipoCentrale_SelectionChanged, which at
                    // least updates the central image.
                    SelectComboItemByTag(idCentrale);

                    TxtUID.Text = ClsApplication.GetUidString();
                    LbNumVision.Content = ClsApplication.GetNumTerminaliVision();
                    LbNumStarlight.Content = ClsApplication.GetNumTerminaliStarlight();
                    LbNumApeSmallreader.Content = ClsApplication.GetNumTerminaliProxy();
                    LbNumSirene.Content = ClsApplication.Centrale.head.NumSirene;
                    LbNumIplus.Content = ClsApplication.Centrale.head.NumIplus;
                    LbSlot1.Content = ClsApplication.GetRfPortSlot1();
                    LbSlot2.Content = ClsApplication.GetRfPortSlot2();
                    LbWifi.Content = ClsApplication.GetWifiPresente();
                    LbMulticonnect.Content = ClsApplication.GetMulticonnectPresente();
                    LbTelcom.Content = ClsApplication.GetTelcomPresente();
                    LbCanali.Content = ClsApplication.GetNumCanaliOccupati();
                    LbSireneWlink.Content = ClsApplication.GetNumSireneWlink();
                    LbTerminaliWlink.Content = ClsApplication.GetNumTerminaliWlink();
                    TxtVersioneFirmware.Text = ClsApplication.GetFwVersion();
                    LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(ClsApplication.Centrale.prog.PrgWlinkProtocol);

                    // tavolare
                    if (ClsApplication.Centrale.MaxTerminaliRS > 0)
                    {
                        CardVision.Visibility = Visibility.Visible;
                        CardStarlight.Visibility = Visibility.Visible;
                        CardProxy.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CardVision.Visibility = Visibility.Collapsed;
                        CardStarlight.Visibility = Visibility.Collapsed;
                        CardProxy.Visibility = Visibility.Collapsed;
                    }

                    // wlink
                    if (ClsApplication.Centrale.MaxTerminaliWlink > 0)
                    {
                        GridTerminaliWlink.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        GridTerminaliWlink.Visibility = Visibility.Collapsed;
                    }

                    // sirena
                    if (ClsApplication.Centrale.MaxSireneRS > 0)
                    {
                        CardSirene.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CardSirene.Visibility = Visibility.Collapsed;
                    }

                    // sirena WLINK
                    if (ClsApplication.Centrale.MaxSireneWlink > 0)
                    {
                        GridSireneWlink.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        GridSireneWlink.Visibility = Visibility.Collapsed;
                    }

                    // I+
                    if (ClsApplication.Centrale.MaxIplus > 0)
                    {
                        CardIPlus.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CardIPlus.Visibility = Visibility.Collapsed;
                    }

                    // ModuloMulticonnect
                    if (ClsApplication.Centrale.HaMulticonnect)
                    {
                        CardMulticonnect.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CardMulticonnect.Visibility = Visibility.Collapsed;
                    }

                    // ModuloTelco
                    if (ClsApplication.Centrale.HaTelcom)
                    {
                        CardTelcom.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CardTelcom.Visibility = Visibility.Collapsed;
                    }

                    // HaRFPortSlot1
                    if (ClsApplication.Centrale.HaRFPortSlot1)
                    {
                        CardSlot1.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CardSlot1.Visibility = Visibility.Collapsed;
                    }

                    // HaRFPortSlot2
                    if (ClsApplication.Centrale.HaRFPortSlot2)
                    {
                        CardSlot2.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CardSlot2.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    ClsApplication.SaveLogsFile("CtlPrgGenerale", "CaricaDatiUI", "-", ex.Message, false);
                }
            });
        }

        /// <summary>
        /// Selects the first item whose Tag converts to the given value. If no tag matches, the
        /// current selection is left as it is.
        /// </summary>
        void SelectComboItemByTag(int tag)
        {
            foreach (ComboBoxItem cmbItem in ComboTipoCentrale.Items)
            {
                if (System.Convert.ToInt32(cmbItem.Tag) == tag)
                {
                    cmbItem.IsSelected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Checks the fields in order and stops at the first invalid one with a message. Each valid
        /// field is written into Centrale.prog as soon as it passes, so a false result can still
        /// leave earlier fields updated.
        /// </summary>
        public bool DatiCorretti()
        {
            if (ClsApplication.CheckStringLength(TxtNomeSistema.Text, 48, 1))
            {
                // The name is checked against limits 48 and 1, adjusted to 48 characters and
                // encoded as ASCII. Encoding.ASCII replaces non-ASCII characters with '?'.
                ClsApplication.Centrale.prog.PrgNomeSistema = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(TxtNomeSistema.Text, 48, true));
            }
            else
            {
                ClsApplication.ShowMessage("Nome sistema non valido", true);
                return false;
            }
            if (ClsApplication.CheckStringLength(TxtNomeInstallatore.Text, 20, 1))
            {
                ClsApplication.Centrale.prog.PrgNomeInstallatore = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(TxtNomeInstallatore.Text, 20, true));
            }
            else
            {
                ClsApplication.ShowMessage("Nome installatore non valido", true);
                return false;
            }
            // With no language selected, the stored language value is kept unchanged.
            if (ComboLingua.SelectedIndex >= 0)
                ClsApplication.Centrale.prog.PrgLingua = (byte)ComboLingua.SelectedIndex;
            // A typed site code must pass CheckValueLimits with 1000 and 65535 before ToUInt16
            // converts it. A listed entry is taken from WlinkCodes by index.
            if (ComboIdWlink.SelectedIndex == -1)
            {
                if (ClsApplication.CheckValueLimits(ComboIdWlink.Text, 1000, 65535))
                {
                    ClsApplication.Centrale.prog.PrgWlinkSiteCode = System.Convert.ToUInt16(ComboIdWlink.Text);
                }
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
            {
                ClsApplication.Centrale.prog.PrgWlinkSiteCode = ClsApplication.WlinkCodes[ComboIdWlink.SelectedIndex];
            }
            return true;
        }

        #endregion

        #region Eventi

        /// <summary>
        /// New programming data refreshes both the hardware summary and the editable fields.
        /// </summary>
        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            CaricaDatiUI();
            CaricaDatiProgrammazione();
        }

        /// <summary>
        /// System data refreshes only the hardware summary and leaves the editable fields
        /// untouched.
        /// </summary>
        private void Centrale_SystemDataRequestEvent(object sender, EventArgs e)
        {
            CaricaDatiUI();
        }

        private void ComboTipoCentrale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem)ComboTipoCentrale.SelectedItem;
            if (item != null)
            {
                // The image follows every selection, including the ones made by
                // SelectComboItemByTag during loading.
                ImgCentrale.Source = ClsApplication.ImmagineCentrale(System.Convert.ToInt32(item.Tag));

                if (formLoaded)
                {
                    if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.OFFLINE)
                    {
                        // Offline, the chosen tag becomes the device id. CaricaDatiUI then shows
                        // or hides the cards for the new type, and CentraleCambiata tells the
                        // listeners.
                        ClsApplication.Centrale.head.IdDispositivo = System.Convert.ToByte(item.Tag);
                        CaricaDatiUI();
                        CentraleCambiata(this, EventArgs.Empty);
                    }
                }
            }
        }

        private void BtRicercaPeriferiche_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the GATE test made in SetForm. For other types, a device search command with
            // no parameters is queued and a progress window with an empty detail is shown.
            if (ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) != ClsApplication.EnumTipoDevice.GATE)
            {
                ClsApplication.ShowProgress("Ricerca periferiche in corso", "");
                ClsApplication.Centrale.AddCommand((byte)ClsZenlelixFunctions.EZenlelixFunction.CSIFUNC_FIND_DEVICE, null);
            }
        }

        #endregion
    }
}
