/*
 * Edits one alarm-panel channel, whose settings live in the shared per-channel arrays of
 * ClsApplication.Centrale.prog, indexed by C. Window_Loaded splits C into iplusIndex and
 * lineIndex, fills the channel combo and calls LoadDataFromProgramming to copy the stored values
 * into the controls. SetForm then enables or shows controls from the activation mode, the stored
 * device type and whether C falls in the first NumIplus * 10 channels. DatiCorretti validates the
 * typed fields and writes them back; it runs on Save and before switching channel. The output and
 * group pickers, the FrmWlinkAuto enrolment dialog and the USB pod FastSync events all write to
 * prog directly as soon as they return data.
 */
using FrmSelezioneGruppi = ImxGate.FormsUtils.FrmSelezioneGruppi;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ImxGate.Cls;
using ImxGate.FormsUtils;
using System.Windows.Controls.Primitives;
using TorvaVo.Cls;
using TorvaVo;
using UsbPod;
using iMX;
using ClsApplication = ImxGate.Cls.ClsApplication;

namespace ImxGate.FormProgrammazioni;
/// <summary>
/// Logica di interazione per FrmCanaleFull.xaml
/// </summary>
public partial class FrmCanaleFull : Window
{
    /// <summary>
    /// Guards the selection-change handlers, which WPF can raise while Window_Loaded is still
    /// filling combos. It becomes true only as the last step of loading.
    /// </summary>
    private bool FormLoaded = false;
    /// <summary>
    /// Zero-based channel index used for every Prg* per-channel array and equal to
    /// ComboCanale.SelectedIndex. Set from the constructor argument and changed by
    /// ComboCanale_SelectionChanged.
    /// </summary>
    public int C;
    /// <summary>
    /// Tens and units of C, e.g. C = 23 gives iplusIndex 2 and lineIndex 3. They are the two
    /// indexes into PrgIplusLineaTipo and give the shown address (iplusIndex + 1) for channels in
    /// the line block.
    /// </summary>
    private ushort iplusIndex, lineIndex;
    /// <summary>
    /// Device type chosen in the form but not yet committed. DatiCorretti copies it into
    /// PrgCanaleDispositivo[C]. It is forced to 0 for channels below NumIplus * 10.
    /// </summary>
    private byte TempDeviceSelected;

    /// <summary>
    /// Stores only the channel index; nothing is read from prog until Window_Loaded. The default 0
    /// opens the first channel.
    /// </summary>
    public FrmCanaleFull(int IndexLinea = 0)
    {
        InitializeComponent();
        C = IndexLinea;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Paired with RemoveHelpEventMouseUp in Window_Closing.
        ClsLiveHelp.AddHelpEventMouseUp(this);

        // Worked example: C = 7 gives iplusIndex 0 and lineIndex 7.
        iplusIndex = (ushort)(C / 10);
        lineIndex = (ushort)(C % 10);

        LoadDataFromProgramming();

        ComboCanale.Items.Clear();

        for (int n = 0; n < ClsApplication.Centrale.MaxCanali; n++)
        {
            // Items are shown 1-based, so position n displays n + 1 and SelectedIndex stays equal
            // to the channel index.
            ComboCanale.Items.Add(n + 1);
        }

        // FormLoaded is still false, so this selection does not trigger validation in
        // ComboCanale_SelectionChanged.
        ComboCanale.SelectedIndex = C;

        SetForm();

        // The handlers stay subscribed only while the window is open. They are removed in
        // Window_Closing and re-added by ReloadUsbPodData after a sync error.
        ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
        ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;

        FormLoaded = true;
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // The usbPod object is shared and outlives this window. Without unsubscribing, it would
        // keep calling handlers that update the controls of a closed window.
        ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
        ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;

        ClsLiveHelp.RemoveHelpEventMouseUp(this);
    }
    /// <summary>
    /// Copies every stored field of channel C into the controls and ends with SetForm. For channels
    /// in the line block it also writes 0 into PrgCanaleDispositivo[C]. An exception is logged, and
    /// the controls not yet reached keep whatever they showed before.
    /// </summary>
    private void LoadDataFromProgramming()
    {
        try
        {
            ComboCanale.SelectedIndex = C;

            // Starting from the stored device means that saving without picking a new device keeps
            // the stored one.
            TempDeviceSelected = ClsApplication.Centrale.prog.PrgCanaleDispositivo[C];
            // Stored names are fixed-length and NUL-padded. The padding is removed before display.
            TxtNomeCanale.Text = ClsApplication.GetChannelName(C).Replace("\0", "");

            int MaxIPlusLine = ClsApplication.Centrale.head.NumIplus;

            // Channels below NumIplus * 10 belong to the line block. With NumIplus = 2, channels
            // 0–19 take this branch, and C = 13 shows address 2 (iplusIndex 1 + 1) with the line
            // type from PrgIplusLineaTipo[1, 3].
            if (C < MaxIPlusLine * 10)
            {
                TxtDispositivo.Text = ClsApplication.enumPeriferiche.IPLUS_HID.ToString().Replace("_", " ");
                TxtIndirizzo.Text = Convert.ToString(iplusIndex + 1);
                ImgPeriferica.Source = null;
                ComboTipoLineaIplus.SelectedIndex = ClsApplication.Centrale.prog.PrgIplusLineaTipo[iplusIndex, lineIndex];
                // Written straight into prog, so a channel in the line block never keeps a device
                // type, even if the user cancels.
                ClsApplication.Centrale.prog.PrgCanaleDispositivo[C] = 0;
                TempDeviceSelected = 0;
            }
            else
            {
                // The stored byte is cast to enumPeriferiche and its name is shown with spaces in
                // place of underscores; the same conversion is used after FastSync and enrolment.
                TxtDispositivo.Text = ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]).ToString().Replace("_", " ");
                TxtIndirizzo.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C]);
                ImgPeriferica.Source = ClsApplication.ImmaginePeriferica(ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]);
            }


            TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCanaleGruppi[C], false);

            // The combo indexes are the stored byte values, so the XAML item order must match the
            // stored codes.
            ComboStato.SelectedIndex = ClsApplication.Centrale.prog.PrgCanaleStato[C];
            ComboAttivazione.SelectedIndex = ClsApplication.Centrale.prog.PrgCanaleAttivazione[C];

            TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscita[C]);
            TxtTempoUscita.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleTempoUscita[C]);
            TxtTempoIngresso.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleTempoIngresso[C]);
            TxtAutoEsclusione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleAutoesclusione[C]);
            TxtInibizione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleInibizione[C]);
            TxtSupervisione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleSupervisione[C]);
            ComboTipoPorta.SelectedIndex = ClsApplication.Centrale.prog.PrgChannelPortType[C];
            TxtNumeroImpulsi.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleNumeroImpulsi[C]);
            TxtIntegrazioneImpulsi.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleIntegrazioneImpulsi[C]);

            TxtC1Nome.Text = ClsApplication.GetChannelNameC1(C);
            TxtC1Gruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCanaleGruppiC1[C], false);
            TxtC2Nome.Text = ClsApplication.GetChannelNameC2(C);
            TxtC2Gruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCanaleGruppiC2[C], false);

            // Only the value 1 checks this box. DatiCorretti writes back 0 or 1.
            ChkAllarmeParziale.IsChecked = ClsApplication.Centrale.prog.PrgCanaleAllarmeParziale[C] == 1;
            // Each box maps to one bit of PrgCanaleAttributi, 0x01 through 0x80. DatiCorretti
            // rebuilds the byte with the same masks, so the two lists must stay in step. Example:
            // stored 0x05 checks ChkMesaggioIngresso and ChkAllarmeSilenzioso.
            ChkMesaggioIngresso.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x01) != 0;
            ChkDisattivaRitardiParziale.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x02) != 0;
            ChkAllarmeSilenzioso.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x04) != 0;
            ChkEsclusioneInAccensione.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x08) != 0;
            ChkControlloTerminali.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x10) != 0;
            ChkNonMostrareApertura.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x20) != 0;
            ChkNoEsclusioneTimer.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x40) != 0;
            ChkAutoripristinoEsclusione.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributi[C] & 0x80) != 0;
            // Only bits 0x01–0x10 of PrgCanaleAttributiExt have boxes. DatiCorretti starts that
            // byte from 0, so saving clears any higher bits.
            ChkAntimaskGruppiAttivi.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] & 0x01) != 0;
            ChkNoRitardiVibrazione.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] & 0x02) != 0;
            ChkCopiaProgrammazione.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] & 0x04) != 0;
            ChkRegistraSupervisione.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] & 0x08) != 0;
            ChkRegistraRipristino.IsChecked = (ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] & 0x10) != 0;

            TxtUsciteTamperMask.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[C]);
            TxtUscitePreallarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[C]);
            TxtUsciteCortesia.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[C]);
            TxtUsciteAllarmeParziale.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[C]);

            TxtRemWlinkAttivi.Text = ClsApplication.GetUsciteRemString(ClsApplication.Centrale.prog.PrgCanaleRemWlink[C]);

            // Runs after ComboAttivazione and the device fields are loaded, because SetForm
            // decides from them.
            SetForm();
        }
        catch (Exception ex)
        {
            // Errors are only logged here; no message is shown to the user.
            ClsApplication.SaveLogsFile("FrmCanale", "LoadDataFromProgramming", "-", ex.Message, false);
        }
    }

    /// <summary>
    /// True only for a channel outside the line block whose stored device type and address are both
    /// 0. It reads prog, not TempDeviceSelected, so a device picked but not yet saved does not
    /// count.
    /// </summary>
    private bool IsCanaleVuoto()
    {
        int MaxIPlusLine = ClsApplication.Centrale.head.NumIplus;

        if (C < MaxIPlusLine * 10) return false;

        if (ClsApplication.Centrale.prog.PrgCanaleDispositivo[C] != 0 || ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C] != 0) return false;
        else return true;
    }
    /// <summary>
    /// Sets control state without changing data. It uses the activation combo, the device stored in
    /// prog, the channel block and IsCanaleVuoto. It is called after loading, after picking a
    /// device, after removing a device and when the activation combo changes.
    /// </summary>
    private void SetForm()
    {
        // Activation indexes 1, 2 and 4 enable the entry and exit times. With any other index they
        // are only disabled, and DatiCorretti still validates and saves their text.
        if (ComboAttivazione.SelectedIndex == 1 ||
            ComboAttivazione.SelectedIndex == 2 ||
            ComboAttivazione.SelectedIndex == 4)
        {
            LbTempoIngresso.IsEnabled = true;
            TxtTempoIngresso.IsEnabled = true;
            LbUnitaDiMisura2.IsEnabled = true;
            LbTempoUscita.IsEnabled = true;
            TxtTempoUscita.IsEnabled = true;
            LbUnitaDiMisura3.IsEnabled = true;
            ChkDisattivaRitardiParziale.IsEnabled = true;
        }
        else
        {
            LbTempoIngresso.IsEnabled = false;
            TxtTempoIngresso.IsEnabled = false;
            LbUnitaDiMisura2.IsEnabled = false;
            LbTempoUscita.IsEnabled = false;
            TxtTempoUscita.IsEnabled = false;
            LbUnitaDiMisura3.IsEnabled = false;
            ChkDisattivaRitardiParziale.IsEnabled = false;
        }

        // Follows the stored device type, not TempDeviceSelected. After choosing a device in
        // BtSelezionaPeriferica_Click, the C1/C2 groups reflect the previously stored type until
        // the channel is saved and reloaded.
        switch ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C])
        {
            case ClsApplication.enumPeriferiche.VEGA_WLINK:
            case ClsApplication.enumPeriferiche.VEGA_DUAL_WLINK:
            case ClsApplication.enumPeriferiche.MICRODOOR:
            case ClsApplication.enumPeriferiche.MICRODOOR_SX:
            case ClsApplication.enumPeriferiche.FULLDOOR:
                // Only these listed device types show the extra contacts C1 and C2.
                GroupC1.Visibility = Visibility.Visible;
                GroupC2.Visibility = Visibility.Visible;
                break;
            default:
                GroupC1.Visibility = Visibility.Collapsed;
                GroupC2.Visibility = Visibility.Collapsed;
                break;
        }

        // Line-block channels show the line type combo and lock device selection and the detector
        // grid, because their device is fixed to 0.
        if (C < ClsApplication.Centrale.head.NumIplus * 10)
        {
            LbTipoLineaIplus.Visibility = Visibility.Visible;
            ComboTipoLineaIplus.Visibility = Visibility.Visible;
            BtSelezionaPeriferica.IsEnabled = false;
            GridDetector.IsEnabled = false;
        }
        else
        {
            LbTipoLineaIplus.Visibility = Visibility.Collapsed;
            ComboTipoLineaIplus.Visibility = Visibility.Collapsed;
            BtSelezionaPeriferica.IsEnabled = true;
            GridDetector.IsEnabled = true;
        }

        // Exactly one of the two buttons is enabled: Add for an empty channel, Insert for one that
        // already has a device or address.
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
    /// <summary>
    /// Moving to another channel first commits the current one through DatiCorretti. If validation
    /// fails, the user stays on the current channel.
    /// </summary>
    private void ComboCanale_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!FormLoaded) return;
        if (ComboCanale.SelectedIndex == -1) return;

        if (!DatiCorretti())
        {
            // The handler is detached while restoring the old selection. Otherwise setting
            // SelectedIndex would re-enter this method and validate again.
            ComboCanale.SelectionChanged -= ComboCanale_SelectionChanged;
            ComboCanale.SelectedIndex = C;
            ComboCanale.SelectionChanged += ComboCanale_SelectionChanged;
            return;
        }

        // The new index and its tens and units are set before loading, because
        // LoadDataFromProgramming reads C, iplusIndex and lineIndex.
        C = ComboCanale.SelectedIndex;
        iplusIndex = (ushort)(C / 10);
        lineIndex = (ushort)(C % 10);
        LoadDataFromProgramming();
    }
    private void ComboAttivazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!FormLoaded) return;

        SetForm();
    }

    /// <summary>
    /// Changes only TempDeviceSelected and the display. prog is updated when DatiCorretti runs on
    /// Save or on a channel switch.
    /// </summary>
    private void BtSelezionaPeriferica_Click(object sender, RoutedEventArgs e)
    {
        FrmSelezionePeriferica frm = new FrmSelezionePeriferica();
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            TempDeviceSelected = (byte)frm.Periferica;
            TxtDispositivo.Text = frm.Periferica.ToString().Replace("_", " ");
            ImgPeriferica.Source = ClsApplication.ImmaginePeriferica(TempDeviceSelected);
            SetForm();
        }
    }
    private void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
    {
        // DatiCorretti writes prog as it validates. A failure keeps the window open, with the
        // fields checked before the failing one already stored.
        if (!DatiCorretti()) return;

        DialogResult = true;

        this.Close();
    }
    /// <summary>
    /// Cancel closes without undoing values already written to prog by the pickers, FastSync,
    /// enrolment or earlier channel switches.
    /// </summary>
    private void BtAnnulla_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;

        this.Close();
    }
    /// <summary>
    /// Validates the fields in a fixed order and stores each one in prog as soon as it passes. The
    /// first invalid field shows a message and returns false, so the fields before it stay written.
    /// </summary>
    private bool DatiCorretti()
    {
        #region Dispositivo registrato

        int MaxIPlusLine = ClsApplication.Centrale.head.NumIplus;

        // Line-block channels get address 0 and device 0, whatever was typed.
        if (C < MaxIPlusLine * 10)
        {
            ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C] = 0;
            TempDeviceSelected = 0;
        }
        else
        {
            // The range 0–65535 matches the ushort stored in PrgCanaleIndirizzo.
            if (!ClsApplication.CheckValueLimits(TxtIndirizzo.Text, 0, 65535))
            {
                ClsApplication.ShowMessage("Indirizzo non valido [1 - 65535]", false);
                return false;
            }
            ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C] = Convert.ToUInt16(TxtIndirizzo.Text);
        }

        #endregion

        #region Nomi
        // The name must be 1–32 characters and is adjusted to 32 before storing. The contact names
        // C1 and C2 are checked the same way with 16, even when their groups are hidden.
        if (ClsApplication.CheckStringLength(TxtNomeCanale.Text, 32, 1))
        {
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
        #endregion

        #region Nuovo
        // TempDeviceSelected is committed only after the address and the names have passed.
        ClsApplication.Centrale.prog.PrgCanaleDispositivo[C] = TempDeviceSelected;
        ClsApplication.Centrale.prog.PrgCanaleAttivazione[C] = (byte)ComboAttivazione.SelectedIndex;

        // Each numeric field is range-checked against the width of its array: 0–255 for byte
        // fields, and 0–65535 for the inhibition time.
        if (ClsApplication.CheckValueLimits(TxtTempoUscita.Text, 0, 255))
        {
            ClsApplication.Centrale.prog.PrgCanaleTempoUscita[C] = Convert.ToByte(TxtTempoUscita.Text);
        }
        else
        {
            ClsApplication.ShowMessage("Tempo di uscita non valido", false);
            return false;
        }

        if (ClsApplication.CheckValueLimits(TxtTempoIngresso.Text, 0, 255))
        {
            ClsApplication.Centrale.prog.PrgCanaleTempoIngresso[C] = Convert.ToByte(TxtTempoIngresso.Text);
        }
        else
        {
            ClsApplication.ShowMessage("Tempo di ingresso non valido", false);
            return false;
        }

        if (ClsApplication.CheckValueLimits(TxtAutoEsclusione.Text, 0, 255))
        {
            ClsApplication.Centrale.prog.PrgCanaleAutoesclusione[C] = Convert.ToByte(TxtAutoEsclusione.Text);
        }
        else
        {
            ClsApplication.ShowMessage("Valore autoesclusione non valido", false);
            return false;
        }

        if (ClsApplication.CheckValueLimits(TxtInibizione.Text, 0, 65535))
        {
            ClsApplication.Centrale.prog.PrgCanaleInibizione[C] = Convert.ToUInt16(TxtInibizione.Text);
        }
        else
        {
            ClsApplication.ShowMessage("Tempo di inibizione allarme non valido", false);
            return false;
        }

        // Combo indexes are stored directly as the codes, mirroring how LoadDataFromProgramming
        // selects them.
        ClsApplication.Centrale.prog.PrgCanaleStato[C] = (byte)ComboStato.SelectedIndex;

        if (ClsApplication.CheckValueLimits(TxtNumeroImpulsi.Text, 0, 255))
        {
            ClsApplication.Centrale.prog.PrgCanaleNumeroImpulsi[C] = Convert.ToByte(TxtNumeroImpulsi.Text);
        }
        else
        {
            ClsApplication.ShowMessage("Numero impulsi non valido", false);
            return false;
        }

        if (ClsApplication.CheckValueLimits(TxtIntegrazioneImpulsi.Text, 0, 255))
        {
            ClsApplication.Centrale.prog.PrgCanaleIntegrazioneImpulsi[C] = Convert.ToByte(TxtIntegrazioneImpulsi.Text);
        }
        else
        {
            ClsApplication.ShowMessage("Tempo di integrazione impulsi non valido", false);
            return false;
        }

        if (ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 255))
        {
            ClsApplication.Centrale.prog.PrgCanaleSupervisione[C] = Convert.ToByte(TxtSupervisione.Text);
        }
        else
        {
            ClsApplication.ShowMessage("Tempo di supervisione non valido", false);
            return false;
        }

        ClsApplication.Centrale.prog.PrgChannelPortType[C] = (byte)ComboTipoPorta.SelectedIndex;

        // Attributi
        byte Attributi = 0;
        // Each bit is added at most once, so += behaves like OR. Example: message and silent alarm
        // give 0x01 + 0x04 = 0x05.
        if (ChkMesaggioIngresso.IsChecked == true) Attributi += 0x01;
        if (ChkDisattivaRitardiParziale.IsChecked == true) Attributi += 0x02;
        if (ChkAllarmeSilenzioso.IsChecked == true) Attributi += 0x04;
        if (ChkEsclusioneInAccensione.IsChecked == true) Attributi += 0x08;
        if (ChkControlloTerminali.IsChecked == true) Attributi += 0x10;
        if (ChkNonMostrareApertura.IsChecked == true) Attributi += 0x20;
        if (ChkNoEsclusioneTimer.IsChecked == true) Attributi += 0x40;
        if (ChkAutoripristinoEsclusione.IsChecked == true) Attributi += 0x80;
        ClsApplication.Centrale.prog.PrgCanaleAttributi[C] = Attributi;

        if (ChkAllarmeParziale.IsChecked == true) ClsApplication.Centrale.prog.PrgCanaleAllarmeParziale[C] = 1;
        else ClsApplication.Centrale.prog.PrgCanaleAllarmeParziale[C] = 0;

        // Rebuilt from zero with the same masks LoadDataFromProgramming reads, so unchecked boxes
        // clear their bits.
        byte AttributiFull = 0;
        if (ChkAntimaskGruppiAttivi.IsChecked == true) AttributiFull |= 0x01;
        if (ChkNoRitardiVibrazione.IsChecked == true) AttributiFull |= 0x02;
        if (ChkCopiaProgrammazione.IsChecked == true) AttributiFull |= 0x04;
        if (ChkRegistraSupervisione.IsChecked == true) AttributiFull |= 0x08;
        if (ChkRegistraRipristino.IsChecked == true) AttributiFull |= 0x10;
        ClsApplication.Centrale.prog.PrgCanaleAttributiExt[C] = AttributiFull;

        // The line type is stored only for line-block channels, at [iplusIndex, lineIndex].
        if (C < MaxIPlusLine * 10) ClsApplication.Centrale.prog.PrgIplusLineaTipo[iplusIndex, lineIndex] = (byte)ComboTipoLineaIplus.SelectedIndex;
        #endregion

        return true;
    }

    /// <summary>
    /// Each output picker starts from the stored mask and writes the result into prog at once when
    /// confirmed, bypassing DatiCorretti. Cancel leaves prog unchanged.
    /// </summary>
    private void TxtUsciteAllarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCanaleUscita[C]);
        frm.ShowDialog();
        if (frm.DialogResult == true)
        {
            ClsApplication.Centrale.prog.PrgCanaleUscita[C] = frm.Output;
            TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscita[C]);
        }
    }
    private void TxtUsciteTamperMask_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[C]);
        frm.ShowDialog();
        if (frm.DialogResult == true)
        {
            ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[C] = frm.Output;
            TxtUsciteTamperMask.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[C]);
        }
    }
    private void TxtUscitePreallarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[C]);
        frm.ShowDialog();
        if (frm.DialogResult == true)
        {
            ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[C] = frm.Output;
            TxtUscitePreallarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[C]);
        }
    }
    private void TxtUsciteCortesia_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[C]);
        frm.ShowDialog();
        if (frm.DialogResult == true)
        {
            ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[C] = frm.Output;
            TxtUsciteCortesia.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[C]);
        }
    }
    private void TxtUsciteAllarmeParziale_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[C]);
        frm.ShowDialog();
        if (frm.DialogResult == true)
        {
            ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[C] = frm.Output;
            TxtUsciteAllarmeParziale.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[C]);
        }
    }
    /// <summary>
    /// Channel groups, handled like the output pickers: they are written to prog immediately on OK.
    /// </summary>
    private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        FrmSelezioneGruppi frm = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgCanaleGruppi[C]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ClsApplication.Centrale.prog.PrgCanaleGruppi[C] = frm.Gruppi;
            TxtGruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi, false);
        }
    }
    /// <summary>
    /// The RemWlink mask uses its own picker and formatter but follows the same write-on-OK
    /// pattern.
    /// </summary>
    private void TxtRemWlinkAttivi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        FrmSelezioneUsciteRemWlink frm = new FrmSelezioneUsciteRemWlink(ClsApplication.Centrale.prog.PrgCanaleRemWlink[C]);
        frm.ShowDialog();
        if (frm.DialogResult == true)
        {
            ClsApplication.Centrale.prog.PrgCanaleRemWlink[C] = frm.Output;
            TxtRemWlinkAttivi.Text = ClsApplication.GetUsciteRemString(frm.Output);
        }
    }
    /// <summary>
    /// Group pickers for the contacts C1 and C2. They stay active even while SetForm hides those
    /// groups.
    /// </summary>
    private void TxtC1Gruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        FrmSelezioneGruppi frm = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgCanaleGruppiC1[C]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ClsApplication.Centrale.prog.PrgCanaleGruppiC1[C] = frm.Gruppi;
            TxtC1Gruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi, false);
        }
    }
    private void TxtC2Gruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        FrmSelezioneGruppi frm = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgCanaleGruppiC2[C]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ClsApplication.Centrale.prog.PrgCanaleGruppiC2[C] = frm.Gruppi;
            TxtC2Gruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi, false);
        }
    }

    /// <summary>
    /// Raised by usbPod, possibly off the UI thread, so all UI work goes through the dispatcher. A
    /// non-null sender carries the command data whose Error code is shown as its enum name, after
    /// which the handlers are resubscribed. A null sender shows a generic message only.
    /// </summary>
    private void UsbPod_FastSyncError(object sender, EventArgs e)
    {
        if (sender != null)
        {
            ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;

            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsUsbPod.EnumUsbPodError Err = (ClsUsbPod.EnumUsbPodError)data.Error;

                ClsApplication.HideProgress();
                ClsApplication.ShowMessage("Errore FastSync: " + Err.ToString(), false);
                ReloadUsbPodData();
            });
        }
        else
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsApplication.HideProgress();
                ClsApplication.ShowMessage("Errore UsbPod", false);
            });
        }
    }
    /// <summary>
    /// Stores the detector reported by FastSync into the open channel C. It writes the device type
    /// and address, plus a default group chosen by detector kind: INTERNO gives 1, ESTERNO gives 2,
    /// and anything else gives 4. prog is written on the event's thread, and the controls are
    /// refreshed through the dispatcher.
    /// </summary>
    private void UsbPod_FastSyncCompleted(object sender, EventArgs e)
    {
        if (sender != null)
        {
            ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;

            // The target is always the open channel; the writes are done only for a non-negative
            // index.
            int ChFree = C;

            if (ChFree > -1)
            {
                ClsApplication.Centrale.prog.PrgCanaleDispositivo[ChFree] = data.TipoPeriferica;
                ClsApplication.Centrale.prog.PrgCanaleIndirizzo[ChFree] = data.IdPeriferica;

                Utils.EnumTipologiaSensore TipologiaSensore = Utils.TipoDetector(data.TipoPeriferica);

                if (TipologiaSensore == Utils.EnumTipologiaSensore.INTERNO)
                {
                    ClsApplication.Centrale.prog.PrgCanaleGruppi[ChFree] = 1;
                }
                else if (TipologiaSensore == Utils.EnumTipologiaSensore.ESTERNO)
                {
                    ClsApplication.Centrale.prog.PrgCanaleGruppi[ChFree] = 2;
                }
                else
                {
                    ClsApplication.Centrale.prog.PrgCanaleGruppi[ChFree] = 4;
                }
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsApplication.HideProgress();

                // The message uses the stored channel name, not unsaved text in TxtNomeCanale.
                string ChName = ClsApplication.GetChannelName(ChFree);

                // TempDeviceSelected takes the synced device, so a later save keeps it instead of
                // the earlier choice.
                TempDeviceSelected = ClsApplication.Centrale.prog.PrgCanaleDispositivo[ChFree];
                TxtDispositivo.Text = ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]).ToString().Replace("_", " ");
                TxtIndirizzo.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C]);
                ImgPeriferica.Source = ClsApplication.ImmaginePeriferica(ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]);
                TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCanaleGruppi[C], false);

                ClsApplication.ShowMessage("FastSync completato: " + ChName, false);
            });
        }
    }

    /// <summary>
    /// For a channel outside the line block holding a radio detector or no device, opens
    /// FrmWlinkAuto on the stored address. For serial detectors it shows a message. For line-block
    /// channels it does nothing.
    /// </summary>
    private void BtInserisciSensore_Click(object sender, RoutedEventArgs e)
    {
        // TorvaVo's static settings are copied first so the enrolment dialog runs with this
        // panel's site code, limits and theme.
        InitConfigPeriferiche();

        if (C >= ClsApplication.Centrale.head.NumIplus * 10)
        {
            if (ClsApplication.DetectorIsRadio(TempDeviceSelected) || TempDeviceSelected == 0)
            {
                FrmWlinkAuto frmWlinkAuto = new FrmWlinkAuto(GetListInfoCanale(), C, false, ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C], ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
                // Subscribed only for the modal dialog's lifetime, so updates reach this window
                // only while it waits on ShowDialog.
                frmWlinkAuto.AggiornamentoDati += FrmAuto_AggiornamentoDati;
                frmWlinkAuto.ShowDialog();
                frmWlinkAuto.AggiornamentoDati -= FrmAuto_AggiornamentoDati;
            }
            else
            {
                ClsApplication.ShowMessage("Procedura non disponibile per i rilevatori seriali", true);
            }
        }
    }
    /// <summary>
    /// Same flow as BtInserisciSensore_Click, but it passes true and address 0 instead of false and
    /// the stored address.
    /// </summary>
    private void BtAdd_Click(object sender, RoutedEventArgs e)
    {
        InitConfigPeriferiche();

        if (C >= ClsApplication.Centrale.head.NumIplus * 10)
        {
            if (ClsApplication.DetectorIsRadio(TempDeviceSelected) || TempDeviceSelected == 0)
            {
                FrmWlinkAuto frmWlinkAuto = new FrmWlinkAuto(GetListInfoCanale(), C, true, 0, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
                frmWlinkAuto.AggiornamentoDati += FrmAuto_AggiornamentoDati;
                frmWlinkAuto.ShowDialog();
                frmWlinkAuto.AggiornamentoDati -= FrmAuto_AggiornamentoDati;
            }
            else
            {
                ClsApplication.ShowMessage("Procedura non disponibile per i rilevatori seriali", true);
            }
        }
    }
    /// <summary>
    /// Called by FrmWlinkAuto with a ClsInfoCanale as sender. It writes that entry's type and
    /// address at IC.Index, which may differ from C, then refreshes the controls from channel C and
    /// resets the Add and Insert buttons.
    /// </summary>
    private void FrmAuto_AggiornamentoDati(object sender, EventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            ClsInfoCanale IC = (ClsInfoCanale)sender;

            // A null sender is ignored, so prog and the controls stay unchanged.
            if (IC != null)
            {
                ClsApplication.Centrale.prog.PrgCanaleDispositivo[IC.Index] = IC.DeviceType;
                ClsApplication.Centrale.prog.PrgCanaleIndirizzo[IC.Index] = IC.Address;

                TempDeviceSelected = ClsApplication.Centrale.prog.PrgCanaleDispositivo[C];
                TxtDispositivo.Text = ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]).ToString().Replace("_", " ");
                TxtIndirizzo.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C]);
                ImgPeriferica.Source = ClsApplication.ImmaginePeriferica(ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]);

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
        });
    }
    /// <summary>
    /// Copies the theme, the site code (into two TorvaVo fields), the extender limit and NumIplus
    /// into TorvaVo's static ClsApplication. Both enrolment buttons call it before opening
    /// FrmWlinkAuto.
    /// </summary>
    private void InitConfigPeriferiche()
    {
        TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);

        TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
        TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
        TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;
        TorvaVo.Cls.ClsApplication.NumIplus = ClsApplication.Centrale.head.NumIplus;
    }
    /// <summary>
    /// Builds a fresh snapshot of every channel's device, address, name and programming state for
    /// FrmWlinkAuto. Later changes to prog are not reflected in the list.
    /// </summary>
    private List<ClsInfoCanale> GetListInfoCanale()
    {
        List<ClsInfoCanale> lSensori = new List<ClsInfoCanale>();

        for (int n = 0; n < ClsApplication.Centrale.MaxCanali; n++)
        {
            ClsInfoCanale c = new ClsInfoCanale();
            c.Index = n;
            c.DeviceType = ClsApplication.Centrale.prog.PrgCanaleDispositivo[n];
            c.Address = ClsApplication.Centrale.prog.PrgCanaleIndirizzo[n];
            c.Name = ClsApplication.GetChannelName(n);
            c.ProgrammingState = ClsApplication.Centrale.prog.StateWlinkDetectors[n];

            lSensori.Add(c);
        }

        return lSensori;
    }
    /// <summary>
    /// Zeroes the address in prog immediately but clears the device type only in TempDeviceSelected
    /// until DatiCorretti runs. SetForm reads the stored device, so Add becomes enabled only if
    /// that was already 0.
    /// </summary>
    private void BtRemove_Click(object sender, RoutedEventArgs e)
    {
        TempDeviceSelected = 0;
        ClsApplication.Centrale.prog.PrgCanaleIndirizzo[C] = 0;
        TxtDispositivo.Text = ClsApplication.enumPeriferiche.NON_REGISTRATO.ToString().Replace("_", " ");
        TxtIndirizzo.Text = "0";

        SetForm();
    }

    /// <summary>
    /// Removing before adding leaves exactly one subscription of each handler. Adding twice would
    /// run every FastSync handler twice per event.
    /// </summary>
    private void ReloadUsbPodData()
    {
        ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
        ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
        ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
        ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;
    }
}
