/*
 * Edits the programming of one wired line, selected by index C, in the shared in-memory
 * programming held by ClsApplication.Centrale.prog. On load the window fills the line-number combo
 * and copies that line's values from the PrgLinea* arrays into its controls; SetForm then enables
 * or disables the delay fields according to the activation type. DatiCorretti reads the controls
 * back, checks the text fields' ranges and writes each value into the arrays, stopping at the
 * first invalid field; it runs before switching to another line and before closing with Salva. The
 * output and group selector boxes write their result into the arrays as soon as their sub-dialog
 * is confirmed, so closing with Annulla does not undo those writes or values already stored by an
 * earlier line switch.
 */
using FrmSelezioneGruppi = ImxGate.FormsUtils.FrmSelezioneGruppi;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;


using iMX;

using TorvaVo;

using ImxGate.Cls;
using ImxGate.FormsUtils;

namespace ImxGate.FormProgrammazioni
{
    /// <summary>
    /// Logica di interazione per FrmLineaFull.xaml
    /// </summary>
    public partial class FrmLineaFull : Window
    {
        /// <summary>
        /// Becomes true only at the end of Window_Loaded; until then the selection handlers return
        /// at once, so the SelectedIndex assignments made while filling the form do not trigger
        /// validation or writes.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// Zero-based index of the line being edited, used for every PrgLinea* array and as
        /// ComboLinea's index, since item i shows i + 1.
        /// </summary>
        public int C;

        private byte TempDeviceSelected;


        /// <summary>
        /// IndexCanale defaults to 0 and is only stored here; the controls are filled later, in
        /// Window_Loaded.
        /// </summary>
        public FrmLineaFull(int IndexCanale = 0)
        {
            InitializeComponent();

            C = IndexCanale;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Paired with the removal in Window_Closing, so the help handler stays attached only
            // while the window is open.
            Cls.ClsLiveHelp.AddHelpEventMouseUp(this);

            // Runs before ComboLinea is filled, so the SelectedIndex set inside it has no effect;
            // the block below sets it again.
            LoadDataFromProgramming();

            {
                // Numero linea
                ComboLinea.Items.Clear();
                // One entry per line the panel supports; with MaxLineeFilari = 8 the combo shows 1
                // to 8, and C = 2 selects "3".
                for (int i = 0; i < ClsApplication.Centrale.MaxLineeFilari; i++)
                {
                    ComboLinea.Items.Add(i + 1);
                }

                // Needed after Items.Clear, which drops any earlier selection; FormLoaded is still
                // false, so ComboCanale_SelectionChanged ignores this assignment.
                ComboLinea.SelectedIndex = C;
            }


            // Sets the delay fields' enabled state for the activation type just loaded, because
            // ComboAttivazione_SelectionChanged skips SetForm before FormLoaded is set.
            SetForm();
            FormLoaded = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ClsLiveHelp.RemoveHelpEventMouseUp(this);
        }

        // funzione che carica i dati dalla programmazione letta dalla centrale
        private void LoadDataFromProgramming()
        {
            // An exception while reading the arrays, such as an index C beyond their length, is
            // only logged; controls not yet reached keep their previous contents.
            try
            {
                // carico nella form i dati del canale
                ComboLinea.SelectedIndex = C;

                TxtNomeCanale.Text = ClsApplication.GetLineaName(C);
                TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgLineaGruppi[C], false);

                ComboStato.SelectedIndex = ClsApplication.Centrale.prog.PrgLineaStato[C];
                ComboTipo.SelectedIndex = ClsApplication.Centrale.prog.PrgLineaTipo[C];
                ComboAttivazione.SelectedIndex = ClsApplication.Centrale.prog.PrgLineaAttivazione[C];

                TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscita[C]);
                TxtTempoUscita.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaTempoUscita[C]);
                TxtTempoIngresso.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaTempoIngresso[C]);
                TxtAutoEsclusione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaAutoesclusione[C]);
                TxtInibizione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaInibizione[C]);

                ComboTipoPorta.SelectedIndex = ClsApplication.Centrale.prog.PrgLinePortType[C];  // tipo porta canale
                TxtNumeroImpulsi.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaNumeroImpulsi[C]);
                TxtIntegrazioneImpulsi.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgLineaIntegrazioneImpulsi[C]);

                // Bits 0 to 7 of the attribute byte each map to one check box, and DatiCorretti
                // rebuilds the byte from the same bits; for example, 0x05 checks
                // ChkMesaggioIngresso and ChkAllarmeSilenzioso.
                ChkMesaggioIngresso.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 1) != 0;
                ChkDisattivaRitardiParziale.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 2) != 0;
                ChkAllarmeSilenzioso.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 4) != 0;
                ChkEsclusioneInAccensione.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 8) != 0;
                ChkControlloTerminali.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 16) != 0;
                ChkNonMostrareApertura.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 32) != 0;
                ChkNoEsclusioneTimer.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 64) != 0;
                ChkAutoripristinoEsclusione.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAttributi[C] & 128) != 0;
                // Only bit 0 of the partial-alarm byte and bits 0 and 1 of the flags byte are
                // shown; DatiCorretti writes those bytes back with every other bit set to zero.
                ChkAllarmeParziale.IsChecked = (ClsApplication.Centrale.prog.PrgLineaAllarmeParziale[C] & 1) != 0;
                ChkAntimaskGruppiAttivi.IsChecked = (ClsApplication.Centrale.prog.PrgLineaFlags[C] & 1) != 0;
                ChkRegistraRipristino.IsChecked = (ClsApplication.Centrale.prog.PrgLineaFlags[C] & 2) != 0;

                TxtUsciteTamperMask.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaTamper[C]);
                TxtUscitePreallarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[C]);
                TxtUsciteCortesia.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[C]);
                TxtUsciteAllarmeParziale.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaParziale[C]);
                TxtRemWlinkAttivi.Text = ClsApplication.GetUsciteRemString(ClsApplication.Centrale.prog.PrgLineaRemWlink[C]);

                // SetForm is called here as well so that switching lines through ComboLinea also
                // refreshes the enabled state of the delay fields.
                SetForm();
            }
            catch (Exception ch)
            {
                ClsApplication.SaveLogsFile("FrmLineaFull", "LoadDataFromProgramming", "-", ch.Message, false);
            }
        }

        private void SetForm()
        {
            // On a GATE panel, type items 2 and 3 are collapsed and so cannot be picked from the
            // list, but they stay in Items, so a stored value of 2 or 3 is still shown as
            // selected.
            if (ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) == ClsApplication.EnumTipoDevice.GATE)
            {
                ((ComboBoxItem)ComboTipo.Items[2]).Visibility = Visibility.Collapsed;
                ((ComboBoxItem)ComboTipo.Items[3]).Visibility = Visibility.Collapsed;
            }

            // Entry and exit delays, their unit labels and the partial-delay check box are enabled
            // only for activation indexes 1, 2 and 6; disabled fields are still validated and
            // saved by DatiCorretti.
            if (ComboAttivazione.SelectedIndex == 1 || ComboAttivazione.SelectedIndex == 2 || ComboAttivazione.SelectedIndex == 6)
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
        }

        /// <summary>
        /// Before moving to another line, the current line's values must pass DatiCorretti and are
        /// written into the arrays.
        /// </summary>
        private void ComboCanale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded)
                return;

            if (ComboLinea.SelectedIndex == -1)
                return;

            if (!DatiCorretti())
            {
                // The handler is detached while the selection is put back to C, so the reset does
                // not call this method again and run the validation a second time.
                ComboLinea.SelectionChanged -= ComboCanale_SelectionChanged;
                ComboLinea.SelectedIndex = C;
                ComboLinea.SelectionChanged += ComboCanale_SelectionChanged;

                return;
            }

            // C changes only after the previous line has been stored, and LoadDataFromProgramming
            // then shows the new line's values.
            C = ComboLinea.SelectedIndex;
            LoadDataFromProgramming();
        }

        // viene selezionato il tipo di attivazione
        private void ComboAttivazione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded)
                return;

            SetForm();
        }

        // evento click su tasto "Salva"
        private void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
        {
            // The values are written to the arrays by DatiCorretti itself; DialogResult true only
            // tells the caller that the data passed validation.
            if (!DatiCorretti())
            {
                return;
            }

            DialogResult = true;
            Close();
        }

        // evento click su tasto "Annulla"
        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            // Only closes the window; nothing written to the arrays earlier by DatiCorretti or by
            // the selector dialogs is restored here.
            DialogResult = false;
            Close();
        }

        // controllo dei valori immessi
        private bool DatiCorretti()
        {
            //****************************************************************************
            // Nome linea

            if (ClsApplication.CheckStringLength(TxtNomeCanale.Text, 32, 1) == true)
                ClsApplication.SetLineName(C, ClsApplication.AdjustStringLength(TxtNomeCanale.Text, 32, true));
            else
            {
                // The name must pass CheckStringLength with limits 32 and 1 and is stored through
                // SetLineName after AdjustStringLength to 32; on failure the message is shown and
                // DatiCorretti returns false before any other field is written.
                ClsApplication.ShowMessage("Nome linea non valido", false);
                return false;
            }

            //****************************************************************************
            // Tipo e attivazione
            ClsApplication.Centrale.prog.PrgLineaTipo[C] = (byte)ComboTipo.SelectedIndex;
            // Type and activation are taken from their combos without a range check and are stored
            // before the numeric fields below are checked.
            ClsApplication.Centrale.prog.PrgLineaAttivazione[C] = (byte)ComboAttivazione.SelectedIndex;

            //****************************************************************************
            // tempo di uscita
            if (ClsApplication.CheckValueLimits(TxtTempoUscita.Text, 0, 255) == true)
                ClsApplication.Centrale.prog.PrgLineaTempoUscita[C] = Convert.ToByte(TxtTempoUscita.Text);
            else
            {
                // Each numeric field is checked with CheckValueLimits before Convert runs, and any
                // field that fails returns false at once; with TxtTempoUscita = "300" the message
                // appears, but the name, type and activation are already stored.
                ClsApplication.ShowMessage("Tempo di uscita non valido", false);
                return false;
            }

            // tempo di ingresso
            if (ClsApplication.CheckValueLimits(TxtTempoIngresso.Text, 0, 255) == true)
                ClsApplication.Centrale.prog.PrgLineaTempoIngresso[C] = Convert.ToByte(TxtTempoIngresso.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo di ingresso non valido", false);
                return false;
            }


            if (ClsApplication.CheckValueLimits(TxtAutoEsclusione.Text, 0, 255) == true)
                ClsApplication.Centrale.prog.PrgLineaAutoesclusione[C] = Convert.ToByte(TxtAutoEsclusione.Text);
            else
            {
                ClsApplication.ShowMessage("Valore autoesclusione non valido", false);
                return false;
            }

            // The inhibition time accepts 0 to 65535, the full UInt16 range, unlike the byte-sized
            // fields around it.
            if (ClsApplication.CheckValueLimits(TxtInibizione.Text, 0, 65535) == true)
                ClsApplication.Centrale.prog.PrgLineaInibizione[C] = Convert.ToUInt16(TxtInibizione.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo di inibizione allarme non valido", false);
                return false;
            }

            // The state is written after the delay fields, so it is kept only if those fields
            // passed.
            ClsApplication.Centrale.prog.PrgLineaStato[C] = (byte)ComboStato.SelectedIndex;



            //****************************************************************************
            // Tipo ingresso
            if (ClsApplication.CheckValueLimits(TxtNumeroImpulsi.Text, 0, 255) == true)
                ClsApplication.Centrale.prog.PrgLineaNumeroImpulsi[C] = Convert.ToByte(TxtNumeroImpulsi.Text);
            else
            {
                ClsApplication.ShowMessage("Numero impulsi non valido", false);
                return false;
            }

            if (ClsApplication.CheckValueLimits(TxtIntegrazioneImpulsi.Text, 0, 255) == true)
                ClsApplication.Centrale.prog.PrgLineaIntegrazioneImpulsi[C] = Convert.ToByte(TxtIntegrazioneImpulsi.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo di integrazione impulsi non valido", false);
                return false;
            }

            ClsApplication.Centrale.prog.PrgLinePortType[C] = (byte)ComboTipoPorta.SelectedIndex;


            // The attribute, flags and partial-alarm bytes are rebuilt from zero, so a cleared
            // check box clears its bit, and bits that have no check box end up as 0.
            Byte Attributi;
            Byte Flags;
            Byte SelParziale;

            //****************************************************************************
            Attributi = 0;
            Flags = 0;
            SelParziale = 0;

            // For example, with only ChkMesaggioIngresso and ChkControlloTerminali checked,
            // Attributi becomes 0x01 | 0x10 = 0x11.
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
                SelParziale |= 0x01;



            // The three bytes are written only once every text field has passed, so a failed
            // validation leaves the old bit values in place.
            ClsApplication.Centrale.prog.PrgLineaAttributi[C] = Attributi;
            ClsApplication.Centrale.prog.PrgLineaFlags[C] = Flags;
            ClsApplication.Centrale.prog.PrgLineaAllarmeParziale[C] = SelParziale;

            // True means every field of line C has been written into the programming.
            return true;
        }

        /// <summary>
        /// Opens the output selector with the current mask; only when it is confirmed is Output
        /// written into the array and the text rebuilt, so a cancelled selector changes nothing.
        /// </summary>
        private void TxtUsciteAllarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUscite Form = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscita[C]);
            Form.ShowDialog();

            if (Form.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscita[C] = Form.Output;
                TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscita[C]);
            }
        }

        /// <summary>
        /// Same pattern for the tamper outputs: the array is written as soon as the selector is
        /// confirmed, outside DatiCorretti.
        /// </summary>
        private void TxtUsciteTamperMask_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUscite Form = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscitaTamper[C]);
            Form.ShowDialog();

            if (Form.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscitaTamper[C] = Form.Output;
                TxtUsciteTamperMask.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaTamper[C]);
            }
        }

        /// <summary>
        /// Same pattern for the pre-alarm outputs of line C.
        /// </summary>
        private void TxtUscitePreallarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUscite Form = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[C]);
            Form.ShowDialog(); 

            if (Form.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[C] = Form.Output;
                TxtUscitePreallarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[C]);
            }
        }

        /// <summary>
        /// Same pattern for the courtesy outputs of line C.
        /// </summary>
        private void TxtUsciteCortesia_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUscite Form = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[C]);
            Form.ShowDialog();

            if (Form.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[C] = Form.Output;
                TxtUsciteCortesia.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[C]);
            }
        }

        /// <summary>
        /// Same pattern for the outputs used on a partial alarm.
        /// </summary>
        private void TxtUsciteAllarmeParziale_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUscite Form = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscitaParziale[C]);
            Form.ShowDialog();

            if (Form.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscitaParziale[C] = Form.Output;
                TxtUsciteAllarmeParziale.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscitaParziale[C]);
            }
        }

        /// <summary>
        /// Group selection also writes straight into PrgLineaGruppi on confirmation, and the text
        /// is rebuilt from the value returned by the selector.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneGruppi Form = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgLineaGruppi[C]);
            Form.ShowDialog();

            if (Form.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaGruppi[C] = Form.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(Form.Gruppi, false);
            }
        }

        /// <summary>
        /// Stores the type as soon as it changes; DatiCorretti writes the same value again when the
        /// data are validated.
        /// </summary>
        private void ComboTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormLoaded)
                return;

            if (ComboTipo.SelectedIndex == -1)
                return;

            ClsApplication.Centrale.prog.PrgLineaTipo[C] = (byte)ComboTipo.SelectedIndex;
        }

        /// <summary>
        /// Remote/Wlink outputs follow the selector pattern but use their own dialog and
        /// GetUsciteRemString to build the text.
        /// </summary>
        private void TxtRemWlinkAttivi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneUsciteRemWlink Form = new FrmSelezioneUsciteRemWlink(ClsApplication.Centrale.prog.PrgLineaRemWlink[C]);
            Form.ShowDialog();

            if (Form.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaRemWlink[C] = Form.Output;
                TxtRemWlinkAttivi.Text = ClsApplication.GetUsciteRemString(Form.Output);
            }
        }
    }
}
