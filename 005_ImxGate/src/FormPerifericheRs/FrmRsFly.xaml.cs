/*
 * Edits the programming of one RS siren picked by index. On load it rebuilds a PrgFlyRs object
 * from the central programming's stored bytes. It then fills the name, groups, timing fields,
 * combo boxes and flag checkboxes from that object. On Salva the fields are checked and copied
 * back into the same object, whose bytes then replace the stored programming before the window
 * closes with a true result. Annulla closes with false without writing the siren bytes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ImxGate.Cls;
using ImxGate.FormsUtils;
using FendeLia;

namespace ImxGate.FormPerifericheRs
{
    /// <summary>
    /// Logica di interazione per FrmRsFly.xaml
    /// </summary>
    public partial class FrmRsFly : Window
    {
        /// <summary>
        /// Built from a null byte array; LoadDataFromProgramming replaces it with an object made
        /// from the siren's stored bytes, and DatiCorretti edits that object in place.
        /// </summary>
        PrgFlyRs sirena = new((byte[])null);
        int s = 0;

        // variabile che indica se il form è stato caricato per evitare di eseguire codice erroneo quando sono in fase di caricamento
        bool FormLoaded = false;

        /// <summary>
        /// indexSirena selects the siren throughout this window: its programming bytes, its name
        /// and its entry in PrgRsSirenGroups.
        /// </summary>
        public FrmRsFly(int indexSirena)
        {
            InitializeComponent();
            s = indexSirena;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadDataFromProgramming();

            FormLoaded = true;


        }

        private void LoadDataFromProgramming()
        {

            // An exception here is logged, and the fields after the failing step keep whatever
            // they showed before.
            try
            {
                sirena = new PrgFlyRs(ClsApplication.Centrale.prog.GetSirenProgrammingID(s));

                TxtNome.Text = ClsApplication.GetSirenName(s);
                TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgRsSirenGroups[s]);
                TxtDurataAllarme.Text = Convert.ToString(sirena.Tempo_allarme);
                TxtNumAllarmi.Text = Convert.ToString(sirena.Numero_allarmi);
                // The combo is zero-based while the tone is stored from 1, so tone 3 selects item
                // 2; DatiCorretti adds the 1 back.
                ComboTipoSuono.SelectedIndex = (int)sirena.Tono_sirena - 1;
                TxtNumLampeggi.Text = Convert.ToString(sirena.Lampeggio_stato);
                // Each Flags bit drives one checkbox, and DatiCorretti rebuilds Flags from the
                // same masks, so an untouched form writes the same bits back.
                ChkVariazioneStato.IsChecked = (sirena.Flags & 4u) != 0;
                ChkBassaTensione.IsChecked = (sirena.Flags & 128u) != 0;
                TxtFrqLampeggio.Text = Convert.ToString(sirena.Frq_flash);
                ChkLampeggioVariazione.IsChecked = (sirena.Flags & 2u) != 0;
                ChkLampeggioMemoria.IsChecked = (sirena.Flags & 8u) != 0;
                ChkLampeggioSistemaAcceso.IsChecked = (sirena.Flags & 256u) != 0;
                ChkLampeggioContinuo.IsChecked = (sirena.Flags & 32u) != 0;
                ChkTamperEscluso.IsChecked = (sirena.Flags & 16u) != 0;
                ChkTamperSistemaAcceso.IsChecked = (sirena.Flags & 64u) != 0;
                ChkBatteria.IsChecked = (sirena.Flags & 512u) != 0;
                ChkBatteriaCheck.IsChecked = (sirena.Flags & 2048u) != 0;
                ChkAssenzaCentrale.IsChecked = (sirena.Flags & 1024u) != 0;
                ChkBloccoSistemaSpento.IsChecked = (sirena.Flags & 1u) != 0;
                ComboLed.SelectedIndex = (int)sirena.Led_ausiliario;
            }
            catch (Exception ex)
            {
                // logghiamo errore
                ClsApplication.SaveLogsFile("FrmRsFly", "SetDataFromProgramming", "-", ex.Message);
            }
        }

        /// <summary>
        /// Checks the text fields in order and copies each accepted value into sirena. At the first
        /// rejected field it shows a message and returns false. Values copied before that stay in
        /// sirena, but they reach the central programming only when BtSalva gets true.
        /// </summary>
        private bool DatiCorretti()
        {

            // The name goes to the shared store before any check runs, passed through
            // AdjustStringLength with a length of 24.
            ClsApplication.SetSirenName(s, ClsApplication.AdjustStringLength(TxtNome.Text, 24, true));

            // CheckValueLimits gets the range 10 to 600 seconds, as the message reports;
            // Convert.ToUInt32 runs only after it accepts the text.
            if (ClsApplication.CheckValueLimits(TxtDurataAllarme.Text, 10, 600))
            {
                sirena.Tempo_allarme = Convert.ToUInt32(TxtDurataAllarme.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Tempo allarme non valido [10 - 600 secondi]");
                return false;
            }

            if (ClsApplication.CheckValueLimits(TxtNumAllarmi.Text, 0, 60))
            {
                sirena.Numero_allarmi = Convert.ToUInt32(TxtNumAllarmi.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Numero allarmi non valido [0 - 60]");
                return false;
            }

            // The combo index is shifted up by one to match the value read in
            // LoadDataFromProgramming.
            sirena.Tono_sirena = (uint)(ComboTipoSuono.SelectedIndex + 1);

            if (ClsApplication.CheckValueLimits(TxtNumLampeggi.Text, 10, 200))
            {
                sirena.Lampeggio_stato = Convert.ToUInt32(TxtNumLampeggi.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Numero lampeggi per allarme non valido [10 - 200]");
                return false;
            }
            // Flags is rebuilt from zero, so any bit without a checkbox, such as 4096, is cleared.
            // Example: only ChkVariazioneStato and ChkBatteria checked gives 4 | 512 = 516.
            uint value = 0;
            if (ChkVariazioneStato.IsChecked == true) value |= 4u;
            if (ChkBassaTensione.IsChecked == true) value |= 128u;
            if (ChkLampeggioVariazione.IsChecked == true) value |= 2u;
            if (ChkLampeggioMemoria.IsChecked == true) value |= 8u;
            if (ChkLampeggioSistemaAcceso.IsChecked == true) value |= 256u;
            if (ChkLampeggioContinuo.IsChecked == true) value |= 32u;
            if (ChkTamperEscluso.IsChecked == true) value |= 16u;
            if (ChkTamperSistemaAcceso.IsChecked == true) value |= 64u;
            if (ChkBatteria.IsChecked == true) value |= 512u;
            if (ChkBatteriaCheck.IsChecked == true) value |= 2048u;
            if (ChkAssenzaCentrale.IsChecked == true) value |= 1024u;
            if (ChkBloccoSistemaSpento.IsChecked == true) value |= 1u;
            sirena.Flags = value;

            if (ClsApplication.CheckValueLimits(TxtFrqLampeggio.Text, 20, 120))
            {
                sirena.Frq_flash = Convert.ToUInt32(TxtFrqLampeggio.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Frequenza lampeggi di stato non valida [20 - 120 dSec]");
                return false;
            }

            // The combo index maps straight to the LED value, without the offset used for the
            // tone.
            sirena.Led_ausiliario = (uint)ComboLed.SelectedIndex;

            return true;

        }

        /// <summary>
        /// Nothing reaches the central programming unless every check passes. On success the edited
        /// bytes replace the siren's stored programming, and the caller sees DialogResult true.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti())
            {
                return;
            }

            ClsApplication.Centrale.prog.SetSirenProgrammingID(s, sirena.GetProgramming());
            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Opens the group picker with the current groups. A confirmed choice goes straight into
        /// PrgRsSirenGroups, so it is kept even if the window is then closed with Annulla.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneGruppi f = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgRsSirenGroups[s]);
            f.ShowDialog();
            if (f.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgRsSirenGroups[s] = f.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(f.Gruppi);
            }
        }
    }
}
