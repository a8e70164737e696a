/*
 * A dialog for editing one siren's programming. On load it decodes the stored record into text
 * boxes, combos and checkboxes. On save it validates the fields, packs them back into the record
 * and writes it to Centrale.prog. The index given to the constructor picks which siren's record,
 * name and group set are read and written. Cancelling closes without writing the record, but group
 * changes and the name are stored sooner, as noted below.
 */
using FendeLia;
using ImxGate.Cls;
using ImxGate.FormsUtils;
using System;
using static ImxGate.Cls.ClsApplication;

namespace ImxGate.FormPerifericheRs
{
    public partial class FrmRsDsound
    {
        /// <summary>
        /// Siren index passed to the constructor; every read and write of the record, name and
        /// groups uses it.
        /// </summary>
        private readonly int s = 0;
        /// <summary>
        /// Working copy of the siren record, built in LoadDataFromProgramming and changed by
        /// DatiCorretti; it is only written back on save.
        /// </summary>
        private PrgDsound sirena;
        /// <summary>
        /// Set to true once the load has filled the controls.
        /// </summary>
        private bool FormLoaded = false;

        public FrmRsDsound(int indexSirena)
        {
            InitializeComponent();
            s = indexSirena;

        }


        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadDataFromProgramming();
            FormLoaded = true;
        }

        /// <summary>
        /// Any exception is only logged, so controls after the failing step keep their defaults.
        /// </summary>
        private void LoadDataFromProgramming()
        {
            try
            {
                sirena = new PrgDsound(Centrale.prog.GetSirenProgrammingID(s));
                TxtNome.Text = GetSirenName(s);
                TxtGruppi.Text = GetGruppiString(Centrale.prog.PrgRsSirenGroups[s], false);
                TxtDurataAllarme.Text = Convert.ToString(sirena.Tempo_allarme);
                TxtNumAllarmi.Text = Convert.ToString(sirena.Numero_allarmi);
                // The sound combo is zero-based while the stored tone starts at 1, so tone 1
                // selects item 0; DatiCorretti adds the 1 back.
                ComboTipoSuono.SelectedIndex = (int)sirena.Tono_sirena - 1;
                TxtNumLampeggi.Text = Convert.ToString(sirena.Lampeggio_stato);

                // Each checkbox mirrors one bit of Flags, and DatiCorretti sets the same bit for
                // the same checkbox, e.g. 4 for ChkVariazioneStato and 256 for ChkBassaTensione.
                ChkVariazioneStato.IsChecked = (sirena.Flags & 4u) != 0;
                ChkBassaTensione.IsChecked = (sirena.Flags & 256u) != 0;
                TxtFrqLampeggio.Text = Convert.ToString(sirena.Frq_flash);
                ChkLampeggioVariazione.IsChecked = (sirena.Flags & 2u) != 0;
                ChkLampeggioMemoria.IsChecked = (sirena.Flags & 8u) != 0;
                ChkLampeggioSistemaAcceso.IsChecked = (sirena.Flags & 512u) != 0;
                ChkLampeggioContinuo.IsChecked = (sirena.Flags & 32u) != 0;
                ChkTamperEscluso.IsChecked = (sirena.Flags & 16u) != 0;
                ChkTamperSistemaAcceso.IsChecked = (sirena.Flags & 128u) != 0;
                ChkBatteria.IsChecked = (sirena.Flags & 1024u) != 0;
                ChkBatteriaCheck.IsChecked = (sirena.Flags & 4096u) != 0;
                ChkAssenzaCentrale.IsChecked = (sirena.Flags & 2048u) != 0;
                ChkBloccoSistemaSpento.IsChecked = (sirena.Flags & 1u) != 0;
                ComboLed.SelectedIndex = (int)sirena.Led_ausiliario;
                ComboProxy.SelectedIndex = (int)sirena.Proxy;
                ChkProxySistemaAcceso.IsChecked = (sirena.Flags & 64u) != 0;
            }
            catch (Exception exc)
            {
                ClsApplication.SaveLogsFile(nameof(FrmRsDsound), "SetDataFromProgramming", "-", exc.Message, false);
            }
        }

        /// <summary>
        /// Copies and checks the fields in order and stops at the first bad range, showing its
        /// message. Fields checked before the failure stay updated in sirena, but nothing reaches
        /// Centrale.prog unless this returns true.
        /// </summary>
        private bool DatiCorretti()
        {
            // The name is trimmed or padded to 24 characters and stored at once, even if a later
            // check fails.
            SetSirenName(s, AdjustStringLength(TxtNome.Text, 24, true));
            if (CheckValueLimits(TxtDurataAllarme.Text, 10, 600))
                sirena.Tempo_allarme = Convert.ToUInt32(TxtDurataAllarme.Text);
            else
            {
                ShowMessage("Tempo allarme non valido [10 - 600 secondi]", false);
                return false;
            }
            if (CheckValueLimits(TxtNumAllarmi.Text, 0, 60))
                sirena.Numero_allarmi = Convert.ToUInt32(TxtNumAllarmi.Text);
            else
            {
                ShowMessage("Numero allarmi non valido [0 - 60]", false);
                return false;
            }
            sirena.Tono_sirena = (uint)(ComboTipoSuono.SelectedIndex + 1);
            if (CheckValueLimits(TxtNumLampeggi.Text, 10, 200))
                sirena.Lampeggio_stato = Convert.ToUInt32(TxtNumLampeggi.Text);
            else
            {
                ShowMessage("Numero lampeggi per allarme non valido [10 - 200]", false);
                return false;
            }



            // Flags is rebuilt from zero, so only the 13 bits mapped to checkboxes survive a save;
            // e.g. checking only ChkBloccoSistemaSpento and ChkProxySistemaAcceso gives 1 | 64 =
            // 65.
            uint prgFlag = 0;
            if (ChkVariazioneStato.IsChecked == true)
                prgFlag |= 4u;
            if (ChkBassaTensione.IsChecked == true)
                prgFlag |= 256u;
            if (ChkLampeggioVariazione.IsChecked == true)
                prgFlag |= 2u;
            if (ChkLampeggioMemoria.IsChecked == true)
                prgFlag |= 8u;
            if (ChkLampeggioSistemaAcceso.IsChecked == true)
                prgFlag |= 512u;
            if (ChkLampeggioContinuo.IsChecked == true)
                prgFlag |= 32u;
            if (ChkTamperEscluso.IsChecked == true)
                prgFlag |= 16u;
            if (ChkTamperSistemaAcceso.IsChecked == true)
                prgFlag |= 128u;
            if (ChkBatteria.IsChecked == true)
                prgFlag |= 1024u;
            if (ChkBatteriaCheck.IsChecked == true)
                prgFlag |= 4096u;
            if (ChkAssenzaCentrale.IsChecked == true)
                prgFlag |= 2048u;
            if (ChkBloccoSistemaSpento.IsChecked == true)
                prgFlag |= 1u;
            if (ChkProxySistemaAcceso.IsChecked == true)
                prgFlag |= 64u;


            sirena.Flags = prgFlag;

            if (CheckValueLimits(TxtFrqLampeggio.Text, 20, 120))
                sirena.Frq_flash = Convert.ToUInt32(TxtFrqLampeggio.Text);
            else
            {
                ShowMessage("Frequenza lampeggi di stato non valida [20 - 120 dSec]", false);
                return false;
            }
            // LED and proxy are stored as the raw combo index, matching the direct cast used on
            // load.
            sirena.Led_ausiliario = (uint)ComboLed.SelectedIndex;
            sirena.Proxy = (uint)ComboProxy.SelectedIndex;




            return true;
        }

        private void BtSalva_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!DatiCorretti())
                return;
            // Runs only after every check passed; GetProgramming serialises the edited record into
            // the siren's slot.
            Centrale.prog.SetSirenProgrammingID(s, sirena.GetProgramming());
            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Clicking the groups box opens the group picker seeded with the current groups.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var frmGruppi = new FrmSelezioneGruppi(Centrale.prog.PrgRsSirenGroups[s]);
            frmGruppi.ShowDialog();
            if (frmGruppi.DialogResult == true)
            {
                // Groups are written straight to Centrale.prog on confirm, so they persist even if
                // this dialog is later cancelled.
                Centrale.prog.PrgRsSirenGroups[s] = frmGruppi.Gruppi;
                TxtGruppi.Text = GetGruppiString(frmGruppi.Gruppi, false);
            }
        }
    }
}
