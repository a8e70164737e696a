/*
 * A WPF dialog edits the programming of one wired line, index C, directly in the shared
 * ClsApplication.Centrale.prog arrays. On load it fills the controls from the arrays at C, builds
 * the line selector and sets which tabs and timing fields are shown. DatiCorretti validates the
 * controls and writes them back at C, both before Save closes the window and before the selector
 * moves to another line. The output, group and type pickers write into the arrays as soon as they
 * change, and the form keeps no copy of the old values, so Cancel only closes the window.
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
    /// Logica di interazione per FrmLinea.xaml
    /// </summary>
    public partial class FrmLinea : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded finishes, so selection handlers fired while the controls
        /// are first filled return at once and neither validate nor overwrite data.
        /// </summary>
        bool FormLoaded = false;

        /// <summary>
        /// Zero-based line index used for every Prg array access; it changes only when the line
        /// selector switches lines after a successful validation.
        /// </summary>
        public int C;

        byte TempDeviceSelected = 0;

        /// <summary>
        /// IndexCanale is not range-checked here; it is used as the starting C and as the
        /// selector's initial index.
        /// </summary>
        public FrmLinea(int IndexCanale = 0)
        {
            InitializeComponent();

            C = IndexCanale;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the selector is rebuilt, with FormLoaded still false, so the selection
            // changes it causes trigger no validation.
            LoadDataFromProgramming();

            // Clearing the items resets the selection, which is why the index is set back to C
            // after the loop.
            ComboLinea.Items.Clear();
            for (int a = 0; a < ClsApplication.Centrale.MaxLineeFilari; a++)
            {
                // Items show 1-based numbers, but the item index equals the line index: index 0
                // shows "1", so SelectedIndex can be assigned to C directly.
                ComboLinea.Items.Add(a + 1);
            }
            ComboLinea.SelectedIndex = C;

            // Also runs SetForm here because LoadDataFromProgramming skips its own call if any
            // field throws.
            SetForm();

            FormLoaded = true;
        }

        private void LoadDataFromProgramming()
        {
            // Any exception is logged with only its message; fields after the failing one keep
            // their previous contents and the window stays open.
            try
            {
                ComboLinea.SelectedIndex = C;
                TxtNomeCanale.Text = ClsApplication.GetLineaName(C);
                TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgLineaGruppi[C], false);
                // Combo positions equal the stored byte codes, and DatiCorretti casts
                // SelectedIndex back to byte, so the XAML item order must match the encoding.
                ComboStato.SelectedIndex = ClsApplication.Centrale.prog.PrgLineaStato[C];
                ComboTipo.SelectedIndex = ClsApplication.Centrale.prog.PrgLineaTipo[C];
                ComboAttivazione.SelectedIndex = ClsApplication.Centrale.prog.PrgLineaAttivazione[C];
                TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscita[C]);
                TxtTempoUscita.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaTempoUscita[C]);
                TxtTempoIngresso.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaTempoIngresso[C]);
                // The picture depends on the stored type; ComboTipo_SelectionChanged refreshes it
                // when the type changes.
                ImgTipoLinea.Source = ClsApplication.ImmagineTipoLinea(ClsApplication.Centrale.prog.PrgLineaTipo[C]);
                TxtAutoEsclusione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaAutoesclusione[C]);
                TxtInibizione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaInibizione[C]);
                ComboTipoPorta.SelectedIndex = ClsApplication.Centrale.prog.PrgLinePortType[C];
                TxtNumeroImpulsi.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaNumeroImpulsi[C]);
                TxtIntegrazioneImpulsi.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaIntegrazioneImpulsi[C]);
                // Each of the eight Attributi bits drives one checkbox, with the same masks
                // DatiCorretti uses to rebuild the byte; a stored 0x05, for example, checks
                // ChkMesaggioIngresso and ChkAllarmeSilenzioso.
                ChkMesaggioIngresso.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 0x01) != 0;
                ChkDisattivaRitardiParziale.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 0x02) != 0;
                ChkAllarmeSilenzioso.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 0x04) != 0;
                ChkEsclusioneInAccensione.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 0x08) != 0;
                ChkControlloTerminali.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 0x10) != 0;
                ChkNonMostrareApertura.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 0x20) != 0;
                ChkNoEsclusioneTimer.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 0x40) != 0;
                ChkAutoripristinoEsclusione.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 0x80) != 0;
                // Only bit 0 of AllarmeParziale and bits 0 and 1 of Flags are read; DatiCorretti
                // rebuilds these bytes from zero, so any other bits set in them are cleared on
                // save.
                ChkAllarmeParziale.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAllarmeParziale[C] & 0x01) != 0;
                ChkAntimaskGruppiAttivi.IsChecked = (ClsApplication.Centrale.prog.PrgLineaFlags[C] & 0x01) != 0;
                ChkRegistraRipristino.IsChecked = (ClsApplication.Centrale.prog.PrgLineaFlags[C] & 0x02) != 0;
                TxtUsciteTamperMask.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaTamper[C]);
                TxtUscitePreallarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[C]);
                TxtUsciteCortesia.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[C]);
                TxtUsciteAllarmeParziale.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaParziale[C]);


                // Refreshes the timing-field visibility for the activation mode just loaded,
                // because during the first load ComboAttivazione_SelectionChanged returns early.
                SetForm();
            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile("FrmLinea", "LoadDataFromProgramming", "-", ex.Message);
            }
        }

        private void SetForm()
        {
            // Easy mode only hides these tabs; their controls are still loaded, validated and
            // saved by DatiCorretti.
            if (ClsApplication.EASY_MODE)
            {
                TabFunzionamento.Visibility = Visibility.Collapsed;
                TabFlags.Visibility = Visibility.Collapsed;
                TabUscite.Visibility = Visibility.Collapsed;
            }
            else
            {
                TabFunzionamento.Visibility = Visibility.Visible;
                TabFlags.Visibility = Visibility.Visible;
                TabUscite.Visibility = Visibility.Visible;
            }

            // Items 2 and 3 are collapsed, not removed, so item indexes stay aligned with the
            // stored type codes; nothing makes them visible again.
            if (ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) == ClsApplication.EnumTipoDevice.GATE)
            {
                ((ComboBoxItem)ComboTipo.Items[2]).Visibility = Visibility.Collapsed;
                ((ComboBoxItem)ComboTipo.Items[3]).Visibility = Visibility.Collapsed;
            }

            // Entry and exit times are shown only for activation modes 1, 2 and 6. Hidden keeps
            // their layout space, and the text boxes are still validated when hidden.
            if (ComboAttivazione.SelectedIndex == 1 || ComboAttivazione.SelectedIndex == 2 || ComboAttivazione.SelectedIndex == 6)
            {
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
        }

        /// <summary>
        /// Switching lines first saves the current line at the old C, then moves C and reloads;
        /// this order keeps edits from being written to the new line.
        /// </summary>
        private void ComboCanale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded)
                return;

            // The selector reports -1 when its selection is cleared, for example by Items.Clear,
            // and there is no line to load then.
            if (ComboLinea.SelectedIndex == -1)
                return;

            if (!DatiCorretti())
            {
                // The handler is detached while the selection is restored to C, so the reverting
                // change does not run validation again and repeat the error message.
                ComboLinea.SelectionChanged -= ComboCanale_SelectionChanged;
                ComboLinea.SelectedIndex = C;
                ComboLinea.SelectionChanged += ComboCanale_SelectionChanged;
                return;
            }

            C = ComboLinea.SelectedIndex;

            LoadDataFromProgramming();
        }

        /// <summary>
        /// A new activation mode only changes which timing fields are visible; the value is stored
        /// later by DatiCorretti.
        /// </summary>
        private void ComboAttivazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded)
                return;

            SetForm();
        }

        /// <summary>
        /// The data is already in the arrays when validation passes; DialogResult true only tells
        /// the caller that Save was chosen.
        /// </summary>
        private void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti())
                return;

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Values already written by pickers, the type combo or an earlier validation stay in the
        /// arrays.
        /// </summary>
        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Checks and stores fields one at a time and returns false at the first invalid one, after
        /// showing a message. Earlier fields are already written by then: with a valid name and
        /// exit time "300", the name, type and activation are stored while the exit time and
        /// everything after it are not. The three checkbox bytes are written only when all checks
        /// pass.
        /// </summary>
        private bool DatiCorretti()
        {
            // The name is checked against 32 and 1 and stored through AdjustStringLength with 32
            // only if the check succeeds.
            if (ClsApplication.CheckStringLength(TxtNomeCanale.Text, 32, 1))
                ClsApplication.SetLineName(C, ClsApplication.AdjustStringLength(TxtNomeCanale.Text, 32));
            else
            {
                ClsApplication.ShowMessage("Nome linea non valido");
                return false;
            }

            // Type and activation are combo indexes, so they are stored without a check.
            ClsApplication.Centrale.prog.PrgLineaTipo[C] = (byte)ComboTipo.SelectedIndex;
            ClsApplication.Centrale.prog.PrgLineaAttivazione[C] = (byte)ComboAttivazione.SelectedIndex;

            // The 0 to 255 bounds match the byte arrays that receive the converted values.
            if (ClsApplication.CheckValueLimits(TxtTempoUscita.Text, 0, 255))
                ClsApplication.Centrale.prog.PrgLineaTempoUscita[C] = Convert.ToByte(TxtTempoUscita.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo di uscita non valido");
                return false;
            }

            if (ClsApplication.CheckValueLimits(TxtTempoIngresso.Text, 0, 255))
                ClsApplication.Centrale.prog.PrgLineaTempoIngresso[C] = Convert.ToByte(TxtTempoIngresso.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo di ingresso non valido");
                return false;
            }

            if (ClsApplication.CheckValueLimits(TxtAutoEsclusione.Text, 0, 255))
                ClsApplication.Centrale.prog.PrgLineaAutoesclusione[C] = Convert.ToByte(TxtAutoEsclusione.Text);
            else
            {
                ClsApplication.ShowMessage("Valore autoesclusione non valido");
                return false;
            }

            // Inhibition has a 16-bit range, 0 to 65535, so it is converted to UInt16, unlike the
            // byte fields.
            if (ClsApplication.CheckValueLimits(TxtInibizione.Text, 0, 65535))
                ClsApplication.Centrale.prog.PrgLineaInibizione[C] = Convert.ToUInt16(TxtInibizione.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo di inibizione allarme non valido");
                return false;
            }

            ClsApplication.Centrale.prog.PrgLineaStato[C] = (byte)ComboStato.SelectedIndex;

            if (ClsApplication.CheckValueLimits(TxtNumeroImpulsi.Text, 0, 255))
                ClsApplication.Centrale.prog.PrgLineaNumeroImpulsi[C] = Convert.ToByte(TxtNumeroImpulsi.Text);
            else
            {
                ClsApplication.ShowMessage("Numero impulsi non valido");
                return false;
            }

            if (ClsApplication.CheckValueLimits(TxtIntegrazioneImpulsi.Text, 0, 255))
                ClsApplication.Centrale.prog.PrgLineaIntegrazioneImpulsi[C] = Convert.ToByte(TxtIntegrazioneImpulsi.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo di integrazione impulsi non valido");
                return false;
            }

            ClsApplication.Centrale.prog.PrgLinePortType[C] = (byte)ComboTipoPorta.SelectedIndex;

            // Each byte starts at zero and gets only the bits of checked boxes, using the masks
            // LoadDataFromProgramming reads with.
            byte Attributi = 0;
            byte Flags = 0;
            byte AllarmeParziale = 0;

            if (ChkMesaggioIngresso.IsChecked == true)
                Attributi |= 0x01;
            if (ChkDisattivaRitardiParziale.IsChecked == true)
                Attributi |= 0x02;
            if (ChkAllarmeSilenzioso.IsChecked == true)
                Attributi |= 0x04;
            if (ChkEsclusioneInAccensione.IsChecked == true)
                Attributi |= 0x08;
            if (ChkControlloTerminali.IsChecked == true)
                Attributi |= 0x10;
            if (ChkNonMostrareApertura.IsChecked == true)
                Attributi |= 0x20;
            if (ChkNoEsclusioneTimer.IsChecked == true)
                Attributi |= 0x40;
            if (ChkAutoripristinoEsclusione.IsChecked == true)
                Attributi |= 0x80;
            if (ChkAntimaskGruppiAttivi.IsChecked == true)
                Flags |= 0x01;
            if (ChkRegistraRipristino.IsChecked == true)
                Flags |= 0x02;
            if (ChkAllarmeParziale.IsChecked == true)
                AllarmeParziale |= 0x01;

            ClsApplication.Centrale.prog.PrgLineaAttributi[C] = Attributi;
            ClsApplication.Centrale.prog.PrgLineaFlags[C] = Flags;
            ClsApplication.Centrale.prog.PrgLineaAllarmeParziale[C] = AllarmeParziale;

            return true;
        }

        /// <summary>
        /// Opens a modal output picker seeded with the line's current alarm-output value. Only a
        /// true DialogResult stores its Output and refreshes the text; the write bypasses
        /// DatiCorretti and stays even if this window is later cancelled.
        /// </summary>
        private void TxtUsciteAllarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUscite frmSelezioneUscite = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscita[C]);
            frmSelezioneUscite.ShowDialog();

            if (frmSelezioneUscite.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscita[C] = frmSelezioneUscite.Output;
                TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscita[C]);
            }
        }

        /// <summary>
        /// Same picker pattern as the alarm outputs, applied to the tamper outputs.
        /// </summary>
        private void TxtUsciteTamperMask_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUscite frmSelezioneUscite = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscitaTamper[C]);
            frmSelezioneUscite.ShowDialog();

            if (frmSelezioneUscite.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscitaTamper[C] = frmSelezioneUscite.Output;
                TxtUsciteTamperMask.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaTamper[C]);
            }
        }

        /// <summary>
        /// Same picker pattern, applied to the prealarm outputs.
        /// </summary>
        private void TxtUscitePreallarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUscite frmSelezioneUscite = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[C]);
            frmSelezioneUscite.ShowDialog();

            if (frmSelezioneUscite.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[C] = frmSelezioneUscite.Output;
                TxtUscitePreallarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[C]);
            }
        }

        /// <summary>
        /// Same picker pattern, applied to the courtesy outputs.
        /// </summary>
        private void TxtUsciteCortesia_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUscite frmSelezioneUscite = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[C]);
            frmSelezioneUscite.ShowDialog();

            if (frmSelezioneUscite.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[C] = frmSelezioneUscite.Output;
                TxtUsciteCortesia.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[C]);
            }
        }

        /// <summary>
        /// Same picker pattern, applied to the partial-alarm outputs.
        /// </summary>
        private void TxtUsciteAllarmeParziale_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUscite frmSelezioneUscite = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscitaParziale[C]);
            frmSelezioneUscite.ShowDialog();

            if (frmSelezioneUscite.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscitaParziale[C] = frmSelezioneUscite.Output;
                TxtUsciteAllarmeParziale.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaParziale[C]);
            }
        }

        /// <summary>
        /// The group picker returns Gruppi, which is stored at C immediately and shown with the
        /// same formatting LoadDataFromProgramming uses.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneGruppi frmSelezioneGruppi = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgLineaGruppi[C]);
            frmSelezioneGruppi.ShowDialog();

            if (frmSelezioneGruppi.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaGruppi[C] = frmSelezioneGruppi.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(frmSelezioneGruppi.Gruppi, false);
            }
        }

        /// <summary>
        /// Stores the new type immediately so the picture matches it; DatiCorretti writes the same
        /// value again on validation.
        /// </summary>
        private void ComboTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded)
                return;

            // Skips the -1 selection, which has no picture and would be cast to an out-of-range
            // byte code.
            if (ComboTipo.SelectedIndex == -1)
                return;

            ClsApplication.Centrale.prog.PrgLineaTipo[C] = (byte)ComboTipo.SelectedIndex;
            ImgTipoLinea.Source = ClsApplication.ImmagineTipoLinea(ClsApplication.Centrale.prog.PrgLineaTipo[C]);
        }
    }
}
