/*
 * A WPF dialog edits the programming of one RS siren, chosen by index. On load it wraps the
 * panel's raw siren record in a PrgSirenaRs and copies its fields into text boxes, checkboxes,
 * combos and the type radio buttons, splitting three bits of Flags into separate checkboxes. Save
 * validates the text fields, writes every control back into that same object, rebuilds Flags from
 * the checkboxes and stores the serialized result in the panel programming. Group membership is
 * edited through a separate selection dialog and written to the panel's group table at once, so
 * Cancel does not undo it.
 */
using System;
using System.Windows.Input;
using System.Windows;
using FendeLia;
using ImxGate.FormsUtils;
using ImxGate.Cls;


namespace ImxGate.FormPerifericheRs
{
    public partial class FrmRsDiesisEvo : Window
    {
        /// <summary>
        /// Siren index used for the raw record, the name, the group table entry and the image.
        /// </summary>
        int s;
        /// <summary>
        /// Stays false while loading so the radio Checked events raised by setting IsChecked are
        /// ignored; LoadDataFromProgramming calls CambiaTipoSirena itself afterwards.
        /// </summary>
        bool FormLoaded = false;
        /// <summary>
        /// Working copy built on load; DatiCorretti edits it and BtSalva_Click serializes it.
        /// </summary>
        PrgSirenaRs sirena;

        public FrmRsDiesisEvo(int indexSirena)
        {
            InitializeComponent();
            s = indexSirena;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadDataFromProgramming();
            FormLoaded = true;
        }

        void LoadDataFromProgramming()
        {
            try
            {
                sirena = new PrgSirenaRs(ClsApplication.Centrale.prog.GetSirenProgramming(s));
                TxtNome.Text = ClsApplication.GetSirenName(s);
                TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgRsSirenGroups[s]);

                // Only 0x01 selects Diesis; any other value selects Evo, and CambiaTipoSirena then
                // sets TipoSirena to 0x02, so an unknown type is saved as 0x02.
                if (sirena.TipoSirena == 0x01)
                    RbDiesis.IsChecked = true;
                else
                    RbEvo.IsChecked = true;

                CambiaTipoSirena();

                TxtDurataAllarme.Text = Convert.ToString(sirena.TempoAllarme);
                TxtNumAllarmi.Text = Convert.ToString(sirena.NumeroAllarmi);
                // Combo positions equal the stored byte values, and DatiCorretti writes the index
                // back unchanged.
                ComboTipoSuono.SelectedIndex = sirena.TonoSirena;

                ChkVariazioneStato.IsChecked = sirena.TonoVariazioneStato != 0;
                ChkLampeggioVariazione.IsChecked = sirena.LampeggioVariazioneStato != 0;
                ChkLampeggioMemoria.IsChecked = sirena.LampeggioMemoria != 0;
                ChkLampeggioSistemaAcceso.IsChecked = sirena.LampeggioStato != 0;
                ChkLampeggioContinuo.IsChecked = sirena.LampeggioContinuo != 0;
                TxtFrqLampeggioPeriodico.Text = Convert.ToString(sirena.FrqLampeggioStato);

                ChkTamperEscluso.IsChecked = sirena.EsclusioneTamper != 0;
                // Flags packs three options: 0x01 proxy with system on, 0x02 tamper with system
                // on, 0x04 absence of the panel.
                ChkTamperSistemaAcceso.IsChecked = (sirena.Flags & 0x02) != 0;

                TxtCheckBatteriaGiorni.Text = Convert.ToString(sirena.CheckBatteria);
                ChkBloccoSistemaSpento.IsChecked = sirena.BloccoSpegnimento != 0;
                ChkAssenzaCentrale.IsChecked = (sirena.Flags & 0x04) != 0;

                ComboLed.SelectedIndex = sirena.LedAusiliario;
                ComboProxy.SelectedIndex = sirena.Proxy;
                ChkProxySistemaAcceso.IsChecked = (sirena.Flags & 0x01) != 0;
            }
            catch (Exception ex)
            {
                // The error is only logged; the dialog stays open showing whatever fields were
                // filled before the failure.
                ClsApplication.SaveLogsFile("FrmRsDiesisEvo", "SetDataFromProgramming", "-", ex.Message);
            }
        }

        /// <summary>
        /// Checks and copies the controls in a fixed order and returns false at the first
        /// out-of-range value after showing a message. Fields handled before that point are already
        /// written into sirena, but nothing reaches the panel because the save stops.
        /// </summary>
        Boolean DatiCorretti()
        {
            // The name is stored before any check runs, so it changes even when a later value is
            // rejected.
            ClsApplication.SetSirenName(s, ClsApplication.AdjustStringLength(TxtNome.Text, 24, true));

            if (ClsApplication.CheckValueLimits(TxtDurataAllarme.Text, 10, 600))
                sirena.TempoAllarme = Convert.ToUInt16(TxtDurataAllarme.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo allarme non valido [10 - 600 secondi]");
                return false;
            }

            if (ClsApplication.CheckValueLimits(TxtNumAllarmi.Text, 0, 60))
                sirena.NumeroAllarmi = Convert.ToByte(TxtNumAllarmi.Text);
            else
            {
                ClsApplication.ShowMessage("Numero allarmi non valido [0 - 60]");
                return false;
            }

            sirena.TonoSirena = (byte)ComboTipoSuono.SelectedIndex;

            if (ClsApplication.CheckValueLimits(TxtCheckBatteriaGiorni.Text, 0, 255))
                sirena.CheckBatteria = Convert.ToByte(TxtCheckBatteriaGiorni.Text);
            else
            {
                ClsApplication.ShowMessage("Valore giorni check batteria non valido [0 - 255]");
                return false;
            }


            if (ChkVariazioneStato.IsChecked == true)
                sirena.TonoVariazioneStato = 0x01;
            else
                sirena.TonoVariazioneStato = 0x00;


            if (ChkLampeggioVariazione.IsChecked == true)
                sirena.LampeggioVariazioneStato = 0x01;
            else
                sirena.LampeggioVariazioneStato = 0x00;


            if (ChkLampeggioMemoria.IsChecked == true)
                sirena.LampeggioMemoria = 0x01;
            else
                sirena.LampeggioMemoria = 0x00;


            if (ChkLampeggioSistemaAcceso.IsChecked == true)
                sirena.LampeggioStato = 0x01;
            else
                sirena.LampeggioStato = 0x00;


            if (ChkLampeggioContinuo.IsChecked == true)
                sirena.LampeggioContinuo = 0x01;
            else
                sirena.LampeggioContinuo = 0x00;

            if (ClsApplication.CheckValueLimits(TxtFrqLampeggioPeriodico.Text, 10, 200))
                sirena.FrqLampeggioStato = Convert.ToByte(TxtFrqLampeggioPeriodico.Text);
            else
            {
                ClsApplication.ShowMessage("Numero lampeggi per allarme non valido [10 - 200]");
                return false;
            }

            // Flag starts at zero, so bits of the loaded Flags other than 0x01, 0x02 and 0x04 are
            // dropped on save. Example: loaded 0x0A with the tamper-with-system-on box still
            // checked saves as 0x02.
            Byte Flag = 0;

            if (ChkTamperEscluso.IsChecked == true)
                sirena.EsclusioneTamper = 0x01;
            else
                sirena.EsclusioneTamper = 0x00;

            if (ChkTamperSistemaAcceso.IsChecked == true)
                Flag |= 0x02;

            if (ChkBloccoSistemaSpento.IsChecked == true)
                sirena.BloccoSpegnimento = 0x01;
            else
                sirena.BloccoSpegnimento = 0x00;

            if (ChkAssenzaCentrale.IsChecked == true)
                Flag |= 0x04;

            if (ChkProxySistemaAcceso.IsChecked == true)
                Flag |= 0x01;


            sirena.LedAusiliario = (byte)ComboLed.SelectedIndex;
            sirena.Proxy = (byte)ComboProxy.SelectedIndex;


            sirena.Flags = Flag;

            // The type is set again from the radio buttons, matching what CambiaTipoSirena already
            // stored.
            if (RbDiesis.IsChecked == true)
                sirena.TipoSirena = 0x01;
            else
                sirena.TipoSirena = 0x02;

            return true;
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returning leaves the dialog open so the user can correct the rejected value.
                if (!DatiCorretti())
                    return;

                ClsApplication.Centrale.prog.SetSirenProgramming(s, sirena.GetProgramming());
            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile("FrmRsDiesisEvo", "Salva_Click", s.ToString(), ex.Message);
            }

            // Also reached after a logged exception, so the dialog closes with DialogResult true
            // even if the record was not stored.
            this.DialogResult = true;
            this.Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The selection dialog starts from the current group mask for this siren.
            FrmSelezioneGruppi f = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgRsSirenGroups[s]);
            f.ShowDialog();
            if (f.DialogResult == true)
            {
                // Groups go straight into the panel programming, not into sirena, so they persist
                // even if the dialog is later cancelled.
                ClsApplication.Centrale.prog.PrgRsSirenGroups[s] = f.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(f.Gruppi);
            }
        }

        private void RbEvo_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded) return;
            CambiaTipoSirena();
        }

        private void RbDiesis_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded) return;
            CambiaTipoSirena();
        }

        /// <summary>
        /// Keeps the picture and TipoSirena in step with the selected radio button: Evo maps to
        /// 0x02, anything else to 0x01.
        /// </summary>
        private void CambiaTipoSirena()
        {
            if (RbEvo.IsChecked == true)
            {
                image.Source = ClsApplication.ImmagineSirena(2, s);
                sirena.TipoSirena = 0x02;
            }
            else
            {
                image.Source = ClsApplication.ImmagineSirena(1, s);
                sirena.TipoSirena = 0x01;
            }
        }
    }
}
