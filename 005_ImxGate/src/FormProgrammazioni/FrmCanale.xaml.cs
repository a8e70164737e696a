/*
 * Shows and edits the programming of one alarm channel of the control panel, held in the shared
 * ClsApplication.Centrale.prog arrays and indexed by the zero-based channel number C.
 * Window_Loaded and ComboCanale_SelectionChanged fill the controls through
 * LoadDataFromProgramming, and SetForm then decides which tabs, time fields, C1/C2 groups and
 * add/insert buttons are shown. DatiCorretti checks the text fields in order and writes each
 * accepted value straight into the programming arrays, so it runs both on save and before moving
 * to another channel. The output and group pickers write their choice into the arrays at once.
 * Adding or inserting a radio detector opens FrmWlinkAuto, which reports the detected device back
 * through the AggiornamentoDati event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ImxGate.Cls;
using System.Windows.Threading;
using UsbPod;
using static UsbPod.ClsUsbPod;
using ImxGate.FormsUtils;
using static TorvaVo.Cls.ClsApplication;
using TorvaVo;
using TorvaVo.Cls;
using ClsApplication = ImxGate.Cls.ClsApplication;

namespace ImxGate.FormProgrammazioni
{
    public partial class FrmCanale
    {
        #region STATUS++++++++++++++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Stays false until Window_Loaded has filled the channel combo and the other controls. The
        /// SelectionChanged handlers return early while it is false, so the selection changes made
        /// during loading do not run validation or reload.
        /// </summary>
        bool FormLoaded;
        /// <summary>
        /// Zero-based channel index into every Prg* array. ComboCanale shows C + 1, and its
        /// SelectedIndex is kept equal to C.
        /// </summary>
        public int C; //CANALE
        /// <summary>
        /// Derived as C / 10, since each IPLUS unit takes ten consecutive channels. For example, C
        /// = 23 gives iplusIndex 2. For IPLUS channels, iplusIndex + 1 is shown as the address.
        /// </summary>
        ushort iplusIndex = 0;
        /// <summary>
        /// Derived as C % 10, the position of the channel within its block of ten. For example, C =
        /// 23 gives lineIndex 3.
        /// </summary>
        ushort lineIndex = 0;
        //SUPPORTO PER MEMORIZZAZIONE TEMPORANEA
        byte TempDeviceSelected;

        //------------------------------------------------------------------INIT
        public FrmCanale(int IndexLinea = 0)
        {
            // IndexLinea is zero-based and defaults to channel 0. The derived indices are only
            // computed when the window loads.
            InitializeComponent();
            C = IndexLinea;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The two derived indices must be set before LoadDataFromProgramming, which reads
            // iplusIndex for IPLUS channels.
            iplusIndex = (ushort)(C / 10);
            lineIndex = (ushort)(C % 10);
            // The data is loaded before the combo is refilled. FormLoaded is still false, so the
            // Clear and the SelectedIndex assignment below do not reach the channel-change logic.
            LoadDataFromProgramming();
            ComboCanale.Items.Clear();
            // The combo gets one entry per channel, shown one-based. With MaxCanali = 4 it lists
            // 1, 2, 3, 4, and index C matches entry C + 1.
            for (int a = 0; a < ClsApplication.Centrale.MaxCanali; a++)
            {
                ComboCanale.Items.Add(a + 1);
            }
            ComboCanale.SelectedIndex = C;
            // SetForm runs again here because ComboAttivazione_SelectionChanged was ignored during
            // loading.
            SetForm();
            FormLoaded = true;
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        //---------------------------------------------------------------LOAD DATA
        void LoadDataFromProgramming()
        {
            // Any exception, for example an index past the end of a Prg* array, is only logged.
            // The controls filled before the failing line keep their new values, and the rest keep
            // what they showed before.
            try
            {
                ComboCanale.SelectedIndex = C;
                // The stored device code is staged in TempDeviceSelected. It goes back to the
                // arrays only when DatiCorretti runs.
                TempDeviceSelected = ClsApplication.Centrale.prog.PrgCanaleDispositivo[C];
                // NOME
                TxtNomeCanale.Text = ClsApplication.GetChannelName(C).Replace("\0", "");
                // DISPOSITIVO
                TxtDispositivo.Text = ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]).ToString().Replace("_", " ");
                // INDIRIZZO
                TxtIndirizzo.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C]);
                // GRUPPI
                TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCanaleGruppi[C], false);
                // STATO
                ComboStato.SelectedIndex = (int)ClsApplication.Centrale.prog.PrgCanaleStato[C];
                // PIATTAFORMA
                ComboAttivazione.SelectedIndex = (int)ClsApplication.Centrale.prog.PrgCanaleAttivazione[C];
                // USCITE
                TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscita[C]);
                // TEMPO USCITA
                TxtTempoUscita.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleTempoUscita[C]);
                // TEMPO INGRESSO
                TxtTempoIngresso.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleTempoIngresso[C]);
                // Channels 0 to NumIplus * 10 - 1 belong to IPLUS units. With NumIplus = 2,
                // channels 0 to 19 are IPLUS, and channel 13 shows address 2 (iplusIndex 1 + 1).
                // The device and address text set above is replaced in both branches below.
                int maxIplus = ClsApplication.Centrale.head.NumIplus;
                // CHECK IPLUS PRESENTE
                if (C < (maxIplus * 10))
                {
                    TxtDispositivo.Text = ClsApplication.enumPeriferiche.IPLUS_HID.ToString().Replace("_", " ");
                    TxtIndirizzo.Text = Convert.ToString(iplusIndex + 1);
                    ImgPeriferica.Source = null;
                    // Loading an IPLUS channel also writes 0 into the stored device code, so the
                    // programming arrays change even if the dialog is cancelled.
                    ClsApplication.Centrale.prog.PrgCanaleDispositivo[C] = 0;
                    TempDeviceSelected = 0;
                }
                else
                {
                    // For other channels, the stored device code and address are shown as they
                    // are, and underscores in the enum name become spaces for display.
                    TxtDispositivo.Text = ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]).ToString().Replace("_", " ");
                    TxtIndirizzo.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C]);
                    // IMMAGINE DISPOSITIVO
                    ImgPeriferica.Source = ClsApplication.ImmaginePeriferica(ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]);
                }
                // AUTO ESCLUSIONE
                TxtAutoEsclusione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleAutoesclusione[C]);
                // INIBIZIONE ALLARMI
                TxtInibizione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleInibizione[C]);
                // SUPERVISIONE
                TxtSupervisione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleSupervisione[C]);
                // TIPO PORTA
                ComboTipoPorta.SelectedIndex = ClsApplication.Centrale.prog.PrgChannelPortType[C];
                // NUMERO IMPULSI
                TxtNumeroImpulsi.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleNumeroImpulsi[C]);
                // TEMPO INTEGRAZIONE IMPULSI
                TxtIntegrazioneImpulsi.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleIntegrazioneImpulsi[C]);
                // INGRSSO C1 NOME
                TxtC1Nome.Text = ClsApplication.GetChannelNameC1(C);
                // INGRSSO C1 GRUPPI
                TxtC1Gruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCanaleGruppiC1[C], false);
                // INGRSSO C2 NOME
                TxtC2Nome.Text = ClsApplication.GetChannelNameC2(C);
                // INGRSSO C2 GRUPPI
                TxtC2Gruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCanaleGruppiC2[C], false);
                // SETTING ATTRIBUTI CANALE
                // MESSAGGIO IN INGRESSO
                ChkAllarmeParziale.IsChecked = ClsApplication.Centrale.prog.PrgCanaleAllarmeParziale[C] == 1 ? true : false;
                // PrgCanaleAttributi is a bit field with one flag per bit, from 0x01 to 0x80.
                // DatiCorretti packs it with the same bit mapping, so load and save must be kept
                // in step.
                ChkMesaggioIngresso.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x01) != 0 ? true : false;
                ChkDisattivaRitardiParziale.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x02) != 0 ? true : false;
                ChkAllarmeSilenzioso.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x04) != 0 ? true : false;
                ChkEsclusioneInAccensione.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x08) != 0 ? true : false;
                ChkControlloTerminali.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x10) != 0 ? true : false;
                ChkNonMostrareApertura.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x20) != 0 ? true : false;
                ChkNoEsclusioneTimer.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x40) != 0 ? true : false;
                ChkAutoripristinoEsclusione.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x80) != 0 ? true : false;
                // ATTRIBUTI EXT
                ChkAntimaskGruppiAttivi.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] & 0x01) != 0 ? true : false;
                // Only the five low bits of PrgCanaleAttributiExt (0x01 to 0x10) are mapped to
                // checkboxes. The three high bits are not shown here, and DatiCorretti writes them
                // as zero.
                ChkNoRitardiVibrazione.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] & 0x02) != 0 ? true : false;
                ChkCopiaProgrammazione.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] & 0x04) != 0 ? true : false;
                ChkRegistraSupervisione.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] & 0x08) != 0 ? true : false;
                ChkRegistraRipristino.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] & 0x10) != 0 ? true : false;
                //-----------------------------------------------------------
                // USCITE: ANTIMASK
                TxtUsciteTamperMask.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[C]);
                // USCITA PREALLARME
                TxtUscitePreallarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[C]);
                // USCITA CORTESIA
                TxtUsciteCortesia.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[C]);
                // USCITA PARZIALE
                TxtUsciteAllarmeParziale.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[C]);

                // SetForm must run after the combos and device fields are filled, because it reads
                // ComboAttivazione and the stored device code for channel C.
                SetForm();
            }
            catch (Exception ex)
            {
                // The error is written to the log file under the form and method names.
                ClsApplication.SaveLogsFile("FrmCanale", "LoadDataFromProgramming", "-", ex.Message, false);
            }
        }
        //----------------------------------------------------CONTROLLI GENERALI
        bool IsCanaleVuoto()
        {
            // Decides whether the channel has no device registered. This drives which of the add
            // and insert buttons is enabled.
            int maxIplus = ClsApplication.Centrale.head.NumIplus;

            // IPLUS channels are never reported as empty, whatever their stored values are.
            if (C < (maxIplus * 10))
                return false;

            // SE INDIRIZZO E DEVICECODE SONO 0 E' LIBERO
            if (ClsApplication.Centrale.prog.PrgCanaleDispositivo[C] != 0) return false;
            // The stored arrays are checked, not TempDeviceSelected. A device picked but not yet
            // committed by DatiCorretti does not change the result.
            if (ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C] != 0) return false;
            return true;
        }
        //-------------------------------------------------------------SET FORM
        void SetForm()
        {
            //ABILITA ALCUNI TAB SOLO SE NON E' ATTIVO EASY_MODE
            if (ClsApplication.EASY_MODE)
            {

                // In EASY_MODE the advanced tabs are collapsed, so they take no space in the tab
                // strip.
                TabFunzionamento.Visibility = Visibility.Collapsed;
                TabFlags.Visibility = Visibility.Collapsed;
                TabUscite.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Outside EASY_MODE all three tabs are shown again. This matters because SetForm
                // is called again each time a channel is loaded.
                TabFunzionamento.Visibility = Visibility.Visible;
                TabFlags.Visibility = Visibility.Visible;
                TabUscite.Visibility = Visibility.Visible;
            }
            // TEMPI USCITA E INGRESSO
            if (ComboAttivazione.SelectedIndex == 1 ||
                ComboAttivazione.SelectedIndex == 2 ||
                ComboAttivazione.SelectedIndex == 4)
            {
                // Entry and exit times are shown only for activation indices 1, 2 and 4. Hidden is
                // used rather than Collapsed, so the layout keeps their space.
                LbTempoIngresso.Visibility = Visibility.Visible;
                TxtTempoIngresso.Visibility = Visibility.Visible;
                LbUnitaDiMisura2.Visibility = Visibility.Visible;
                LbTempoUscita.Visibility = Visibility.Visible;
                TxtTempoUscita.Visibility = Visibility.Visible;
                LbUnitaDiMisura3.Visibility = Visibility.Visible;
            }
            else
            {
                LbTempoIngresso.Visibility = Visibility.Hidden;
                TxtTempoIngresso.Visibility = Visibility.Hidden;
                LbUnitaDiMisura2.Visibility = Visibility.Hidden;
                LbTempoUscita.Visibility = Visibility.Hidden;
                TxtTempoUscita.Visibility = Visibility.Hidden;
                LbUnitaDiMisura3.Visibility = Visibility.Hidden;
            }
            // PERIFERICHE DUALI
            switch ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C])
            {
                // These device codes show both extra contact groups, C1 and C2. The switch reads
                // the stored device code for C, not TempDeviceSelected. A device just picked in
                // the selector changes these groups only after DatiCorretti has committed it.
                case ClsApplication.enumPeriferiche.FULLDOOR:
                case ClsApplication.enumPeriferiche.VEGA_WLINK:
                case ClsApplication.enumPeriferiche.VEGA_DUAL_WLINK:
                case ClsApplication.enumPeriferiche.MICRODOOR:
                case ClsApplication.enumPeriferiche.MICRODOOR_SX:
                    {
                        GroupC1.Visibility = Visibility.Visible;
                        GroupC2.Visibility = Visibility.Visible;
                        break;
                    }
                default:
                    {
                        GroupC1.Visibility = Visibility.Collapsed;
                        GroupC2.Visibility = Visibility.Collapsed;
                        break;
                    }
            }
            // CONTROLLO CANALE
            if (IsCanaleVuoto())
            {
                // An empty channel can only get a new device through BtAdd. A channel that is in
                // use, or any IPLUS channel, enables BtInserisciSensore instead.
                BtAdd.IsEnabled = true;
                BtInserisciSensore.IsEnabled = false;
            }
            else
            {
                BtAdd.IsEnabled = false;
                BtInserisciSensore.IsEnabled = true;
            }
        }

        //---------------------------------------------------EVENTI FORM SUPPORTO
        void ComboCanale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early while loading. SelectedIndex -1 is skipped as well, because the combo
            // can have no selection, for example after Items.Clear.
            if (!FormLoaded) return;
            if (ComboCanale.SelectedIndex == -1) return;
            // The current channel's fields are validated and committed before switching channels.
            // If a field is wrong, the combo goes back to C and the form is not reloaded.
            if (!DatiCorretti())
            {
                // The handler is detached while the selection is restored. Otherwise setting
                // SelectedIndex back to C would re-enter this method and validate again.
                ComboCanale.SelectionChanged -= ComboCanale_SelectionChanged;
                ComboCanale.SelectedIndex = C;
                ComboCanale.SelectionChanged += ComboCanale_SelectionChanged;
                return;
            }
            // The derived indices are computed again for the new channel before loading, because
            // LoadDataFromProgramming reads iplusIndex.
            C = ComboCanale.SelectedIndex;
            iplusIndex = (ushort)(C / 10);
            lineIndex = (ushort)(C % 10);
            LoadDataFromProgramming();
        }

        /// <summary>
        /// Changing the activation mode only changes visibility, such as the entry and exit time
        /// fields. Nothing is written until DatiCorretti runs.
        /// </summary>
        void ComboAttivazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded) return;
            //CONTROLLI GENERALI DI PERIFERICA COLLEGATA E ATTIVAZIONE TEMPI SE NO CUMULO
            SetForm();
        }

        void BtSelezionaPeriferica_Click(object sender, RoutedEventArgs e)
        {
            FormsUtils.FrmSelezionePeriferica frm = new FormsUtils.FrmSelezionePeriferica();
            frm.ShowDialog();
            // On confirm, only TempDeviceSelected and the display are updated. The device code
            // goes into PrgCanaleDispositivo when DatiCorretti runs.
            if (frm.DialogResult == true)
            {
                TempDeviceSelected = (byte)frm.Periferica;
                TxtDispositivo.Text = frm.Periferica.ToString().Replace("_", " ");
                // IMMAGINE DISPOSITIVO
                ImgPeriferica.Source = ClsApplication.ImmaginePeriferica(TempDeviceSelected);
                SetForm();
            }
        }

        /// <summary>
        /// DatiCorretti has already written all fields into the arrays by the time DialogResult is
        /// set. The caller gets the result through the closed dialog.
        /// </summary>
        void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
        {
            // CONTROLLO DATI PRIMA DI SALVARE
            if (!DatiCorretti())
                return;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Cancelling only sets DialogResult to false. Values already written to the arrays stay
        /// there, such as the output and group picks or a channel committed when switching
        /// channels.
        /// </summary>
        void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Validates the form fields top to bottom and writes each accepted value into the arrays
        /// for channel C. It returns false at the first invalid field and shows a message. Fields
        /// checked before that point have already been stored.
        /// </summary>
        bool DatiCorretti()
        {
            //------------------------------------------------VALORI GENERALI
            if (C < (ClsApplication.Centrale.head.NumIplus * 10)) // IPLUS
            {
                // IPLUS channels store address 0 and device 0, whatever is typed in TxtIndirizzo.
                ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C] = 0;
                TempDeviceSelected = 0;
            }
            else
            {
                // The range 0 to 65535 matches the ushort that Convert.ToUInt16 produces.
                if (ClsApplication.CheckValueLimits(TxtIndirizzo.Text, 0, 65535))
                {
                    ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C] = Convert.ToUInt16(TxtIndirizzo.Text);
                }
                else
                {
                    ClsApplication.ShowMessage("Indirizzo non valido [1 - 65535]", false);
                    return false;
                }
            }
            // NOME CANALE
            if (ClsApplication.CheckStringLength(TxtNomeCanale.Text, 32, 1))
            {
                // The channel name must pass the length check for 32 and 1, and is passed through
                // AdjustStringLength with 32 before storing. The C1 and C2 contact names below use
                // 16.
                ClsApplication.SetChannelName(C, ClsApplication.AdjustStringLength(TxtNomeCanale.Text, 32, true));
            }
            else
            {
                ClsApplication.ShowMessage("Nome canale non valido", false);
                return false;
            }
            if (ClsApplication.CheckStringLength(TxtC1Nome.Text, 16, 1))
            {
                ClsApplication.SetChannelNameC1(C, ClsApplication.AdjustStringLength(TxtC1Nome.Text, 16, true));
            }
            else
            {
                ClsApplication.ShowMessage("Nome contatto C1 non valido", false);
                return false;
            }
            if (ClsApplication.CheckStringLength(TxtC2Nome.Text, 16, 1))
            {
                ClsApplication.SetChannelNameC2(C, ClsApplication.AdjustStringLength(TxtC2Nome.Text, 16, true));
            }
            else
            {
                ClsApplication.ShowMessage("Nome contatto C2 non valido", false);
                return false;
            }
            // DISPOSITIVO
            ClsApplication.Centrale.prog.PrgCanaleDispositivo[C] = TempDeviceSelected;
            // ATTIVAZIONE
            ClsApplication.Centrale.prog.PrgCanaleAttivazione[C] = (byte)ComboAttivazione.SelectedIndex;
            // T USCITA
            if (ClsApplication.CheckValueLimits(TxtTempoUscita.Text, 0, 255))
            {
                // The bounds 0 to 255 match the byte range of Convert.ToByte. The exit time and
                // the other byte fields below follow the same pattern.
                ClsApplication.Centrale.prog.PrgCanaleTempoUscita[C] = Convert.ToByte(TxtTempoUscita.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Tempo di uscita non valido", false);
                return false;
            }
            // T INGRESSO
            if (ClsApplication.CheckValueLimits(TxtTempoIngresso.Text, 0, 255))
            {
                ClsApplication.Centrale.prog.PrgCanaleTempoIngresso[C] = Convert.ToByte(TxtTempoIngresso.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Tempo di ingresso non valido", false);
                return false;
            }
            // STATO
            ClsApplication.Centrale.prog.PrgCanaleStato[C] = (byte)ComboStato.SelectedIndex;
            // AUTOESCLUSIONE
            if (ClsApplication.CheckValueLimits(TxtAutoEsclusione.Text, 0, 255))
            {
                ClsApplication.Centrale.prog.PrgCanaleAutoesclusione[C] = Convert.ToByte(TxtAutoEsclusione.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Valore autoesclusione non valido", false);
                return false;
            }
            // INIBIZIONE
            if (ClsApplication.CheckValueLimits(TxtInibizione.Text, 0, 65535))
            {
                // The inhibition value is a ushort, so it takes the range 0 to 65535.
                ClsApplication.Centrale.prog.PrgCanaleInibizione[C] = Convert.ToUInt16(TxtInibizione.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Tempo di inibizione allarme non valido", false);
                return false;
            }
            // NUM IMPULSI
            if (ClsApplication.CheckValueLimits(TxtNumeroImpulsi.Text, 0, 255))
            {
                ClsApplication.Centrale.prog.PrgCanaleNumeroImpulsi[C] = Convert.ToByte(TxtNumeroImpulsi.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Numero impulsi non valido", false);
                return false;
            }
            // TEMPO INTEGRAZIONE
            if (ClsApplication.CheckValueLimits(TxtIntegrazioneImpulsi.Text, 0, 255))
            {
                ClsApplication.Centrale.prog.PrgCanaleIntegrazioneImpulsi[C] = Convert.ToByte(TxtIntegrazioneImpulsi.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Tempo di integrazione impulsi non valido", false);
                return false;
            }
            // SUPERVISIONE
            if (ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 255))
            {
                ClsApplication.Centrale.prog.PrgCanaleSupervisione[C] = Convert.ToByte(TxtSupervisione.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Tempo di supervisione non valido", false);
                return false;
            }
            // TIPO PORTA
            ClsApplication.Centrale.prog.PrgChannelPortType[C] = (byte)ComboTipoPorta.SelectedIndex;
            //--------------------------------------------------SALVA ATTRIBUTI
            // MESSAGGIO
            byte CanaleAttributi = 0x00;
            // The eight checkboxes are packed into one byte. For example, if only
            // AllarmeSilenzioso and NonMostrareApertura are checked, the result is 0x04 | 0x20 =
            // 0x24. Comparing with true treats a null IsChecked as unchecked.
            CanaleAttributi |= ChkMesaggioIngresso.IsChecked == true ? (byte)0x01 : (byte)0x00;
            CanaleAttributi |= ChkDisattivaRitardiParziale.IsChecked == true ? (byte)0x02 : (byte)0x00;
            CanaleAttributi |= ChkAllarmeSilenzioso.IsChecked == true ? (byte)0x04 : (byte)0x00;
            CanaleAttributi |= ChkEsclusioneInAccensione.IsChecked == true ? (byte)0x08 : (byte)0x00;
            CanaleAttributi |= ChkControlloTerminali.IsChecked == true ? (byte)0x10 : (byte)0x00;
            CanaleAttributi |= ChkNonMostrareApertura.IsChecked == true ? (byte)0x20 : (byte)0x00;
            CanaleAttributi |= ChkNoEsclusioneTimer.IsChecked == true ? (byte)0x40 : (byte)0x00;
            CanaleAttributi |= ChkAutoripristinoEsclusione.IsChecked == true ? (byte)0x80 : (byte)0x00;
            ClsApplication.Centrale.prog.PrgCanaleAttributi[C] = CanaleAttributi;
            // The partial alarm flag is stored as a separate byte, 1 or 0. It is not a bit of the
            // attribute field.
            if (ChkAllarmeParziale.IsChecked == true)
                ClsApplication.Centrale.prog.PrgCanaleAllarmeParziale[C] = 1;
            else
                ClsApplication.Centrale.prog.PrgCanaleAllarmeParziale[C] = 0;
            // ATTRIBUTI EXT
            byte CanaleAttributiExt = 0x00;
            // Only bits 0x01 to 0x10 are set. The three high bits of PrgCanaleAttributiExt are
            // always written as zero here.
            CanaleAttributiExt |= ChkAntimaskGruppiAttivi.IsChecked == true ? (byte)0x01 : (byte)0x00;
            CanaleAttributiExt |= ChkNoRitardiVibrazione.IsChecked == true ? (byte)0x02 : (byte)0x00;
            CanaleAttributiExt |= ChkCopiaProgrammazione.IsChecked == true ? (byte)0x04 : (byte)0x00;
            CanaleAttributiExt |= ChkRegistraSupervisione.IsChecked == true ? (byte)0x08 : (byte)0x00;
            CanaleAttributiExt |= ChkRegistraRipristino.IsChecked == true ? (byte)0x10 : (byte)0x00;
            ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] = CanaleAttributiExt;
            return true;
        }

        /// <summary>
        /// The output picker starts from the channel's stored alarm outputs. On confirm, it writes
        /// the new value straight into the arrays, without waiting for save. The next four handlers
        /// do the same for the tamper/mask, pre-alarm, courtesy and partial outputs.
        /// </summary>
        void TxtUsciteAllarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FormsUtils.FrmSelezioneUscite frm = new FormsUtils.FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCanaleUscita[C]);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgCanaleUscita[C] = frm.Output;
                TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscita[C]);
            }
        }

        void TxtUsciteTamperMask_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FormsUtils.FrmSelezioneUscite frm = new FormsUtils.FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[C]);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[C] = frm.Output;
                TxtUsciteTamperMask.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[C]);
            }
        }

        void TxtUscitePreallarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FormsUtils.FrmSelezioneUscite frm = new FormsUtils.FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[C]);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[C] = frm.Output;
                TxtUscitePreallarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[C]);
            }
        }

        void TxtUsciteCortesia_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FormsUtils.FrmSelezioneUscite frm = new FormsUtils.FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[C]);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[C] = frm.Output;
                TxtUsciteCortesia.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[C]);
            }
        }

        void TxtUsciteAllarmeParziale_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FormsUtils.FrmSelezioneUscite frm = new FormsUtils.FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[C]);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[C] = frm.Output;
                TxtUsciteAllarmeParziale.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[C]);
            }
        }


        /// <summary>
        /// The group picker is opened with the stored group value. On confirm, it writes into
        /// PrgCanaleGruppi at once and refreshes the text from the picker's result.
        /// </summary>
        void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FormsUtils.FrmSelezioneGruppi frm = new FormsUtils.FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgCanaleGruppi[C]);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgCanaleGruppi[C] = frm.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi, false);
            }
        }
        #endregion++++++++++++++++++++++++++++++++++++++++++++++++++++++++

        #region GESTIONE PERIFERICHE
        #region PERIFERICHE ZENLELIX
        #region INSERISCI SENSORE RILEVATORI
        // INSERISCI SENSORE
        private void BtInserisciSensore_Click(object sender, RoutedEventArgs e)
        {
            // Copies the theme, Wlink site code, extender count and IPLUS count into
            // TorvaVo's static settings. This must run before FrmWlinkAuto is created.
            InitConfigPeriferiche();
            // IPLUS channels get no detector procedure, and the click does nothing.
            if (C < ClsApplication.Centrale.head.NumIplus * 10) return;

            // Only radio detectors, or a channel with no device code (0), go to the Wlink window.
            // Any other device gets a message instead. Passing false with the stored address
            // starts the window on the existing detector, while BtAdd passes true and address 0.
            if (ClsApplication.DetectorIsRadio(TempDeviceSelected) || TempDeviceSelected == 0)
            {
                List<ClsInfoCanale> lst = GetListInfoCanale();
                FrmWlinkAuto frmWlink = new FrmWlinkAuto(lst, C, false, ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C], UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
                // The handler is attached only while the modal window is open and is removed after
                // ShowDialog returns.
                frmWlink.AggiornamentoDati += FrmAuto_AggiornamentoDati;
                frmWlink.ShowDialog();
                frmWlink.AggiornamentoDati -= FrmAuto_AggiornamentoDati;
                return;
            }
            ClsApplication.ShowMessage("Procedura non disponibile per i rilevatori seriali", true);
        }


        // DALLA FINESTRA DI RILEVAZIONE PERIFERICHE MI RITORNANO I DATI DEL CANALE RILEVATO
        private void FrmAuto_AggiornamentoDati(object sender, EventArgs e)
        {
            // QUESTO SERVE PER ERRORE THREAD NON CONTROLLA
            Application.Current.Dispatcher.Invoke(new Action(() => // MODIFICHE SUL THREAD
            {
                // The window passes the detected channel as sender. Its Index is used to store
                // device and address, but the display is refreshed from channel C. If Index
                // differs from C, the form still shows C's own values.
                ClsInfoCanale m = (ClsInfoCanale)sender;
                if (m != null)
                {
                    ClsApplication.Centrale.prog.PrgCanaleDispositivo[m.Index] = m.DeviceType;
                    ClsApplication.Centrale.prog.PrgCanaleIndirizzo[m.Index] = m.Address;
                    // Copying the stored code back into TempDeviceSelected stops the next
                    // DatiCorretti from overwriting the detected device with the older staged
                    // value.
                    TempDeviceSelected = ClsApplication.Centrale.prog.PrgCanaleDispositivo[C];
                    TxtDispositivo.Text = ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]).ToString().Replace("_", " ");
                    TxtIndirizzo.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C]);
                    ImgPeriferica.Source = ClsApplication.ImmaginePeriferica(ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]);
                    // IsCanaleVuoto now sees the detected device and address, so after a
                    // successful detection BtInserisciSensore is enabled instead of BtAdd.
                    if (IsCanaleVuoto())
                    {
                        BtAdd.IsEnabled = true;
                        BtInserisciSensore.IsEnabled = false;
                    }
                    else
                    {
                        BtAdd.IsEnabled = false;
                        BtInserisciSensore.IsEnabled = true;
                    }
                }
            }));
        }
        // FUNZIONE INIZIALE PER PASSARE UNA SERIE DI CONFIGURAZIONI ALLA FINESTRA DI RICONOSCIMENTO PERIFERICHE
        private void InitConfigPeriferiche()
        {
            // The theme value is cast to TorvaVo's EnumThemeMode. The site code is copied both to
            // PrgWlinkSiteCode and to the connection's IdSistemaWlink.
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);
            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;
            TorvaVo.Cls.ClsApplication.NumIplus = ClsApplication.Centrale.head.NumIplus;

        }
        // FUNZIONE PER PASSARE UNA LISTA DI CANALI ALLA FINESTRA DI RICONOSCIMENTO PERIFERICHE
        private List<ClsInfoCanale> GetListInfoCanale()
        {
            // Builds one entry for every channel from 0 to MaxCanali - 1, not only channel C. Each
            // entry holds index, device code, address, name and Wlink detector state, so the
            // detection window gets a snapshot of the whole panel.
            List<ClsInfoCanale> lst = new List<ClsInfoCanale>();
            for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
            {
                ClsInfoCanale cic = new ClsInfoCanale();
                cic.Index = i;
                cic.DeviceType = ClsApplication.Centrale.prog.PrgCanaleDispositivo[i];
                cic.Address = ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i];
                cic.Name = ClsApplication.GetChannelName(i);
                cic.ProgrammingState = ClsApplication.Centrale.prog.StateWlinkDetectors[i];
                lst.Add(cic);
            }
            return lst;
        }
        #endregion
        #region INSERISCI MODIFICA
        /// <summary>
        /// Same flow as BtInserisciSensore_Click, but FrmWlinkAuto gets true and address 0, for a
        /// channel that has no device yet.
        /// </summary>
        private void BtAdd_Click(object sender, RoutedEventArgs e)
        {
            InitConfigPeriferiche();
            // As with insertion, IPLUS channels do nothing.
            if (C < ClsApplication.Centrale.head.NumIplus * 10) return;
            // SE LA PERIFERICA COLLEGATA E' UN RILEVATORE RADIO ALLORA ESEGUO LA FINESTRA PER
            // IL RICONOSCIMENTO PERIFERICHE
            if (ClsApplication.DetectorIsRadio(TempDeviceSelected) || TempDeviceSelected == 0)
            {
                List<ClsInfoCanale> lst = GetListInfoCanale();
                FrmWlinkAuto frmWlink = new FrmWlinkAuto(lst, C, true, 0, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
                frmWlink.AggiornamentoDati += FrmAuto_AggiornamentoDati;
                frmWlink.ShowDialog();
                frmWlink.AggiornamentoDati -= FrmAuto_AggiornamentoDati;
                return;
            }
            ClsApplication.ShowMessage("Procedura non disponibile per i rilevatori seriali", true);
        }
        #endregion
        #region REMOVE
        /// <summary>
        /// Clears the address in the arrays at once. The device code is only cleared in
        /// TempDeviceSelected and is written back by DatiCorretti.
        /// </summary>
        private void BtRemove_Click(object sender, RoutedEventArgs e)
        {
            TempDeviceSelected = 0;
            ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C] = 0;
            TxtDispositivo.Text = ClsApplication.enumPeriferiche.NON_REGISTRATO.ToString().Replace("_", " ");
            TxtIndirizzo.Text = "0";
            // IsCanaleVuoto reads the stored device code, so SetForm may still see the old device
            // and keep BtInserisciSensore enabled until the channel is saved.
            SetForm();
        }
        #endregion

        #endregion
        #endregion

    }
}
