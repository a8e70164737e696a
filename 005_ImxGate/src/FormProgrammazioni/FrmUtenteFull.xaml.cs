/*
 * Shows and edits the programming of one user code in a WPF window, reading from and writing to
 * the shared ClsApplication.Centrale.prog arrays at index C. On load, LoadDataFromProgramming
 * copies the code's name, groups, outputs, time window, day masks, flags and access-level bits
 * into the controls, and SetForm shows or hides the crypto fields. Checkbox and name changes are
 * packed back into prog by DatiCorretti, which runs both before switching to another user and
 * before a save. The selector dialogs, the code dialog and the day buttons write into prog as soon
 * as they are confirmed or clicked. Cancel only closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ImxGate.Cls;
using ImxGate.FormsUtils;

namespace ImxGate.FormProgrammazioni
{
    public partial class FrmUtenteFull : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded finishes, so the selection handlers ignore the
        /// SelectionChanged events raised while the combo is filled and its index is set.
        /// </summary>
        private bool FormLoaded;

        /// <summary>
        /// Zero-based index of the current user. It is used for every Prg* array and for the name
        /// lookup, and it tracks ComboLinea.SelectedIndex.
        /// </summary>
        public int C;

        #region Constructor

        /// <summary>
        /// IndexCanale becomes the starting index C. The default of 0 opens the first entry.
        /// </summary>
        public FrmUtenteFull(int IndexCanale = 0)
        {
            this.InitializeComponent();
            this.C = IndexCanale;
        }

        #endregion

        #region Form methods

        #region Form events

        /// <summary>
        /// The data is loaded first. The combo is then refilled and its index set again, and
        /// FormLoaded is raised last so none of these steps trigger the channel-switch handler.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoadDataFromProgramming();
            ClsLiveHelp.AddHelpEventMouseUp(this);
            // The entries are the 1-based numbers 1..MaxUtenti, so list index i matches user i+1
            // and the same value as C. For example, MaxUtenti = 3 gives the items 1, 2, 3, and C =
            // 2 selects "3".
            this.ComboLinea.Items.Clear();
            for (int i = 0; i < ClsApplication.Centrale.MaxUtenti; i++)
            {
                int num = i + 1;
                this.ComboLinea.Items.Add(num);
            }
            this.ComboLinea.SelectedIndex = this.C;
            this.SetForm();
            this.FormLoaded = true;
        }

        /// <summary>
        /// Removes the help handler added in Window_Loaded, so each open/close pair attaches and
        /// detaches it once.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ClsLiveHelp.RemoveHelpEventMouseUp(this);
        }

        #endregion

        #region Load programming

        /// <summary>
        /// Fills every control from the prog arrays at index C. If any line throws, the message is
        /// logged, the method stops, and the controls after the failing line keep their previous
        /// contents.
        /// </summary>
        private void LoadDataFromProgramming()
        {
            try
            {
                this.ComboLinea.SelectedIndex = this.C;
                this.TxtNomeCodice.Text = ClsApplication.GetCodiceName(this.C).Trim().Replace("\0", "");
                this.TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[this.C], false);
                this.TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCodiceUscite[this.C]);
                // A code number equal to uint.MaxValue is shown as a dash. Any other value shows
                // the text TipoCodice derives from the access level.
                if (ClsApplication.Centrale.prog.PrgCodiceNumero[this.C] == uint.MaxValue)
                {
                    this.TxtCodice.Text = "-";
                }
                else
                {
                    this.TxtCodice.Text = ClsApplication.TipoCodice(ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C]);
                }
                this.ImgTipoLinea.Source = (System.Windows.Media.ImageSource)ClsApplication.ImmagineTipoCodice(ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C]);
                // Only the low 16 bits of the code number are shown. For example, 0x0001E240 &
                // 0xFFFF = 0xE240, which is displayed as 57920.
                this.TxtIdCrypto.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgCodiceNumero[this.C] & 0xFFFFu);
                this.TxtGruppiP1.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCodiceGruppiParziale1[this.C], false);
                this.TxtGruppiP2.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgCodiceGruppiParziale2[this.C], false);
                this.TxtUsciteP1.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale1[this.C]);
                this.TxtUsciteP2.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale2[this.C]);
                // SetGiorniPermesso also writes the normalised permit mask back into prog, so
                // loading a user can change its stored data.
                this.SetGiorniPermesso();
                this.TxtOrarioDa.Text = ClsApplication.GetStringOrario(ClsApplication.Centrale.prog.PrgCodiceAttivoDa[this.C]);
                this.TxtOrarioA.Text = ClsApplication.GetStringOrario(ClsApplication.Centrale.prog.PrgCodiceAttivoA[this.C]);
                // Bits 0 and 1 of the 16-bit flag word map to these two checkboxes. DatiCorretti
                // writes them back with the same masks.
                this.ChkAccensioneSemprePermessa.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceFlags[this.C] & 1) != 0);
                this.ChkControlloRemotoCodice.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceFlags[this.C] & 2) != 0);
                // Access-level bits 0 through 13 (values 1 to 8192) map one-to-one to the
                // checkboxes below. DatiCorretti rebuilds them with exactly the same values, so
                // the two lists must stay in step.
                this.ChkAccensione.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 1U) != 0U);
                this.ChkSpegnimento.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 2U) != 0U);
                this.ChkProgrammazione.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 4U) != 0U);
                this.ChkMemoriaEventi.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 8U) != 0U);
                this.ChkArrestoChiamate.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 16U) != 0U);
                this.ChkTelegestione.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 32U) != 0U);
                this.ChkProgrammaOrologio.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 64U) != 0U);
                this.ChkProgrammazioneCanali.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 128U) != 0U);
                this.ChkAbilitazioniManuali.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 256U) != 0U);
                this.ChkProgrammaCodici.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 512U) != 0U);
                this.ChkProgrammaNumeriTelefonici.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 1024U) != 0U);
                this.ChkBloccoTamper.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 2048U) != 0U);
                this.ChkPanicoRapina.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 4096U) != 0U);
                this.ChkProgrammazioneApp.IsChecked = ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 8192U) != 0U);
                this.SetForm();
            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile("FrmUtenteFull", "LoadDataFromProgramming", "-", ex.Message, false);
            }
        }

        /// <summary>
        /// Reads bit 0x20000000 of the stored access level, not any control. The crypto ID label,
        /// its text box and the crypto partial grid are visible only when that bit is set, and
        /// hidden (still taking layout space) otherwise.
        /// </summary>
        private void SetForm()
        {
            if ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 536870912U) != 0U)
            {
                this.LbIdCrypto.Visibility = Visibility.Visible;
                this.TxtIdCrypto.Visibility = Visibility.Visible;
                this.GridParzialeCrypto.Visibility = Visibility.Visible;
                return;
            }
            this.LbIdCrypto.Visibility = Visibility.Hidden;
            this.TxtIdCrypto.Visibility = Visibility.Hidden;
            this.GridParzialeCrypto.Visibility = Visibility.Hidden;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Runs only after loading and with a real selection. The current user is validated and
        /// saved under the old C before C moves to the new index and that user is loaded.
        /// </summary>
        private void ComboCanale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.FormLoaded == false)
            {
                return;
            }
            if (this.ComboLinea.SelectedIndex == -1)
            {
                return;
            }
            // If validation fails, the combo is put back on the old index. The handler is detached
            // during the revert so the reset does not re-enter this method and validate again.
            if (this.DatiCorretti() == false)
            {
                this.ComboLinea.SelectionChanged -= this.ComboCanale_SelectionChanged;
                this.ComboLinea.SelectedIndex = this.C;
                this.ComboLinea.SelectionChanged += this.ComboCanale_SelectionChanged;
                return;
            }
            this.C = this.ComboLinea.SelectedIndex;
            this.LoadDataFromProgramming();
        }

        /// <summary>
        /// Only redraws the crypto visibility once loaded. SetForm reads prog, so the combo value
        /// itself does not affect the result.
        /// </summary>
        private void ComboAttivazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.FormLoaded == false)
            {
                return;
            }
            this.SetForm();
        }

        /// <summary>
        /// The window closes with DialogResult true only when DatiCorretti accepts and stores the
        /// data. On failure it stays open after the message.
        /// </summary>
        private void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
        {
            if (this.DatiCorretti() == false)
            {
                return;
            }
            base.DialogResult = new bool?(true);
            base.Close();
        }

        /// <summary>
        /// Only closes with false. Values already written into prog by the selector dialogs, the
        /// code dialog, the day buttons, or an earlier DatiCorretti during a user switch are not
        /// rolled back here.
        /// </summary>
        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = new bool?(false);
            base.Close();
        }

        /// <summary>
        /// Validates the name and packs the checkboxes into prog at index C, returning false only
        /// when the name check fails. The name is stored before the flags and access level are
        /// rebuilt, so a failed name leaves those two untouched.
        /// </summary>
        private bool DatiCorretti()
        {
            // The trimmed name is checked with the limits 16 and 1 and stored through
            // AdjustStringLength with 16. An empty name shows the message and stops.
            if (ClsApplication.CheckStringLength(this.TxtNomeCodice.Text.Trim(), 16, 1))
            {
                ClsApplication.SetCodiceName(this.C, ClsApplication.AdjustStringLength(this.TxtNomeCodice.Text.Trim(), 16, true));
            }
            else
            {
                ClsApplication.ShowMessage("Nome codice non valido", false);
                return false;
            }
            // The flag word is rebuilt from zero, so only bits 0 and 1 can survive a save. Any
            // other bit previously stored in PrgCodiceFlags is cleared.
            ushort num = 0;
            if (this.ChkAccensioneSemprePermessa.IsChecked == true)
            {
                num |= 1;
            }
            if (this.ChkControlloRemotoCodice.IsChecked == true)
            {
                num |= 2;
            }
            ClsApplication.Centrale.prog.PrgCodiceFlags[this.C] = num;
            // The access level is rebuilt from zero using the same bit values that
            // LoadDataFromProgramming reads.
            uint num2 = 0U;
            if (this.ChkAccensione.IsChecked == true)
            {
                num2 |= 1U;
            }
            if (this.ChkSpegnimento.IsChecked == true)
            {
                num2 |= 2U;
            }
            if (this.ChkProgrammazione.IsChecked == true)
            {
                num2 |= 4U;
            }
            if (this.ChkMemoriaEventi.IsChecked == true)
            {
                num2 |= 8U;
            }
            if (this.ChkArrestoChiamate.IsChecked == true)
            {
                num2 |= 16U;
            }
            if (this.ChkTelegestione.IsChecked == true)
            {
                num2 |= 32U;
            }
            if (this.ChkProgrammaOrologio.IsChecked == true)
            {
                num2 |= 64U;
            }
            if (this.ChkProgrammazioneCanali.IsChecked == true)
            {
                num2 |= 128U;
            }
            if (this.ChkAbilitazioniManuali.IsChecked == true)
            {
                num2 |= 256U;
            }
            if (this.ChkProgrammaCodici.IsChecked == true)
            {
                num2 |= 512U;
            }
            if (this.ChkProgrammaNumeriTelefonici.IsChecked == true)
            {
                num2 |= 1024U;
            }
            if (this.ChkBloccoTamper.IsChecked == true)
            {
                num2 |= 2048U;
            }
            if (this.ChkPanicoRapina.IsChecked == true)
            {
                num2 |= 4096U;
            }
            if (this.ChkProgrammazioneApp.IsChecked == true)
            {
                num2 |= 8192U;
            }
            // Only one of the two high bits is carried over from the stored value, with 0x80000000
            // taking precedence. For example, a stored 0xA0000005 with Accensione and
            // Programmazione checked becomes 0x80000005. Every other bit outside 0–13 is dropped.
            if ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 0x80000000U) > 0U)
            {
                num2 |= 0x80000000U;
            }
            else if ((ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] & 0x20000000U) > 0U)
            {
                num2 |= 0x20000000U;
            }
            ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] = num2;
            return true;
        }

        /// <summary>
        /// Opens the output selector seeded with the stored value. Only a DialogResult of exactly
        /// true writes the selector's Output into prog and refreshes the text; false or null
        /// (closed without choosing) changes nothing.
        /// </summary>
        private void TxtUsciteAllarme_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrmSelezioneUscite frmSelezioneUscite = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCodiceUscite[this.C]);
            frmSelezioneUscite.ShowDialog();
            bool? dialogResult = frmSelezioneUscite.DialogResult;
            bool flag = true;
            // This comparison equals dialogResult == true: GetValueOrDefault turns null into
            // false, and the null check excludes it as well.
            if (dialogResult.GetValueOrDefault() == flag & dialogResult != null)
            {
                ClsApplication.Centrale.prog.PrgCodiceUscite[this.C] = frmSelezioneUscite.Output;
                this.TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(frmSelezioneUscite.Output);
            }
        }

        /// <summary>
        /// Same confirm-only pattern as the output selector, applied to the group association.
        /// Gruppi is written straight into prog without waiting for a save.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrmSelezioneGruppi frmSelezioneGruppi = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[this.C]);
            frmSelezioneGruppi.ShowDialog();
            bool? dialogResult = frmSelezioneGruppi.DialogResult;
            bool flag = true;
            if (dialogResult.GetValueOrDefault() == flag & dialogResult != null)
            {
                ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[this.C] = frmSelezioneGruppi.Gruppi;
                this.TxtGruppi.Text = ClsApplication.GetGruppiString(frmSelezioneGruppi.Gruppi, false);
            }
        }

        /// <summary>
        /// Opens the code entry dialog centred on this window. A confirmed code is rejected with a
        /// message if CodicePresente reports it as already used, and nothing is stored in that
        /// case.
        /// </summary>
        private void BtImpostaCodice_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostaCodice frmImpostaCodice = new FrmImpostaCodice();
            frmImpostaCodice.Owner = this;
            frmImpostaCodice.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            frmImpostaCodice.ShowDialog();
            bool? dialogResult = frmImpostaCodice.DialogResult;
            bool flag = true;
            if (dialogResult.GetValueOrDefault() == flag & dialogResult != null)
            {
                uint codice = frmImpostaCodice.Codice;
                bool isProxy = frmImpostaCodice.IsProxy;
                if (ClsApplication.CodicePresente(codice))
                {
                    ClsApplication.ShowMessage("Codice già utilizzato", true);
                    return;
                }
                // Both branches store the number and clear bit 31 (2147483647 = 0x7FFFFFFF). Only
                // the proxy branch then sets it again (2147483648 = 0x80000000). Bit 0x20000000 is
                // left as it was.
                if (isProxy)
                {
                    ClsApplication.Centrale.prog.PrgCodiceNumero[this.C] = codice;
                    ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] &= 2147483647U;
                    ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] |= 2147483648U;
                }
                else
                {
                    ClsApplication.Centrale.prog.PrgCodiceNumero[this.C] = codice;
                    ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C] &= 2147483647U;
                }
                // The image and code text are refreshed from the updated access level and number,
                // using the same dash rule as loading.
                this.ImgTipoLinea.Source = (System.Windows.Media.ImageSource)ClsApplication.ImmagineTipoCodice(ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C]);
                if (ClsApplication.Centrale.prog.PrgCodiceNumero[this.C] == uint.MaxValue)
                {
                    this.TxtCodice.Text = "-";
                    return;
                }
                this.TxtCodice.Text = ClsApplication.TipoCodice(ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[this.C]);
            }
        }

        /// <summary>
        /// Confirm-only group selection for the first partial set. It is written to
        /// PrgCodiceGruppiParziale1 at once.
        /// </summary>
        private void TxtGruppiP1_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrmSelezioneGruppi frmSelezioneGruppi = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgCodiceGruppiParziale1[this.C]);
            frmSelezioneGruppi.ShowDialog();
            bool? dialogResult = frmSelezioneGruppi.DialogResult;
            bool flag = true;
            if (dialogResult.GetValueOrDefault() == flag & dialogResult != null)
            {
                ClsApplication.Centrale.prog.PrgCodiceGruppiParziale1[this.C] = frmSelezioneGruppi.Gruppi;
                this.TxtGruppiP1.Text = ClsApplication.GetGruppiString(frmSelezioneGruppi.Gruppi, false);
            }
        }

        /// <summary>
        /// Same as the first partial set, but reads and writes PrgCodiceGruppiParziale2.
        /// </summary>
        private void TxtGruppiP2_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrmSelezioneGruppi frmSelezioneGruppi = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgCodiceGruppiParziale2[this.C]);
            frmSelezioneGruppi.ShowDialog();
            bool? dialogResult = frmSelezioneGruppi.DialogResult;
            bool flag = true;
            if (dialogResult.GetValueOrDefault() == flag & dialogResult != null)
            {
                ClsApplication.Centrale.prog.PrgCodiceGruppiParziale2[this.C] = frmSelezioneGruppi.Gruppi;
                this.TxtGruppiP2.Text = ClsApplication.GetGruppiString(frmSelezioneGruppi.Gruppi, false);
            }
        }

        /// <summary>
        /// Confirm-only output selection for the first partial key. It is written to
        /// PrgCodiceUscitaTastoParziale1 at once.
        /// </summary>
        private void TxtUsciteP1_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrmSelezioneUscite frmSelezioneUscite = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale1[this.C]);
            frmSelezioneUscite.ShowDialog();
            bool? dialogResult = frmSelezioneUscite.DialogResult;
            bool flag = true;
            if (dialogResult.GetValueOrDefault() == flag & dialogResult != null)
            {
                ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale1[this.C] = frmSelezioneUscite.Output;
                this.TxtUsciteP1.Text = ClsApplication.GetUsciteString(frmSelezioneUscite.Output);
            }
        }

        /// <summary>
        /// Same as the first partial key, but for PrgCodiceUscitaTastoParziale2.
        /// </summary>
        private void TxtUsciteP2_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrmSelezioneUscite frmSelezioneUscite = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale2[this.C]);
            frmSelezioneUscite.ShowDialog();
            bool? dialogResult = frmSelezioneUscite.DialogResult;
            bool flag = true;
            if (dialogResult.GetValueOrDefault() == flag & dialogResult != null)
            {
                ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale2[this.C] = frmSelezioneUscite.Output;
                this.TxtUsciteP2.Text = ClsApplication.GetUsciteString(frmSelezioneUscite.Output);
            }
        }

        /// <summary>
        /// Opens the time selector with the stored start value. A confirmed Orario is stored in
        /// PrgCodiceAttivoDa and shown through GetStringOrario.
        /// </summary>
        private void TxtOrarioDa_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrmSelezioneOrario frmSelezioneOrario = new FrmSelezioneOrario(ClsApplication.Centrale.prog.PrgCodiceAttivoDa[this.C]);
            frmSelezioneOrario.ShowDialog();
            bool? dialogResult = frmSelezioneOrario.DialogResult;
            bool flag = true;
            if (dialogResult.GetValueOrDefault() == flag & dialogResult != null)
            {
                ClsApplication.Centrale.prog.PrgCodiceAttivoDa[this.C] = frmSelezioneOrario.Orario;
                this.TxtOrarioDa.Text = ClsApplication.GetStringOrario(frmSelezioneOrario.Orario);
            }
        }

        /// <summary>
        /// Same pattern for the end of the window, stored in PrgCodiceAttivoA.
        /// </summary>
        private void TxtOrarioA_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrmSelezioneOrario frmSelezioneOrario = new FrmSelezioneOrario(ClsApplication.Centrale.prog.PrgCodiceAttivoA[this.C]);
            frmSelezioneOrario.ShowDialog();
            bool? dialogResult = frmSelezioneOrario.DialogResult;
            bool flag = true;
            if (dialogResult.GetValueOrDefault() == flag & dialogResult != null)
            {
                ClsApplication.Centrale.prog.PrgCodiceAttivoA[this.C] = frmSelezioneOrario.Orario;
                this.TxtOrarioA.Text = ClsApplication.GetStringOrario(frmSelezioneOrario.Orario);
            }
        }

        /// <summary>
        /// Uses seven day bits (0x01 to 0x40), each with a Permesso/Blocco button pair. First it
        /// clears the permit bit wherever both masks have it, so blocking wins. Then it colours the
        /// buttons from the permit mask alone.
        /// </summary>
        private void SetGiorniPermesso()
        {
            byte prgCodiceGiorniPermesso = ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[this.C];
            byte prgCodiceGiorniBlocco = ClsApplication.Centrale.prog.PrgCodiceGiorniBlocco[this.C];
            // Each XOR runs only when the bit is known to be set, so it acts as a clear. For
            // example, permit 0x03 with block 0x02 becomes permit 0x01.
            if ((prgCodiceGiorniPermesso & 1) > 0 && (prgCodiceGiorniBlocco & 1) > 0)
            {
                prgCodiceGiorniPermesso ^= 1;
            }
            if ((prgCodiceGiorniPermesso & 2) > 0 && (prgCodiceGiorniBlocco & 2) > 0)
            {
                prgCodiceGiorniPermesso ^= 2;
            }
            if ((prgCodiceGiorniPermesso & 4) > 0 && (prgCodiceGiorniBlocco & 4) > 0)
            {
                prgCodiceGiorniPermesso ^= 4;
            }
            if ((prgCodiceGiorniPermesso & 8) > 0 && (prgCodiceGiorniBlocco & 8) > 0)
            {
                prgCodiceGiorniPermesso ^= 8;
            }
            if ((prgCodiceGiorniPermesso & 0x10) > 0 && (prgCodiceGiorniBlocco & 0x10) > 0)
            {
                prgCodiceGiorniPermesso ^= 0x10;
            }
            if ((prgCodiceGiorniPermesso & 0x20) > 0 && (prgCodiceGiorniBlocco & 0x20) > 0)
            {
                prgCodiceGiorniPermesso ^= 0x20;
            }
            if ((prgCodiceGiorniPermesso & 0x40) > 0 && (prgCodiceGiorniBlocco & 0x40) > 0)
            {
                prgCodiceGiorniPermesso ^= 0x40;
            }
            ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[this.C] = prgCodiceGiorniPermesso;
            // A set permit bit lights the permit button and greys the block button. A clear permit
            // bit greys the permit button and lights the block button, even when the block bit is
            // also clear.
            if ((prgCodiceGiorniPermesso & 1) > 0)
            {
                this.BtPermesso_L.Background = (System.Windows.Media.Brush)this.FindResource("SuccessBrush");
                this.BtBlocco_L.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
            }
            else
            {
                this.BtPermesso_L.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
                this.BtBlocco_L.Background = (System.Windows.Media.Brush)this.FindResource("DangerBrush");
            }
            if ((prgCodiceGiorniPermesso & 2) > 0)
            {
                this.BtPermesso_M.Background = (System.Windows.Media.Brush)this.FindResource("SuccessBrush");
                this.BtBlocco_M.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
            }
            else
            {
                this.BtPermesso_M.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
                this.BtBlocco_M.Background = (System.Windows.Media.Brush)this.FindResource("DangerBrush");
            }
            if ((prgCodiceGiorniPermesso & 4) > 0)
            {
                this.BtPermesso_Me.Background = (System.Windows.Media.Brush)this.FindResource("SuccessBrush");
                this.BtBlocco_Me.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
            }
            else
            {
                this.BtPermesso_Me.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
                this.BtBlocco_Me.Background = (System.Windows.Media.Brush)this.FindResource("DangerBrush");
            }
            if ((prgCodiceGiorniPermesso & 8) > 0)
            {
                this.BtPermesso_G.Background = (System.Windows.Media.Brush)this.FindResource("SuccessBrush");
                this.BtBlocco_G.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
            }
            else
            {
                this.BtPermesso_G.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
                this.BtBlocco_G.Background = (System.Windows.Media.Brush)this.FindResource("DangerBrush");
            }
            if ((prgCodiceGiorniPermesso & 0x10) > 0)
            {
                this.BtPermesso_V.Background = (System.Windows.Media.Brush)this.FindResource("SuccessBrush");
                this.BtBlocco_V.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
            }
            else
            {
                this.BtPermesso_V.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
                this.BtBlocco_V.Background = (System.Windows.Media.Brush)this.FindResource("DangerBrush");
            }
            if ((prgCodiceGiorniPermesso & 0x20) > 0)
            {
                this.BtPermesso_S.Background = (System.Windows.Media.Brush)this.FindResource("SuccessBrush");
                this.BtBlocco_S.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
            }
            else
            {
                this.BtPermesso_S.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
                this.BtBlocco_S.Background = (System.Windows.Media.Brush)this.FindResource("DangerBrush");
            }
            // The last day returns early from its lit branch so the fallback lines below run only
            // when its permit bit is clear.
            if ((prgCodiceGiorniPermesso & 0x40) > 0)
            {
                this.BtPermesso_D.Background = (System.Windows.Media.Brush)this.FindResource("SuccessBrush");
                this.BtBlocco_D.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
                return;
            }
            this.BtPermesso_D.Background = (System.Windows.Media.Brush)this.FindResource("BorderBrush");
            this.BtBlocco_D.Background = (System.Windows.Media.Brush)this.FindResource("DangerBrush");
        }

        /// <summary>
        /// Marks one day as permitted. If the permit bit is already set, nothing changes. Otherwise
        /// the matching block bit is cleared (the XOR runs only when it is set) and the permit bit
        /// is set. For example, _Giorno 4 with permit 0x01 and block 0x04 gives permit 0x05 and
        /// block 0x00.
        /// </summary>
        private void AttivaPermesso(byte _Giorno)
        {
            byte prgCodiceGiorniPermesso = ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[this.C];
            byte prgCodiceGiorniBlocco = ClsApplication.Centrale.prog.PrgCodiceGiorniBlocco[this.C];
            if ((prgCodiceGiorniPermesso & _Giorno) == 0)
            {
                if ((prgCodiceGiorniBlocco & _Giorno) > 0)
                {
                    prgCodiceGiorniBlocco ^= _Giorno;
                }
                prgCodiceGiorniPermesso |= _Giorno;
            }
            ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[this.C] = prgCodiceGiorniPermesso;
            ClsApplication.Centrale.prog.PrgCodiceGiorniBlocco[this.C] = prgCodiceGiorniBlocco;
        }

        /// <summary>
        /// Mirror of AttivaPermesso. If the block bit is unset, the permit bit is cleared and the
        /// block bit is set, so a day never ends up in both masks through these buttons.
        /// </summary>
        private void AttivaBlocco(byte _Giorno)
        {
            byte prgCodiceGiorniPermesso = ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[this.C];
            byte prgCodiceGiorniBlocco = ClsApplication.Centrale.prog.PrgCodiceGiorniBlocco[this.C];
            if ((prgCodiceGiorniBlocco & _Giorno) == 0)
            {
                if ((prgCodiceGiorniPermesso & _Giorno) > 0)
                {
                    prgCodiceGiorniPermesso ^= _Giorno;
                }
                prgCodiceGiorniBlocco |= _Giorno;
            }
            ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[this.C] = prgCodiceGiorniPermesso;
            ClsApplication.Centrale.prog.PrgCodiceGiorniBlocco[this.C] = prgCodiceGiorniBlocco;
        }

        /// <summary>
        /// Each day button passes its single bit and then redraws all seven pairs, because
        /// SetGiorniPermesso both normalises the masks and sets the colours.
        /// </summary>
        private void BtPermesso_L_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaPermesso(1);
            this.SetGiorniPermesso();
        }

        private void BtPermesso_M_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaPermesso(2);
            this.SetGiorniPermesso();
        }

        private void BtPermesso_Me_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaPermesso(4);
            this.SetGiorniPermesso();
        }

        private void BtPermesso_G_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaPermesso(8);
            this.SetGiorniPermesso();
        }

        private void BtPermesso_V_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaPermesso(16);
            this.SetGiorniPermesso();
        }

        private void BtPermesso_S_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaPermesso(32);
            this.SetGiorniPermesso();
        }

        private void BtPermesso_D_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaPermesso(64);
            this.SetGiorniPermesso();
        }

        /// <summary>
        /// The block buttons use the same bit values as the permit buttons, in the same day order.
        /// The first pair works on 0x01 and the last on 0x40.
        /// </summary>
        private void BtBlocco_L_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaBlocco(1);
            this.SetGiorniPermesso();
        }

        private void BtBlocco_M_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaBlocco(2);
            this.SetGiorniPermesso();
        }

        private void BtBlocco_Me_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaBlocco(4);
            this.SetGiorniPermesso();
        }

        private void BtBlocco_G_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaBlocco(8);
            this.SetGiorniPermesso();
        }

        private void BtBlocco_V_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaBlocco(16);
            this.SetGiorniPermesso();
        }

        private void BtBlocco_S_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaBlocco(32);
            this.SetGiorniPermesso();
        }

        /// <summary>
        /// The last block button works on 0x40, the highest of the seven day bits. Bit 0x80 of
        /// either mask is never read or changed in this window.
        /// </summary>
        private void BtBlocco_D_Click(object sender, RoutedEventArgs e)
        {
            this.AttivaBlocco(64);
            this.SetGiorniPermesso();
        }

        #endregion

        #endregion
    }
}
