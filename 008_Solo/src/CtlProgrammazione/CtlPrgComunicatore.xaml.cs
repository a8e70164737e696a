/*
 * Binds the communicator section of the panel's programming to a WPF control and writes edits back
 * to it. LoadDataFromProgramming reads Cls.ClsApplication.Centrale.prog into a table of 16
 * phone-number slots and into text boxes, combos and checkboxes, and SetForm then decides which
 * grids are visible; ReloadData runs both in that order. DatiCorretti goes the other way: it
 * validates the fields and copies them back into the same prog object, returning false at the
 * first bad value. The numbered entries and the output selections are edited through dialogs that
 * write prog directly, and each accepted dialog is followed by a reload so the table matches prog
 * again.
 */
using HandyControl.Controls;
using iMX;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgComunicatore.xaml
    /// </summary>
    public partial class CtlPrgComunicatore : UserControl
    {
        /// <summary>
        /// User settings for this application; only the "show programmed only" flag is read and
        /// saved here, and it is persisted on each menu toggle.
        /// </summary>
        Properties.Settings set = new Properties.Settings();

        public CtlPrgComunicatore()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One row of the numbers table. Id is 1-based, so Id - 1 is the slot index used to read
        /// and write prog arrays. The String* properties are recomputed on every read from the raw
        /// codes through ClsApplication, so the grid shows text while the raw values stay in the
        /// row.
        /// </summary>
        private class ClsNumeroTelefonico
        {
            public int Id { get; set; }
            public string Nome { get; set; }
            public string Numero { get; set; }
            public int ProtocolloChiamata { get; set; }
            public string StringProtocolloChiamata
            {
                get
                {
                    return Cls.ClsApplication.GetProtocolloChiamata(ProtocolloChiamata);
                }
            }
            public int MotiviChiamata { get; set; }
            public string StringMotiviChiamata
            {
                get
                {
                    return Cls.ClsApplication.GetMotiviChiamata(MotiviChiamata);
                }
            }
            public uint Gruppi { get; set; }
            public string StringGruppi
            {
                get
                {
                    return Cls.ClsApplication.GetGruppiString(Gruppi);
                }
            }
        }

        /// <summary>
        /// Rebuilt from scratch on every load and bound as the grid's ItemsSource; the grid's
        /// selected item is always one of these rows.
        /// </summary>
        private List<ClsNumeroTelefonico> listNumeri = new List<ClsNumeroTelefonico>();

        private void CtlPrgComunicatore1_Loaded(object sender, RoutedEventArgs e)
        {
            // The menu state is restored before the first load; setting IsChecked can also raise
            // the Checked or Unchecked handler, which saves the setting and reloads on its own.
            MnVediSoloProgrammati.IsChecked = set.FrmComunicatoreVisualizzaSoloProgrammati;

            LoadDataFromProgramming();
            SetForm();
        }

        private void CtlPrgComunicatore1_Unloaded(object sender, RoutedEventArgs e)
        {

        }


        private void SetForm()
        {
            GridChiamata.Visibility = Visibility.Visible;
            // The GSM grid is shown when the panel reports multiconnect or when
            // GetMulticonnectPresente returns anything other than "-"; the call and various grids
            // are always shown.
            if (Cls.ClsApplication.Centrale.HaMulticonnect || Cls.ClsApplication.GetMulticonnectPresente() != "-")
            {
                GridGsm.Visibility = Visibility.Visible;
            }
            else
            {
                GridGsm.Visibility = Visibility.Collapsed;
            }
            GridVarie.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Copies every communicator value from prog into the controls. Any exception is logged and
        /// stops the method there, so controls after the failing one keep whatever they showed
        /// before.
        /// </summary>
        private void LoadDataFromProgramming()
        {
            try
            {
                // A new list instance is bound each time, and Items.Refresh forces the grid to
                // redraw even when the filter leaves the same rows.
                listNumeri = new List<ClsNumeroTelefonico>();
                for (int i = 0; i < 16; i++)
                {
                    ClsNumeroTelefonico cNum = new ClsNumeroTelefonico();
                    cNum.Id = i + 1;
                    for (int j = 0; j < 16; j++)
                    {
                        // Names are stored as one flat byte array of 16 bytes per slot: slot i = 2
                        // reads bytes 32 to 47. Each byte is cast straight to char with no
                        // trimming, unlike the text fields below. Nome starts null, and the first
                        // += turns it into a string.
                        cNum.Nome += ((char)Cls.ClsApplication.Centrale.prog.PrgCommNomiNumeriTelefonici[j + (i * 16)]).ToString();
                    }
                    cNum.Numero = Cls.ClsApplication.GetNumeroTelefonico(i);
                    cNum.Gruppi = Cls.ClsApplication.Centrale.prog.PrgCommGruppi[i];
                    cNum.MotiviChiamata = Cls.ClsApplication.Centrale.prog.PrgCommMotiviChiamata[i];
                    cNum.ProtocolloChiamata = Cls.ClsApplication.Centrale.prog.PrgCommProtocolli[i];
                    // With the filter on, slots whose number reads "-" are left out. Ids still
                    // come from the loop index, so rows can skip Ids and still map back to the
                    // right slot.
                    if (cNum.Numero != "-" || !set.FrmComunicatoreVisualizzaSoloProgrammati)
                    {
                        listNumeri.Add(cNum);
                    }
                }
                GridNumeri.ItemsSource = listNumeri;
                GridNumeri.Items.Refresh();

                //comunicazione telefonica
                ushort Flags = Cls.ClsApplication.Centrale.prog.PrgCommFlags;
                TxtNumChiamate.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommChiamateVocali);
                TxtLimitazioneMinuti.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommTempoLimitazioneChiamate);
                TxtTentativiChiamata.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommTentativiTrasmissione);
                TxtDurataTrasmissione.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommTempoTrasmissione);
                NumVolumeAudio.Value = Cls.ClsApplication.Centrale.prog.PrgCommVolume;
                ComboArrestoChiamate.SelectedIndex = Cls.ClsApplication.Centrale.prog.PrgCommTipoArresto;
                ChkLimitaEventi.IsChecked = (Flags & 0x40) != 0;
                ChkBloccaSpegnimento.IsChecked = (Flags & 0x04) != 0;
                ChkNoVariazioni.IsChecked = (Flags & 0x20) != 0;
                ChkBloccoTasto.IsChecked = (Flags & 0x100) != 0;
                ChkZenlelixCloud.IsChecked = (Flags & 0x200) != 0;

                //gsm
                ComboOperatore.SelectedIndex = Cls.ClsApplication.Centrale.prog.PrgCommOperatoreCredito;
                // Byte buffers are turned into text and then trimmed and cleared of "\0"
                // characters, so fixed-length padding does not show in the text boxes.
                TxtNumGestore.Text = Cls.ClsApplication.ConvertiNumeroTelefonicoInStringa(Cls.ClsApplication.Centrale.prog.PrgCommNumeroGestore).Trim().Replace("\0", "");
                ChkChiamataEsaurimentoCredito.IsChecked = (Flags & 0x10) != 0;
                TxtValiditaGiorni.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommCountdownPrepagata);
                TxtUsciteEsaurimento.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgCommPrepayedOut);
                TxtApn.Text = Utils.BytesToString(Cls.ClsApplication.Centrale.prog.PrgCommAccessPointName).Trim().Replace("\0", "");
                TxtDns.Text = Utils.BytesToString(Cls.ClsApplication.Centrale.prog.PrgCommDynaDnsService).Trim().Replace("\0", "");
                ChkAttivaTelegestione.IsChecked = (Flags & 0x01) != 0;
                ChkTelegestioneSoloRegistrati.IsChecked = (Flags & 0x02) != 0;
                ComboAttesaStandAlone.SelectedIndex = Cls.ClsApplication.Centrale.prog.PrgCommPeriodoAccensioni;
                ComboOraAccensione.SelectedIndex = Cls.ClsApplication.Centrale.prog.PrgCommOraAccensioni;
                ComboGiornoAccensione.SelectedIndex = Cls.ClsApplication.Centrale.prog.PrgCommGiornoAccensioni;
                TxtAccensioneMinutiAttesa.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommAccensioniAttesa);
                ChkAttesaSistemaSpento.IsChecked = (Flags & 0x80) != 0;

                //varie
                TxtTestoSms.Text = Utils.BytesToString(Cls.ClsApplication.Centrale.prog.PrgCommSmsTextBase).Trim().Replace("\0", "");
                TxtContactIDTCP.Text = Utils.BytesToString(Cls.ClsApplication.Centrale.prog.PrgContactIdTcp).Trim().Replace("\0", "");
                TxtFrequenzaChiamateSopravvivenza.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommInvioSopravvivenza);
                ChkChiamataRapina.IsChecked = (Flags & 0x08) != 0;
                TxtUsciteRapina.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgCommRapinaOut);
                TxtUsciteGuasto.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgCommGuastoOut);
            }
            catch (Exception ex)
            {
                // Logs the class name, method name and exception message; nothing is shown to the
                // user.
                Cls.ClsApplication.SaveLogsFile(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, "-", ex.Message);
            }
        }

        /// <summary>
        /// Public entry for refreshing from prog after it changes outside this control; load must
        /// come before SetForm.
        /// </summary>
        public void ReloadData()
        {
            LoadDataFromProgramming();
            SetForm();
        }

        /// <summary>
        /// Checks each field and writes it into prog as it goes, returning false on the first value
        /// out of range after showing a message. Values written before the failing check stay in
        /// prog, and PrgCommFlags is only stored when every check passes.
        /// </summary>
        public bool DatiCorretti()
        {
            // Flags is rebuilt from zero rather than from the stored word, so any bit not tied to
            // one of the ten checkboxes ends up cleared when this runs to the end.
            ushort Flags = 0;
            // Numeric text fields are range-checked before Convert, so the conversion to byte or
            // ushort receives only values that CheckValueLimits accepted.
            if (Cls.ClsApplication.CheckValueLimits(TxtNumChiamate.Text, 0, 255))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommChiamateVocali = Convert.ToByte(TxtNumChiamate.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Numero chiamate non valido [0 - 255]", false);
                return false;
            }

            if (Cls.ClsApplication.CheckValueLimits(TxtLimitazioneMinuti.Text, 0, 255))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommTempoLimitazioneChiamate = Convert.ToByte(TxtLimitazioneMinuti.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Limitazione minuti non valido [0 - 255]", false);
                return false;
            }

            if (Cls.ClsApplication.CheckValueLimits(TxtTentativiChiamata.Text, 0, 255))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommTentativiTrasmissione = Convert.ToByte(TxtTentativiChiamata.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Tentivi chiamata non validi [0 - 255]", false);
                return false;
            }

            if (Cls.ClsApplication.CheckValueLimits(TxtDurataTrasmissione.Text, 0, 255))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommTempoTrasmissione = Convert.ToByte(TxtDurataTrasmissione.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Valore durata trasmissione non valido [0 - 255]", false);
                return false;
            }

            // The numeric control's value is cast to byte, dropping any fractional part.
            Cls.ClsApplication.Centrale.prog.PrgCommVolume = (byte)NumVolumeAudio.Value;

            Cls.ClsApplication.Centrale.prog.PrgCommTipoArresto = (byte)ComboArrestoChiamate.SelectedIndex;
            if (ChkLimitaEventi.IsChecked == true)
            {
                Flags = (ushort)(Flags | 0x40);
            }
            if (ChkBloccaSpegnimento.IsChecked == true)
            {
                Flags = (ushort)(Flags | 0x04);
            }
            if (ChkNoVariazioni.IsChecked == true)
            {
                Flags = (ushort)(Flags | 0x20);
            }
            if (ChkBloccoTasto.IsChecked == true)
            {
                Flags = (ushort)(Flags | 0x100);
            }

            if (ChkChiamataEsaurimentoCredito.IsChecked == true)
            {
                Flags = (ushort)(Flags | 0x10);
            }
            if (ChkAttivaTelegestione.IsChecked == true)
            {
                Flags = (ushort)(Flags | 0x01);
            }
            if (ChkTelegestioneSoloRegistrati.IsChecked == true)
            {
                Flags = (ushort)(Flags | 0x02);
            }

            Cls.ClsApplication.Centrale.prog.PrgCommOperatoreCredito = (byte)ComboOperatore.SelectedIndex;

            // The operator number, APN, DNS, SMS text and Contact ID fields are cut or padded to
            // fixed lengths (10, 32, 32, 48, 16) before conversion, so the stored buffers keep
            // their sizes.
            Cls.ClsApplication.ConvertiNumeroTelefonicoInBuffer(Cls.ClsApplication.AdjustStringLength(TxtNumGestore.Text, 10, true), ref Cls.ClsApplication.Centrale.prog.PrgCommNumeroGestore);


            Cls.ClsApplication.Centrale.prog.PrgCommAccessPointName = Utils.StringToBytes(Cls.ClsApplication.AdjustStringLength(TxtApn.Text, 32, true));

            Cls.ClsApplication.Centrale.prog.PrgCommDynaDnsService = Utils.StringToBytes(Cls.ClsApplication.AdjustStringLength(TxtDns.Text, 32, true));

            if (Cls.ClsApplication.CheckValueLimits(TxtValiditaGiorni.Text, 0, 255))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommCountdownPrepagata = Convert.ToByte(TxtValiditaGiorni.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Valore validità giorni non valido [0 - 255]", false);
                return false;
            }

            Cls.ClsApplication.Centrale.prog.PrgCommPeriodoAccensioni = (byte)ComboAttesaStandAlone.SelectedIndex;
            Cls.ClsApplication.Centrale.prog.PrgCommOraAccensioni = (byte)ComboOraAccensione.SelectedIndex;
            Cls.ClsApplication.Centrale.prog.PrgCommGiornoAccensioni = (byte)ComboGiornoAccensione.SelectedIndex;
            if (ChkAttesaSistemaSpento.IsChecked == true)
            {
                Flags = (ushort)(Flags | 0x0080);
            }
            // This field is the only one with a lower limit above zero: 1 to 60 minutes.
            if (Cls.ClsApplication.CheckValueLimits(TxtAccensioneMinutiAttesa.Text, 1, 60))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommAccensioniAttesa = Convert.ToByte(TxtAccensioneMinutiAttesa.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Valore attesa minuti non valido [1-60]", true);
                return false;
            }

            Cls.ClsApplication.Centrale.prog.PrgCommSmsTextBase = Utils.StringToBytes(Cls.ClsApplication.AdjustStringLength(TxtTestoSms.Text, 48, true));
            Cls.ClsApplication.Centrale.prog.PrgContactIdTcp = Utils.StringToBytes(Cls.ClsApplication.AdjustStringLength(TxtContactIDTCP.Text, 16, true));
            // Stored as ushort, hence the wider 0 to 65535 range; for example "70000" is rejected
            // here rather than overflowing in Convert.ToUInt16.
            if (Cls.ClsApplication.CheckValueLimits(TxtFrequenzaChiamateSopravvivenza.Text, 0, 65535))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommInvioSopravvivenza = Convert.ToUInt16(TxtFrequenzaChiamateSopravvivenza.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Valore frequenza chiamate sopravvivenza non valido [0 - 65535]", false);
                return false;
            }
            if (ChkChiamataRapina.IsChecked == true)
            {
                Flags = (ushort)(Flags | 0x08);
            }

            if (ChkZenlelixCloud.IsChecked == true)
            {
                Flags = (ushort)(Flags | 0x0200);
            }

            // Reached only when all checks passed, so the flags word is written together with the
            // last validated field.
            Cls.ClsApplication.Centrale.prog.PrgCommFlags = Flags;

            return true;
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs the reload on the UI thread and blocks the caller until it
            // ends, because ReloadData touches controls.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ReloadData();
            });
        }

        /// <summary>
        /// Both menu handlers store the filter state, save settings at once and rebuild the table
        /// so it reflects the new filter.
        /// </summary>
        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
        {
            set.FrmComunicatoreVisualizzaSoloProgrammati = true;
            set.Save();
            ReloadData();
        }

        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
        {
            set.FrmComunicatoreVisualizzaSoloProgrammati = false;
            set.Save();
            ReloadData();
        }

        private void BtAggiungi_Click(object sender, RoutedEventArgs e)
        {
            // Opens the number dialog only when GetNumeroTelefonicoLibero returns a slot in 0 to
            // 15; any other value, such as -1, does nothing.
            int idx = Cls.ClsApplication.GetNumeroTelefonicoLibero();
            if (idx > -1 && idx < 16)
            {
                FormProgrammazioni.FrmNumeroTelefonico frm = new FormProgrammazioni.FrmNumeroTelefonico(idx);
                frm.ShowDialog();

                if (frm.DialogResult == true)
                {
                    ReloadData();
                }
            }
        }

        /// <summary>
        /// Clears the selected slot in prog: empty number, default name, protocol 0, groups and
        /// call reasons 1. The table is reloaded afterwards so the row shows the new values, or
        /// drops out when the filter hides unprogrammed slots.
        /// </summary>
        private void BtReset_Click(object sender, RoutedEventArgs e)
        {
            if (GridNumeri.SelectedIndex == -1)
            {
                return;
            }
            if (GridNumeri.SelectedItem == null)
            {
                return;
            }
            ClsNumeroTelefonico? num = (ClsNumeroTelefonico?)GridNumeri.SelectedItem;
            if (num == null)
            {
                return;
            }
            int ntel = num.Id - 1;
            Cls.ClsApplication.SetNumeroTelefonico(ntel, "");
            // The default name uses the 1-based Id, so resetting slot index 2 gives "Nome chiamato
            // 3".
            Cls.ClsApplication.SetNomeNumeroTelefonico(ntel, "Nome chiamato " + num.Id.ToString());
            Cls.ClsApplication.Centrale.prog.PrgCommProtocolli[ntel] = 0x00;
            Cls.ClsApplication.Centrale.prog.PrgCommProtocolli[ntel] = 0x00;
            Cls.ClsApplication.Centrale.prog.PrgCommGruppi[ntel] = 0x01;
            Cls.ClsApplication.Centrale.prog.PrgCommMotiviChiamata[ntel] = 0x01;
            ReloadData();
        }

        private void GridNumero_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (GridNumeri.SelectedIndex == -1)
            {
                return;
            }
            if (GridNumeri.SelectedItem == null)
            {
                return;
            }
            ClsNumeroTelefonico? num = (ClsNumeroTelefonico?)GridNumeri.SelectedItem;
            if (num == null)
            {
                return;
            }

            // The dialog receives the 0-based slot index derived from the row's Id, and the table
            // is reloaded only when the dialog is confirmed.
            FormProgrammazioni.FrmNumeroTelefonico frm = new FormProgrammazioni.FrmNumeroTelefonico(num.Id - 1);
            frm.ShowDialog();

            if (frm.DialogResult == true)
            {
                ReloadData();
            }
        }

        /// <summary>
        /// Output selections bypass DatiCorretti: on confirmation the chosen value goes straight
        /// into prog and the read-only text box is refreshed, so it is kept even if later
        /// validation fails.
        /// </summary>
        private void TxtUsciteCredito_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FormsUtils.FrmSelezioneUscite frm = new FormsUtils.FrmSelezioneUscite(Cls.ClsApplication.Centrale.prog.PrgCommPrepayedOut);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                Cls.ClsApplication.Centrale.prog.PrgCommPrepayedOut = frm.Output;
                TxtUsciteEsaurimento.Text = Cls.ClsApplication.GetUsciteString(frm.Output);
            }
        }

        private void TxtUsciteRapina_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FormsUtils.FrmSelezioneUscite frm = new FormsUtils.FrmSelezioneUscite(Cls.ClsApplication.Centrale.prog.PrgCommRapinaOut);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                Cls.ClsApplication.Centrale.prog.PrgCommRapinaOut = frm.Output;
                TxtUsciteRapina.Text = Cls.ClsApplication.GetUsciteString(frm.Output);
            }
        }

        private void TxtUsciteGuasto_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FormsUtils.FrmSelezioneUscite frm = new FormsUtils.FrmSelezioneUscite(Cls.ClsApplication.Centrale.prog.PrgCommGuastoOut);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                Cls.ClsApplication.Centrale.prog.PrgCommGuastoOut = frm.Output;
                TxtUsciteGuasto.Text = Cls.ClsApplication.GetUsciteString(frm.Output);
            }
        }

        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            // The filter button's left click opens its context menu, which holds the "show
            // programmed only" item.
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The chosen APN only fills the text box; it reaches prog when DatiCorretti converts
        /// TxtApn to the 32-byte buffer.
        /// </summary>
        private void BtSelezionaApn_Click(object sender, RoutedEventArgs e)
        {
            ImxGate.FormsUtils.FrmSelezioneAPN frm = new ImxGate.FormsUtils.FrmSelezioneAPN();
            frm.ShowDialog();

            if (frm.DialogResult == true)
            {
                TxtApn.Text = frm.Value.ApnString;
            }
        }
    }
}
