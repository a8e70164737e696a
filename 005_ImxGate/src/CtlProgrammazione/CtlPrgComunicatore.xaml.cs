/*
 * Shows and edits a panel's communicator programming, kept in Cls.ClsApplication.Centrale.prog, in
 * a WPF user control. On load it subscribes to the panel's programming-request event, fills a grid
 * of 16 numbered entries plus many text boxes, checkboxes and combos from prog, then sets section
 * visibility with SetForm. ReloadData repeats both steps and runs after any change made through
 * the grid, its menus or dialogs, or when the event fires. DatiCorretti goes the other way: it
 * validates the form and writes it back into prog. The output pickers and the grid actions write
 * into prog at once, without waiting for DatiCorretti.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Interaction logic for CtlPrgComunicatore.xaml
    /// </summary>
    public partial class CtlPrgComunicatore : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the user setting FrmComunicatoreVisualizzaSoloProgrammati, which filters the grid;
        /// the menu handlers change and save it.
        /// </summary>
        ImxGate.Properties.Settings set = new Properties.Settings();

        /// <summary>
        /// Rebuilt as a new list on every load and bound as the grid's ItemsSource; it holds only
        /// the rows that pass the filter.
        /// </summary>
        List<ClsNumeroTelefonico> listNumeri = new List<ClsNumeroTelefonico>();

        public CtlPrgComunicatore()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subscribes before the first load, so a programming request arriving later refreshes the
        /// view. Setting MnVediSoloProgrammati.IsChecked can raise its Checked or Unchecked
        /// handler, which saves the setting and reloads on its own.
        /// </summary>
        private void CtlPrgComunicatore1_Loaded(object sender, RoutedEventArgs e)
        {
            Cls.ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;

            MnVediSoloProgrammati.IsChecked = set.FrmComunicatoreVisualizzaSoloProgrammati;

            LoadDataFromProgramming();

            SetForm();
        }

        /// <summary>
        /// Removes the handler added in Loaded, so an unloaded control no longer reloads when the
        /// panel raises the event.
        /// </summary>
        private void CtlPrgComunicatore1_Unloaded(object sender, RoutedEventArgs e)
        {
            Cls.ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }


        /// <summary>
        /// Sets section visibility from what the panel reports, and picks the keep-alive label; it
        /// never touches prog.
        /// </summary>
        private void SetForm()
        {
            GridChiamata.Visibility = Visibility.Visible;
            // The GSM section shows if the panel flags Multiconnect or if GetMulticonnectPresente
            // returns anything other than "-", the marker this code treats as "absent".
            if (Cls.ClsApplication.Centrale.HaMulticonnect || Cls.ClsApplication.GetMulticonnectPresente() != "-")
            {
                GridGsm.Visibility = Visibility.Visible;
            }
            else
            {
                GridGsm.Visibility = Visibility.Collapsed;
            }

            // Same rule for the PSTN section, using HaTelcom and GetTelcomPresente.
            if (Cls.ClsApplication.Centrale.HaTelcom || Cls.ClsApplication.GetTelcomPresente() != "-")
            {
                GridPstn.Visibility = Visibility.Visible;
            }
            else
            {
                GridPstn.Visibility = Visibility.Collapsed;
            }

            GridVarie.Visibility = Visibility.Visible;

            // Only the label's unit changes with the head firmware version checked against 11 and
            // 0. TxtKeepAlive always holds the same stored byte.
            if (Cls.ClsApplication.IsFirmwareUpdated(Cls.ClsApplication.Centrale.head.VersionePrincipale, Cls.ClsApplication.Centrale.head.VersioneRevisioni, 11, 0))
            {
                LbKeepAlive.Content = "Keep alive (sec)";
            }
            else
            {
                LbKeepAlive.Content = "Keep alive (min)";
            }
        }


        /// <summary>
        /// Copies prog into the controls. An exception part way through is logged and leaves the
        /// later controls with their old values.
        /// </summary>
        private void LoadDataFromProgramming()
        {
            try
            {
                listNumeri = new List<ClsNumeroTelefonico>();
                // There are always 16 slots. Index is the 0-based slot and Id is the 1-based
                // number shown to the user.
                for (int i = 0; i < 16; i++)
                {
                    ClsNumeroTelefonico cls = new ClsNumeroTelefonico();
                    cls.Index = i;
                    cls.Id = i + 1;
                    // Names are stored back to back, 16 bytes each, in one flat array. Slot 2, for
                    // example, reads bytes 32 to 47. Each byte becomes one char, and padding is
                    // not trimmed. Nome starts as null, which concatenation treats as empty.
                    for (int j = 0; j < 16; j++)
                    {
                        cls.Nome += ((char)Cls.ClsApplication.Centrale.prog.PrgCommNomiNumeriTelefonici[j + i * 16]).ToString();
                    }
                    cls.Numero = Cls.ClsApplication.GetNumeroTelefonico(i);
                    cls.Gruppi = Cls.ClsApplication.Centrale.prog.PrgCommGruppi[i];
                    cls.MotiviChiamata = Cls.ClsApplication.Centrale.prog.PrgCommMotiviChiamata[i];
                    cls.ProtocolloChiamata = Cls.ClsApplication.Centrale.prog.PrgCommProtocolli[i];

                    // A slot whose number comes back as "-" counts as unprogrammed and is skipped
                    // only when the "show only programmed" setting is on.
                    if (cls.Numero != "-" || !set.FrmComunicatoreVisualizzaSoloProgrammati)
                    {
                        listNumeri.Add(cls);
                    }
                }
                GridNumeri.ItemsSource = listNumeri;
                // Makes the grid re-read its items after the source list is replaced.
                GridNumeri.Items.Refresh();

                
                // PrgCommFlags packs many options as single bits; each checkbox below reads one
                // mask. DatiCorretti writes back with the same masks.
                UInt16 flags = Cls.ClsApplication.Centrale.prog.PrgCommFlags;
                UInt16 flags2 = Cls.ClsApplication.Centrale.prog.PrgCommFlags2;
                TxtNumChiamate.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommChiamateVocali);
                TxtLimitazioneMinuti.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommTempoLimitazioneChiamate);
                TxtTentativiChiamata.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommTentativiTrasmissione);
                TxtDurataTrasmissione.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommTempoTrasmissione);
                NumVolumeAudio.Value = Cls.ClsApplication.Centrale.prog.PrgCommVolume;
                ComboArrestoChiamate.SelectedIndex = Cls.ClsApplication.Centrale.prog.PrgCommTipoArresto;
                ChkLimitaEventi.IsChecked = (flags & 0x40) != 0;
                ChkBloccaSpegnimento.IsChecked = (flags & 0x04) != 0;
                ChkNoVariazioni.IsChecked = (flags & 0x20) != 0;
                ChkBloccoTasto.IsChecked = (flags & 0x0800) != 0;

                // Inverted: the checkbox is ticked when bit 64 of PrgVariFlags is clear.
                ChkAttivaMulticonnect.IsChecked = (Cls.ClsApplication.Centrale.prog.PrgVariFlags & (ushort) 64) == 0;

                ComboOperatore.SelectedIndex = Cls.ClsApplication.Centrale.prog.PrgCommOperatoreCredito;
                // Stored strings are decoded, trimmed, and any embedded null characters are
                // removed before display.
                TxtNumGestore.Text = Cls.ClsApplication.ConvertiNumeroTelefonicoInStringa(Cls.ClsApplication.Centrale.prog.PrgCommNumeroGestore).Trim().Replace("\0", "");
                ChkChiamataEsaurimentoCredito.IsChecked = (flags & 0x10) != 0;

                TxtPInSchedaSim.Text = iMX.Utils.BytesToString(Cls.ClsApplication.Centrale.prog.PrgSimPin).Trim().Replace("\0", "");
                TxtValiditaGiorni.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommCountdownPrepagata);
                TxtUsciteEsaurimento.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgCommPrepayedOut);

                // The combo's item order must match the stored codes, because the raw byte is used
                // as SelectedIndex.
                ComboConnessione.SelectedIndex = Cls.ClsApplication.Centrale.prog.PrgGsmLteMode;
                ChkZenlelixCloud.IsChecked = (flags & 0x4000) != 0;
                TxtKeepAlive.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.GprsCloudKeepAlive);
                TxtApn.Text = iMX.Utils.BytesToString(Cls.ClsApplication.Centrale.prog.PrgCommAccessPointName).Trim().Replace("\0", "");
                TxtDns.Text = iMX.Utils.BytesToString(Cls.ClsApplication.Centrale.prog.PrgCommDynaDnsService).Trim().Replace("\0", "");

                ChkAttivaTelegestione.IsChecked = (flags & 0x01) != 0;
                ChkTelegestioneSoloRegistrati.IsChecked = (flags & 0x02) != 0;

                ChkAttivaPstn.IsChecked = (flags & 0x0200) != 0;
                TxtNumRingPstn.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommRing);
                ChkScavalcaSegreteria.IsChecked = (flags & 0x80) != 0;
                ChkIgnoraControlloTono.IsChecked = (flags & 0x0400) != 0; ;
                TxtSecondiAttesaRisposta.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgAttesaRisposta);
                ChkLineaInternaCentralino.IsChecked = (flags & 0x100) != 0;
                NumLineaEsternaPstn.Value = Cls.ClsApplication.Centrale.prog.PrgCommNumeroCentralino;
                TxtContactID.Text = iMX.Utils.BytesToString(Cls.ClsApplication.Centrale.prog.PrgContactId).Trim().Replace("\0", "");

                TxtTestoSms.Text = iMX.Utils.BytesToString(Cls.ClsApplication.Centrale.prog.PrgCommSmsTextBase).Trim().Replace("\0", "");
                TxtContactIDTCP.Text = iMX.Utils.BytesToString(Cls.ClsApplication.Centrale.prog.PrgContactIdTcp).Trim().Replace("\0", "");
                TxtFrequenzaChiamateSopravvivenza.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommInvioSopravvivenza);
                TxtFrequenzaRingSopravvivenza.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgCommInvioRingSopravvivenza);

                // flags2 contributes only its lowest bit, to the clock-sync checkbox.
                ChkSincronizzaOrologio.IsChecked = (flags2 &0x01) != 0;
                ChkJamming.IsChecked = (flags & 0x2000) != 0;
                ChkNoRispostaComandiSms.IsChecked = (flags & 0x8000) != 0;
                ChkChiamataRapina.IsChecked = (flags & 0x08) != 0;
                TxtUsciteRapina.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgCommRapinaOut);
                TxtUsciteGuasto.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgCommGuastoOut);

                
            }
            catch (Exception exc)
            {
                Cls.ClsApplication.SaveLogsFile("CtlPrgComunicatore", "LoadDataFromProgramming", "-", exc.Message, false);
            }
        }

        /// <summary>
        /// Public entry point for refreshing the whole view from prog; every handler that changes
        /// prog ends here.
        /// </summary>
        public void ReloadData()
        {
            LoadDataFromProgramming();
            SetForm();
        }



        /// <summary>
        /// Validates the form and writes it into prog, stopping at the first invalid field with a
        /// message and returning false. Fields handled before that point are already stored in
        /// prog. The two flag words are written only at the end, so after a failure they keep their
        /// previous values.
        /// </summary>
        public bool DatiCorretti()
        {
            // Both words start at zero, so on success only bits tied to a checkbox on this form
            // stay set; any other bit of PrgCommFlags or PrgCommFlags2 is cleared.
            UInt16 flags = 0;
            UInt16 flags2 = 0;

            // Convert.ToByte runs only after CheckValueLimits has accepted the text for 0 to 255.
            // The same guard pattern repeats for every numeric text box.
            if (Cls.ClsApplication.CheckValueLimits(TxtNumChiamate.Text,0,255))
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

            // Volume and stop type are taken from the controls without range checks. A combo's
            // SelectedIndex is cast directly to the stored code.
            Cls.ClsApplication.Centrale.prog.PrgCommVolume = (byte)NumVolumeAudio.Value;
            Cls.ClsApplication.Centrale.prog.PrgCommTipoArresto = (byte)ComboArrestoChiamate.SelectedIndex;

            // IsChecked is a nullable bool, so testing "== true" treats an indeterminate checkbox
            // as unchecked.
            if (ChkLimitaEventi.IsChecked == true)
            {
                flags |= 0x40;
            }

            if (ChkBloccaSpegnimento.IsChecked == true)
            {
                flags |= 0x04;
            }

            if (ChkNoVariazioni.IsChecked == true)
            {
                flags |= 0x20;
            }

            if (ChkBloccoTasto.IsChecked == true)
            {
                flags |= 0x0800;
            }

            // Only bit 64 of PrgVariFlags changes; its other bits are kept. Unchecked sets the
            // bit. Checked, or null, clears it, and XOR is used only when the bit is already set,
            // so it always clears. For example, 0x0041 becomes 0x0001.
            if (ChkAttivaMulticonnect.IsChecked == false)
            {
                Cls.ClsApplication.Centrale.prog.PrgVariFlags |= (ushort) 64;
            }
            else if ((Cls.ClsApplication.Centrale.prog.PrgVariFlags & 64) > 0)
            {
                Cls.ClsApplication.Centrale.prog.PrgVariFlags ^= (ushort)64;
            }

            if (ChkChiamataEsaurimentoCredito.IsChecked == true)
            {
                flags |= 0x10;
            }

            if (ChkZenlelixCloud.IsChecked == true)
            {
                flags |= 0x4000;
            }

            if (ChkAttivaTelegestione.IsChecked == true)
            {
                flags |= 0x01;
            }

            if (ChkTelegestioneSoloRegistrati.IsChecked == true)
            {
                flags |= 0x02;
            }

            Cls.ClsApplication.Centrale.prog.PrgGsmLteMode = (byte)ComboConnessione.SelectedIndex;


            Cls.ClsApplication.Centrale.prog.PrgCommOperatoreCredito = (byte)ComboOperatore.SelectedIndex;
            // Text fields are passed through AdjustStringLength before being encoded into prog: 10
            // for this number, 4 for the PIN, and 32 each for the APN and DNS strings.
            Cls.ClsApplication.ConvertiNumeroTelefonicoInBuffer(Cls.ClsApplication.AdjustStringLength(TxtNumGestore.Text, 10, true), ref Cls.ClsApplication.Centrale.prog.PrgCommNumeroGestore);
            Cls.ClsApplication.Centrale.prog.PrgSimPin = iMX.Utils.StringToBytes(Cls.ClsApplication.AdjustStringLength(TxtPInSchedaSim.Text, 4, true));
            Cls.ClsApplication.Centrale.prog.PrgCommAccessPointName = iMX.Utils.StringToBytes(Cls.ClsApplication.AdjustStringLength(TxtApn.Text, 32, true));
            Cls.ClsApplication.Centrale.prog.PrgCommDynaDnsService = iMX.Utils.StringToBytes(Cls.ClsApplication.AdjustStringLength(TxtDns.Text, 32, true));

            if (Cls.ClsApplication.CheckValueLimits(TxtValiditaGiorni.Text, 0, 255))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommCountdownPrepagata = Convert.ToByte(TxtValiditaGiorni.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Valore validità giorni non valido [0 - 255]", false);
                return false;
            }

            // The keep-alive byte is limited to 0 to 255 whatever unit the label shows.
            if (Cls.ClsApplication.CheckValueLimits(TxtKeepAlive.Text, 0, 255))
            {
                Cls.ClsApplication.Centrale.prog.GprsCloudKeepAlive = Convert.ToByte(TxtKeepAlive.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Valore Keep alive non valido [0 - 255]", false);
                return false;
            }

            if (ChkAttivaPstn.IsChecked == true)
            {
                flags |= 0x0200;
            }

            if (ChkScavalcaSegreteria.IsChecked == true)
            {
                flags |= 0x80;
            }

            if (ChkIgnoraControlloTono.IsChecked == true)
            {
                flags |= 0x0400;
            }

            if (ChkLineaInternaCentralino.IsChecked == true)
            {
                flags |= 0x100;
            }

            // Cast from the numeric control's value without a range check.
            Cls.ClsApplication.Centrale.prog.PrgCommNumeroCentralino = (byte)NumLineaEsternaPstn.Value;

            if (Cls.ClsApplication.CheckValueLimits(TxtNumRingPstn.Text, 0, 255))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommRing = Convert.ToByte(TxtNumRingPstn.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Numero ring PSTN non valido [0 - 255]", false);
                return false;
            }

            if (Cls.ClsApplication.CheckValueLimits(TxtSecondiAttesaRisposta.Text, 0, 255))
            {
                Cls.ClsApplication.Centrale.prog.PrgAttesaRisposta = Convert.ToByte(TxtSecondiAttesaRisposta.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Valore secondi attesa risposta valido [0 - 255]", false);
                return false;
            }

            // Contact ID fields use lengths 4 and 16 and the SMS text 48, all through the same
            // AdjustStringLength call.
            Cls.ClsApplication.Centrale.prog.PrgContactId = iMX.Utils.StringToBytes(Cls.ClsApplication.AdjustStringLength(TxtContactID.Text, 4, true));

            Cls.ClsApplication.Centrale.prog.PrgCommSmsTextBase = iMX.Utils.StringToBytes(Cls.ClsApplication.AdjustStringLength(TxtTestoSms.Text, 48, true));
            Cls.ClsApplication.Centrale.prog.PrgContactIdTcp = iMX.Utils.StringToBytes(Cls.ClsApplication.AdjustStringLength(TxtContactIDTCP.Text, 16, true));

            // These two fields are 16-bit, so the limit is 0 to 65535 and they are converted with
            // ToUInt16.
            if (Cls.ClsApplication.CheckValueLimits(TxtFrequenzaChiamateSopravvivenza.Text, 0, 65535))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommInvioSopravvivenza = Convert.ToUInt16(TxtFrequenzaChiamateSopravvivenza.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Valore frequenza chiamate sopravvivenza non valido [0 - 65535]", false);
                return false;
            }

            if (Cls.ClsApplication.CheckValueLimits(TxtFrequenzaRingSopravvivenza.Text, 0, 65535))
            {
                Cls.ClsApplication.Centrale.prog.PrgCommInvioRingSopravvivenza = Convert.ToUInt16(TxtFrequenzaRingSopravvivenza.Text);
            }
            else
            {
                Cls.ClsApplication.ShowMessage("Valore frequenza ring sopravvivenza non valido [0 - 65535]", false);
                return false;
            }

            if (ChkJamming.IsChecked == true)
            {
                flags |= 0x2000;
            }

            if (ChkNoRispostaComandiSms.IsChecked == true)
            {
                flags |= 0x8000;
            }

            if (ChkChiamataRapina.IsChecked == true)
            {
                flags |= 0x08;
            }

            if (ChkSincronizzaOrologio.IsChecked == true)
            {
                flags2 |= 0x01;
            }

            // The flag words are committed only after every validation above has passed.
            Cls.ClsApplication.Centrale.prog.PrgCommFlags = flags;
            Cls.ClsApplication.Centrale.prog.PrgCommFlags2 = flags2;

            return true;
        }




        /// <summary>
        /// The event may be raised off the UI thread. Dispatcher.Invoke runs ReloadData on the UI
        /// thread and blocks the raising thread until the reload finishes.
        /// </summary>
        private void Centrale_ProgrammingRequestEvent(object? sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }

        /// <summary>
        /// Saves the filter choice so it survives restarts, then reloads so the grid reflects it at
        /// once.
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

        /// <summary>
        /// Opens the entry editor on the slot that GetNumeroTelefonicoLibero returns. Any value
        /// outside 0 to 15 does nothing. The dialog edits prog itself, so only a confirmed dialog
        /// triggers a reload.
        /// </summary>
        private void BtAggiungi_Click(object sender, RoutedEventArgs e)
        {
            int numero = Cls.ClsApplication.GetNumeroTelefonicoLibero();
            if (numero >= 0 && numero < 16)
            {
                FormProgrammazioni.FrmNumeroTelefonico frm = new FormProgrammazioni.FrmNumeroTelefonico(numero);
                frm.ShowDialog();
                if (frm.DialogResult == true)
                {
                    ReloadData();
                }
            }
        }

        /// <summary>
        /// Resets the selected slot in prog to defaults. The number is emptied, the name becomes
        /// "Nome chiamato " plus the Id (for example Id 3 gives "Nome chiamato 3"), the protocol is
        /// set to 0, and priority, groups and reasons are set to 1.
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
            ClsNumeroTelefonico cls = (ClsNumeroTelefonico)GridNumeri.SelectedItem;
            if (cls == null)
            {
                return;
            }
            // Id is 1-based, so subtracting one gives the array slot, the same value as Index.
            int numero = cls.Id - 1;
            Cls.ClsApplication.SetNumeroTelefonico(numero, "");
            Cls.ClsApplication.SetNomeNumeroTelefonico(numero, "Nome chiamato " + cls.Id);
            Cls.ClsApplication.Centrale.prog.PrgCommProtocolli[numero] = 0;
            Cls.ClsApplication.Centrale.prog.PrgCommPrioritaChiamata[numero] = 1;
            Cls.ClsApplication.Centrale.prog.PrgCommProtocolli[numero] = 0;
            Cls.ClsApplication.Centrale.prog.PrgCommGruppi[numero] = 1;
            Cls.ClsApplication.Centrale.prog.PrgCommMotiviChiamata[numero] = 1;

            ReloadData();
        }


        /// <summary>
        /// Double-clicking a row opens the editor for that row's slot, using the same guards as
        /// reset.
        /// </summary>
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
            ClsNumeroTelefonico cls = (ClsNumeroTelefonico)GridNumeri.SelectedItem;
            if (cls == null)
            {
                return;
            }
            int numero = cls.Id - 1;

            FormProgrammazioni.FrmNumeroTelefonico frm = new FormProgrammazioni.FrmNumeroTelefonico(numero);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                ReloadData();
            }
        }

        /// <summary>
        /// Opens the output picker on the current value. On OK the result goes straight into prog
        /// and the text box is refreshed, without going through DatiCorretti. The next two handlers
        /// do the same for their fields.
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

        /// <summary>
        /// Opens the button's context menu on a plain click, which holds the copy commands.
        /// </summary>
        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The menu item's Tag picks which per-slot array to copy (GRUPPI, PROTOCOLLO or MOTIVI, in
        /// any case). Any other tag does nothing.
        /// </summary>
        private void CmsCopiaSuTutti_Click(object sender, RoutedEventArgs e)
        {
            string? sel = ((MenuItem)sender).Tag.ToString();
            if (sel == null) { return; }
            sel = sel.ToUpper();
            // cls.Index is the real slot number, so copying stays correct when the grid is
            // filtered and row positions differ from slots.
            ClsNumeroTelefonico cls = (ClsNumeroTelefonico)GridNumeri.SelectedItem;
            if (cls == null) { return; }
            switch (sel)
            {
                case "GRUPPI":
                    // Copies the selected slot's value into all 16 slots, including its own, which
                    // is unchanged.
                    for (int i = 0; i < 16; i++)
                    {
                        Cls.ClsApplication.Centrale.prog.PrgCommGruppi[i] = Cls.ClsApplication.Centrale.prog.PrgCommGruppi[cls.Index];
                    }
                    ReloadData();
                    break;
                case "PROTOCOLLO":
                    for (int i = 0; i < 16; i++)
                    {
                        Cls.ClsApplication.Centrale.prog.PrgCommProtocolli[i] = Cls.ClsApplication.Centrale.prog.PrgCommProtocolli[cls.Index];
                    }
                    ReloadData();
                    break;
                case "MOTIVI":
                    for (int i = 0; i < 16; i++)
                    {
                        Cls.ClsApplication.Centrale.prog.PrgCommMotiviChiamata[i] = Cls.ClsApplication.Centrale.prog.PrgCommMotiviChiamata[cls.Index];
                    }
                    ReloadData();
                    break;
            }
        }

        /// <summary>
        /// Asks for the target slot first, so cancelling stops before anything else is read. The
        /// chosen value is used directly as the array index of the destination.
        /// </summary>
        private void CmsCopiaSuUno_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            int val = ScegliNumeroDaElenco();
            if (val < 0) return; // scelta annullata

            string? sel = mi.Tag.ToString();
            if (sel == null) { return; }
            sel = sel.ToUpper();
            ClsNumeroTelefonico cls = (ClsNumeroTelefonico)GridNumeri.SelectedItem;
            if (cls == null) { return; }
            switch (sel)
            {
                case "GRUPPI":
                    Cls.ClsApplication.Centrale.prog.PrgCommGruppi[val] = Cls.ClsApplication.Centrale.prog.PrgCommGruppi[cls.Index];
                    ReloadData();
                    break;
                case "PROTOCOLLO":
                    Cls.ClsApplication.Centrale.prog.PrgCommProtocolli[val] = Cls.ClsApplication.Centrale.prog.PrgCommProtocolli[cls.Index];
                    ReloadData();
                    break;
                case "MOTIVI":
                    Cls.ClsApplication.Centrale.prog.PrgCommMotiviChiamata[val] = Cls.ClsApplication.Centrale.prog.PrgCommMotiviChiamata[cls.Index];
                    ReloadData();
                    break;
            }
        }


        /// <summary>
        /// Returns the picked slot, or -1 when the dialog is not confirmed. CmsCopiaSuUno tests for
        /// that value.
        /// </summary>
        private int ScegliNumeroDaElenco()
        {
            FormsUtils.FrmSelezionaNumeroTel frm = new FormsUtils.FrmSelezionaNumeroTel();
            frm.ShowDialog();
            return frm.DialogResult == true ? frm.Value : -1;
        }

        /// <summary>
        /// Only the text box changes; the APN reaches prog when DatiCorretti runs.
        /// </summary>
        private void BtSelezionaApn_Click(object sender, RoutedEventArgs e)
        {
            FormsUtils.FrmSelezioneAPN frm = new FormsUtils.FrmSelezioneAPN();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                TxtApn.Text = frm.Value.ApnString;
            }
        }

        /// <summary>
        /// Row model for the grid. The String* properties are computed on every read by
        /// ClsApplication formatters from the raw codes, so they always match the numeric values.
        /// </summary>
        private class ClsNumeroTelefonico
        {
            public int Index { get; set; }
            public int Id { get; set; }
            public string Nome { get; set; }
            public string Numero { get; set; }
            public int ProtocolloChiamata { get; set; }
            public string StringProtocolloChiamata => Cls.ClsApplication.GetProtocolloChiamata(ProtocolloChiamata);
            public int MotiviChiamata { get; set; }
            public string StringMotiviChiamata => Cls.ClsApplication.GetMotiviChiamata(MotiviChiamata);
            public UInt32 Gruppi { get; set; }
            public string StringGruppi => Cls.ClsApplication.GetGruppiString(Gruppi, false);
        }
    }
}
