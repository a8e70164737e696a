/*
 * Shows a dialog that edits one of 16 phone contact entries inside the shared programming held in
 * ClsApplication.Centrale.prog. Window_Loaded reads entry N into the controls and fills the
 * contact combo. Picking another contact changes N and reloads the controls without writing the
 * previous entry back. Saving runs DatiCorretti, which writes every control into the programming,
 * then closes with DialogResult true. The group choice is edited in a separate dialog and kept in
 * GruppiSelezionati until save.
 */
using ImxGate.FormsUtils;
using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ImxGate.FormProgrammazioni
{
    /// <summary>
    /// Interaction logic for FrmNumeroTelefonico.xaml
    /// </summary>
    public partial class FrmNumeroTelefonico : Window
    {

        /// <summary>
        /// Window_Loaded clears ComboUtente and sets its SelectedIndex, and both can raise
        /// SelectionChanged. Until this flag is true, that handler returns early instead of
        /// reloading.
        /// </summary>
        bool FormLoaded = false;

        /// <summary>
        /// Last confirmed group selection for contact N, written to the programming only on save.
        /// </summary>
        byte? GruppiSelezionati = null;


        /// <summary>
        /// Zero-based contact index. It is used as an index into the per-contact arrays and as the
        /// bit position in the 16-bit enable masks, so it must stay in 0..15.
        /// </summary>
        public int N = 0;

        /// <summary>
        /// IndexNumero is stored before Loaded fires, so the first LoadDataFromProgramming call
        /// reads the requested entry.
        /// </summary>
        public FrmNumeroTelefonico(int IndexNumero = 0)
        {
            InitializeComponent();
            N = IndexNumero;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs while FormLoaded is still false, so the combo setup below cannot trigger a
            // second reload.
            LoadDataFromProgramming();

            // Aggiorna i numeri dei canali
            ComboUtente.Items.Clear();
            for (int i = 0; i < 16; i++)
            {
                // Combo item i shows i+1, so the displayed numbers are 1..16 while SelectedIndex
                // stays equal to N.
                ComboUtente.Items.Add(i + 1);
            }
            ComboUtente.SelectedIndex = N;

            FormLoaded = true;

        }

        /// <summary>
        /// Fills every control from entry N. GruppiSelezionati is reset first so a pending group
        /// choice for one contact is not saved onto another.
        /// </summary>
        private void LoadDataFromProgramming()
        {
            GruppiSelezionati = null;
            try
            {
                // Dati del canale
                TxtNome.Text = ClsApplication.GetNomeNumeroTelefonico(N).Trim().Replace("\0", "");
                // Trim removes only whitespace, so NUL padding is stripped separately by Replace.
                // For example, "Rossi\0\0" becomes "Rossi".
                TxtNumero.Text = ClsApplication.GetNumeroTelefonico(N).Trim().Replace("\0", "");
                TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCommGruppi[N], false);
                // The stored byte is used directly as the combo index, so the combo items must be
                // in the same order as the stored codes.
                ComboProtocollo.SelectedIndex = (int)ClsApplication.Centrale.prog.PrgCommProtocolli[N];
                ComboPriorità.SelectedIndex = (int)ClsApplication.Centrale.prog.PrgCommPrioritaChiamata[N];

                //Dati chiamata vocale
                ChkMtvAllarmi.IsChecked =  ((ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] & (1 << 0)) != 0);
                // PrgCommMotiviChiamata[N] is a per-contact bitfield. Bit 0 is alarms, 1
                // technical, 2 system status, 3 robbery, 4 power and 5 exclusions, so a value of
                // 0x09 checks Allarmi and Rapina.
                ChkMtvTecnici.IsChecked = ((ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] & (1 << 1)) != 0);
                ChkMtvStatoSistema.IsChecked = ((ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] & (1 << 2)) != 0);
                ChkMtvRapina.IsChecked = ((ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] & (1 << 3)) != 0);
                ChkMtvAlimentazioni.IsChecked = ((ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] & (1 << 4)) != 0);
                ChkMtvEsclusioni.IsChecked = ((ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] & (1 << 5)) != 0);

                // Dati abilitazione
                ChkAbiParziale.IsChecked =  ((ClsApplication.Centrale.prog.PrgCommParziali & (ushort)Math.Pow(2, N)) != 0);
                // The enable flags are 16-bit masks shared by all contacts, with one bit per
                // contact. Math.Pow(2, N) selects bit N, so N = 3 tests 0x0008.
                ChkAbiLimitazione.IsChecked = ((ClsApplication.Centrale.prog.PrgCommLimitazioneChiamate & (ushort)Math.Pow(2, N)) != 0);
                ChkAbiRapina.IsChecked = ((ClsApplication.Centrale.prog.PrgCommRapina & (ushort)Math.Pow(2, N)) != 0);
                ChkAbiComandiSms.IsChecked = ((ClsApplication.Centrale.prog.PrgCommAbilitatiComandiSms & (ushort)Math.Pow(2, N)) != 0);
                ChkAbiCheckSms.IsChecked = ((ClsApplication.Centrale.prog.PrgCommAbilitatiSmsCheck & (ushort)Math.Pow(2, N)) != 0);
                ChkAbiSopravvivenza.IsChecked = ((ClsApplication.Centrale.prog.PrgCommAbilitatiSopravvivenza & (ushort)Math.Pow(2, N)) != 0);
                ChkAbiRing.IsChecked = ((ClsApplication.Centrale.prog.PrgCommAbilitatiRingSopravvivenza & (ushort)Math.Pow(2, N)) != 0);
                ChkAbiGprs.IsChecked = ((ClsApplication.Centrale.prog.PrgCommAbilitatiGprs & (ushort)Math.Pow(2, N)) != 0);
                ChkAbiZenlelixCloud.IsChecked = ((ClsApplication.Centrale.prog.PrgCommAbilitatiAppCloud & (ushort)Math.Pow(2, N)) != 0);
            }
            catch (Exception ex)
            {
                // A failure is logged and swallowed. Controls set before the exception show entry
                // N, while the rest keep whatever they showed before.
                ClsApplication.SaveLogsFile("FrmNumeroTelefonico", "LoadDataFromProgramming", "-", ex.Message, false);
            }


        }

        private void ComboCanale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded)
            {
                return;
            }
            // SelectedIndex is -1 when the combo has no selection; reloading then would leave N
            // without a valid entry.
            if (ComboUtente.SelectedIndex == -1)
            {
                return;
            }
            // Switching contacts discards unsaved edits on screen, because nothing is written to
            // the programming before this reload.
            N = ComboUtente.SelectedIndex;
            LoadDataFromProgramming();
        }

        private void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
        {
            // DatiCorretti does the writing itself, so the values are already in the shared
            // programming before DialogResult is set.
            if (!DatiCorretti())
            {
                return;
            }
            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            // Cancel changes nothing in the programming, since writes happen only in DatiCorretti.
            DialogResult = false;
            Close();
        }


        /// <summary>
        /// Copies every control back into entry N of the programming and returns true. No input is
        /// checked in this method before the values are written.
        /// </summary>
        private bool DatiCorretti()
        {
            ClsApplication.SetNomeNumeroTelefonico(N,TxtNome.Text);
            ClsApplication.SetNumeroTelefonico(N, TxtNumero.Text);
            // Null means the group dialog was never confirmed, so the stored groups for N are left
            // as they are.
            if (GruppiSelezionati != null)
            {
                ClsApplication.Centrale.prog.PrgCommGruppi[N] = GruppiSelezionati.Value;
            }
            ClsApplication.Centrale.prog.PrgCommProtocolli[N] = (byte)ComboProtocollo.SelectedIndex;
            ClsApplication.Centrale.prog.PrgCommPrioritaChiamata[N] = (byte)ComboPriorità.SelectedIndex;
            // The byte is rebuilt from zero, so bits 6 and 7 of the stored value end up cleared
            // after a save.
            byte mtv = 0;
            if (ChkMtvAllarmi.IsChecked == true)
            {
                mtv |= (1 << 0);
            }
            if (ChkMtvTecnici.IsChecked == true)
            {
                mtv |= (1 << 1);
            }
            if (ChkMtvStatoSistema.IsChecked == true)
            {
                mtv |= (1 << 2);
            }
            if (ChkMtvRapina.IsChecked == true)
            {
                mtv |= (1 << 3);
            }
            if (ChkMtvAlimentazioni.IsChecked == true)
            {
                mtv |= (1 << 4);
            }
            if (ChkMtvEsclusioni.IsChecked == true)
            {
                mtv |= (1 << 5);
            }

            ClsApplication.Centrale.prog.PrgCommMotiviChiamata[N] = mtv;

            // ora gestisco le abilitazioni checkbox
            ushort bitSelect = (ushort)Math.Pow(2, N);
            // Each enable flag sets bit N with OR when checked. When unchecked, XOR is applied
            // only if the bit is set, which clears it without touching other contacts. For
            // example, with N = 2, bitSelect is 4, and an unchecked mask of 0x0006 becomes 0x0002.
            if (ChkAbiParziale.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommParziali |= bitSelect;
            }
            else
            {                
                if ((ClsApplication.Centrale.prog.PrgCommParziali & bitSelect) != 0)
                {
                    ClsApplication.Centrale.prog.PrgCommParziali ^= bitSelect;
                }
            }

            if (ChkAbiLimitazione.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommLimitazioneChiamate |= bitSelect;
            }
            else
            {
                if ((ClsApplication.Centrale.prog.PrgCommLimitazioneChiamate & bitSelect) != 0)
                {
                    ClsApplication.Centrale.prog.PrgCommLimitazioneChiamate ^= bitSelect;
                }
            }

            if (ChkAbiRapina.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommRapina |= bitSelect;
            }
            else
            {
                if ((ClsApplication.Centrale.prog.PrgCommRapina & bitSelect) != 0)
                {
                    ClsApplication.Centrale.prog.PrgCommRapina ^= bitSelect;
                }
            }

            if (ChkAbiComandiSms.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommAbilitatiComandiSms |= bitSelect;
            }
            else
            {
                if ((ClsApplication.Centrale.prog.PrgCommAbilitatiComandiSms & bitSelect) != 0)
                {
                    ClsApplication.Centrale.prog.PrgCommAbilitatiComandiSms ^= bitSelect;
                }
            }

            if (ChkAbiCheckSms.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommAbilitatiSmsCheck |= bitSelect;
            }
            else
            {
                if ((ClsApplication.Centrale.prog.PrgCommAbilitatiSmsCheck & bitSelect) != 0)
                {
                    ClsApplication.Centrale.prog.PrgCommAbilitatiSmsCheck ^= bitSelect;
                }
            }

            if (ChkAbiSopravvivenza.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommAbilitatiSopravvivenza |= bitSelect;
            }
            else
            {
                if ((ClsApplication.Centrale.prog.PrgCommAbilitatiSopravvivenza & bitSelect) != 0)
                {
                    ClsApplication.Centrale.prog.PrgCommAbilitatiSopravvivenza ^= bitSelect;
                }
            }

            if (ChkAbiRing.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommAbilitatiRingSopravvivenza |= bitSelect;
            }
            else
            {
                if ((ClsApplication.Centrale.prog.PrgCommAbilitatiRingSopravvivenza & bitSelect) != 0)
                {
                    ClsApplication.Centrale.prog.PrgCommAbilitatiRingSopravvivenza ^= bitSelect;
                }
            }

            if (ChkAbiGprs.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommAbilitatiGprs |= bitSelect;
            }
            else
            {
                if ((ClsApplication.Centrale.prog.PrgCommAbilitatiGprs & bitSelect) != 0)
                {
                    ClsApplication.Centrale.prog.PrgCommAbilitatiGprs ^= bitSelect;
                }
            }

            // The app-cloud mask follows the same set-or-clear pattern on bit N as the flags
            // above.
            if (ChkAbiZenlelixCloud.IsChecked == true)
            {
                ClsApplication.Centrale.prog.PrgCommAbilitatiAppCloud |= bitSelect;
            }
            else
            {
                if ((ClsApplication.Centrale.prog.PrgCommAbilitatiAppCloud & bitSelect) != 0)
                {
                    ClsApplication.Centrale.prog.PrgCommAbilitatiAppCloud ^= bitSelect;
                }
            }



            // The method returns true once all writes are done; an exception thrown by a setter
            // propagates to the save handler instead.
            return true;
        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The dialog opens with the last confirmed but unsaved choice if there is one,
            // otherwise with the stored groups of N. This way, reopening it does not lose a
            // pending selection.
            FrmSelezioneGruppi FrmGruppi = new(GruppiSelezionati ?? ClsApplication.Centrale.prog.PrgCommGruppi[N]);
            FrmGruppi.ShowDialog();
            if (FrmGruppi.DialogResult == true)
            {
                // ho confermato i gruppi
                GruppiSelezionati = FrmGruppi.Gruppi;
                // Only the text and the pending value change here. The programming receives the
                // groups when the entry is saved.
                TxtGruppi.Text = ClsApplication.GetGruppiString(FrmGruppi.Gruppi, false);
            }
        }
    }
}
