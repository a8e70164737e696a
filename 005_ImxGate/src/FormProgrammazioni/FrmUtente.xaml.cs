/*
 * Edits one code slot of the programming held in ClsApplication.Centrale.prog, where the slot
 * index C picks the same position in the name, groups, outputs, code number and access-level
 * arrays. Window_Loaded fills the form through LoadDataFromProgramming and only then sets
 * FormLoaded, so the selection handlers stay idle during setup. Switching slot and saving both run
 * DatiCorretti first, which writes the name and the access level back from the form. The group,
 * output and code pickers write straight into the arrays as soon as they are confirmed. The access
 * level is a uint whose low bits come from the permission combo and whose top flags are carried
 * over.
 */
using ImxGate.Cls;
using ImxGate.FormsUtils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.FormProgrammazioni
{
    /// <summary>
    /// Logica di interazione per FrmUtente.xaml
    /// </summary>
    public partial class FrmUtente : Window
    {
        /// <summary>
        /// Length limit passed to both CheckStringLength and AdjustStringLength in DatiCorretti.
        /// </summary>
        private const int MAX_CODNOME_C = 16;

        /// <summary>
        /// False until Window_Loaded finishes; the SelectionChanged handlers return early while it
        /// is false, so filling the combos triggers no validation or reload.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// Zero-based slot index used for every Prg array; ComboLinea shows it plus one, so slot 0
        /// appears as 1.
        /// </summary>
        public int C;
        public FrmUtente(int IndexCanale = 0)
        {
            InitializeComponent();

            C = IndexCanale;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the combo is filled; the SelectedIndex it sets is applied again after
            // the refill below.
            LoadDataFromProgramming();

            //Setto load combo canali
            ComboLinea.Items.Clear();
            for (int i = 0; i < ClsApplication.Centrale.MaxUtenti; i++)
            {
                ComboLinea.Items.Add(i + 1);
            }
            ComboLinea.SelectedIndex = C;

            //Setto form
            SetForm();

            //Setto load completato
            FormLoaded = true;
        }

        private void LoadDataFromProgramming()
        {
            try
            {
                ComboLinea.SelectedIndex = C;
                // Strips padding NUL characters left in the stored fixed-length name.
                TxtNomeCodice.Text = ClsApplication.GetCodiceName(C).Trim().Replace("\0", "");
                TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[C], false);
                TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCodiceUscite[C]);
                // 4294967295 is uint.MaxValue; a slot holding it shows "-" instead of a code type.
                if (ClsApplication.Centrale.prog.PrgCodiceNumero[C] == 4294967295)
                    this.TxtCodice.Text = ("-");
                else
                    TxtCodice.Text = ClsApplication.TipoCodice(ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C]);
                ImgTipoLinea.Source = ClsApplication.ImmagineTipoCodice(ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C]);
                // Keeps the low 16 bits of the code number, e.g. 0x00012345 shows 9029.
                TxtIdCrypto.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCodiceNumero[C] & 0xFFFF);

                //Carico gestione abilitazione
                uint Byte = ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C];

                // UTENTE-VIP
                if ((Byte & 0x2FFF) == 0x2FFF)
                    ComboAbilitazioniCodice.SelectedIndex = 2;
                else if ((Byte & 0xBB) == 0xBB)
                {
                    // The tests run from widest to narrowest mask because 0x2FFF contains every
                    // bit of 0xBB and 0xBB contains 0x03; testing 0x03 first would put a 0x2FFF
                    // level on index 0.
                    ComboAbilitazioniCodice.SelectedIndex = 1;
                }
                else if ((Byte & 0x03) == 0x03)
                    ComboAbilitazioniCodice.SelectedIndex = 0;
                else
                {
                    // A level matching none of the three patterns is rewritten in the shared array
                    // to 0xBB plus one carried flag; if both 0x20000000 and 0x80000000 are set
                    // only 0x80000000 survives, e.g. 0xA0000001 becomes 0x800000BB.
                    uint mask = 0;
                    if ((Byte & 0x20_00_00_00) != 0)
                        mask = 0x20_00_00_00;
                    if ((Byte & 0x80_00_00_00) != 0)
                        mask = 0x80_00_00_00;
                    ComboAbilitazioniCodice.SelectedIndex = 1;
                    Byte = 0xBB;
                    Byte |= mask;
                    ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C] = Byte;
                }
                SetForm();
            }
            catch(Exception ex)
            {
                // Any exception, such as C past the array bounds, is only logged; fields set
                // before the failure keep their values.
                ClsApplication.SaveLogsFile(nameof(FrmUtente), nameof(LoadDataFromProgramming), "-", ex.Message, false);
            }
        }

        private void SetForm()
        {
            // Reads the stored level rather than the combo, so visibility changes only after
            // DatiCorretti or BtImpostaCodice_Click update the array.
            if ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C] & (0x20_00_00_00)) != 0) //ID CRYPTO NEW
            {
                LbIdCrypto.Visibility = Visibility.Visible;
                TxtIdCrypto.Visibility = Visibility.Visible;
            }
            else
            {
                //Mascheraggio campi
                LbIdCrypto.Visibility = Visibility.Collapsed;
                TxtIdCrypto.Visibility = Visibility.Collapsed;
            }
        }

        private void ComboCanale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded)
                return;
            if (ComboLinea.SelectedIndex == -1)
                return;
            if (!DatiCorretti())
            {
                // The handler is detached while the previous index is restored so the restore does
                // not re-enter this method and validate again.
                ComboLinea.SelectionChanged -= ComboCanale_SelectionChanged;
                ComboLinea.SelectedIndex = C;
                ComboLinea.SelectionChanged += ComboCanale_SelectionChanged;
                return;
            }
            // The old slot was already written by DatiCorretti above, so loading the new one keeps
            // its edited name and level.
            C = ComboLinea.SelectedIndex;
            LoadDataFromProgramming();
        }

        private void ComboAttivazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded)
                return;
            SetForm();
        }

        private void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti())
                return;
            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            // Only sets DialogResult; values already written into Centrale.prog by the pickers,
            // the code dialog or a channel switch stay there.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Writes into the current slot as well as validating: the name is stored before the level
        /// is rebuilt, and a false return means the name check failed and the level was left
        /// untouched.
        /// </summary>
        private bool DatiCorretti()
        {
            if (ClsApplication.CheckStringLength(TxtNomeCodice.Text.Trim(), MAX_CODNOME_C, 1))
                ClsApplication.SetCodiceName(C, ClsApplication.AdjustStringLength(TxtNomeCodice.Text.Trim(), MAX_CODNOME_C, true));
            else
            {
                ClsApplication.ShowMessage("Nome codice non valido", false);
                return false;
            }

            // SET PROPRIETA' UTENTE
            uint Byte;
            // Combo indexes 0, 1 and 2 map to 0x03, 0xBB and 0x2FFF; any other index, including
            // -1, falls back to 0xBB.
            if (ComboAbilitazioniCodice.SelectedIndex == 0)
                Byte = 0x03;
            else if (ComboAbilitazioniCodice.SelectedIndex == 1)
                Byte = 0xBB;
            else if (ComboAbilitazioniCodice.SelectedIndex == 2)
                // ABILITAZIONI UTENTE VIP
                Byte = 0x2FFF;
            else
                Byte = 0xBB;

            // AGGIUNTA GESTIONE PROPRIETA NEL CASO LO CODIFICA PROPRIETA
            if ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C] & 0x80_00_00_00) != 0)
                Byte |= 0x80_00_00_00;
            else if ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C] & (0x20_00_00_00)) != 0)
                Byte |= 0x20_00_00_00;

            // Replaces the whole level, so bits other than the chosen pattern and the one carried
            // flag are cleared, 0x80000000 winning over 0x20000000; e.g. a stored 0x20000003 with
            // index 2 becomes 0x20002FFF.
            ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C] = Byte;
            return true;
        }

        private void TxtUsciteAllarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The picker starts from the stored mask and writes back only on DialogResult true;
            // cancelling leaves the slot unchanged.
            FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCodiceUscite[C]);
            frm.ShowDialog();
            if(frm.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgCodiceUscite[C] = frm.Output;
                TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(frm.Output);
            }
        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same pattern as the outputs picker, using the groups array.
            FrmSelezioneGruppi frm = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[C]);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[C] = frm.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi, false);
            }
        }

        private void BtImpostaCodice_Click(object sender, RoutedEventArgs e)
        {
            //Imposto codice
            FrmImpostaCodice frm = new FrmImpostaCodice();
            frm.Owner = this;
            frm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            frm.ShowDialog();

            //Verifica codice
            if (frm.DialogResult == true)
            {
                uint codice = frm.Codice;
                bool isProxy = frm.IsProxy;
                // A code already in use is rejected before anything is written to the slot.
                if (ClsApplication.CodicePresente(codice) == true)
                {
                    ClsApplication.ShowMessage("Codice già utilizzato", true);
                    return;
                }

                if (isProxy == true)
                {
                    ClsApplication.Centrale.prog.PrgCodiceNumero[C] = codice;
                    // Clearing bit 31 first makes the proxy flag reflect only the type chosen
                    // last; 0x20000000 and the low permission bits are kept.
                    ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C] &= 0x7FFFFFFF; //MODE TYPE
                    ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C] |= 0x80_00_00_00;
                }
                else
                {
                    ClsApplication.Centrale.prog.PrgCodiceNumero[C] = codice;
                    ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C] &= 0x7FFFFFFF; //MODE TYPE
                }

                //Scrittura in maschera
                ImgTipoLinea.Source = ClsApplication.ImmagineTipoCodice(ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C]);
                // Same display rule as in LoadDataFromProgramming.
                if (ClsApplication.Centrale.prog.PrgCodiceNumero[C] == 4294967295)
                    TxtCodice.Text = ("-");
                else
                    TxtCodice.Text = ClsApplication.TipoCodice(ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[C]);
            }
        }
    }
}
