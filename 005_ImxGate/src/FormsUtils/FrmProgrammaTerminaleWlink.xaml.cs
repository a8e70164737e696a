/*
 * Edits one Wlink terminal entry of the shared Centrale.prog tables, picked by the index passed to
 * the constructor: its name, address, group mask, device type and one bit of the partial-flag
 * mask. Window_Loaded copies the stored values into the controls and only then sets formLoaded, so
 * the combo handler ignores the selection made while loading. The group picker only updates a
 * local byte. Nothing but the name is written until the Id check passes in BtSalva_Click, and
 * Annulla closes with DialogResult false without writing anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using ImxGate.Cls;

using static ImxGate.Cls.ClsApplication;
using static ImxGate.Cls.ClsLiveHelp;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmProgrammaTerminaleWlink.xaml
    /// </summary>
    public partial class FrmProgrammaTerminaleWlink : Window
    {
        /// <summary>
        /// Terminal index, used both as the position in the per-terminal arrays and as the bit
        /// number in PrgXapeWlinkParziale.
        /// </summary>
        int o = 0;
        bool formLoaded = false;
        /// <summary>
        /// Group mask waiting to be saved, starting from the stored value and replaced whenever the
        /// picker returns true.
        /// </summary>
        byte gruppi_selezionati = 0;

        public FrmProgrammaTerminaleWlink(int Index)
        {
            InitializeComponent();
            o = Index;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AddHelpEventMouseUp(this);

            TxtNome.Text = GetWlinkTerminalName(o).Trim().Replace("\0", "");
            TxtId.Text = Centrale.prog.PrgWlinkTerminaliIndirizzo[o].ToString();

            gruppi_selezionati = Centrale.prog.PrgGruppiTerminaliWlink[o];
            TxtGruppi.Text = GetGruppiString(gruppi_selezionati);

            // Combo index 1, 2 and 3 map to VISION_WLINK, APE_WLINK and APE_WLINK_PROXY, and any
            // other stored type shows index 0, which saving writes back as NON_REGISTRATO.
            enumPeriferiche type = (enumPeriferiche)Centrale.prog.PrgWlinkTerminaliTipo[o];
            if (type == enumPeriferiche.VISION_WLINK) ComboTipo.SelectedIndex = 1;
            else if (type == enumPeriferiche.APE_WLINK) ComboTipo.SelectedIndex = 2;
            else if (type == enumPeriferiche.APE_WLINK_PROXY) ComboTipo.SelectedIndex = 3;
            else ComboTipo.SelectedIndex = 0;
            // Reads bit o of the 16-bit mask; for example, o = 3 tests the value 8.
            ChkParziale.IsChecked = 
                (Centrale.prog.PrgXapeWlinkParziale & (ushort)Math.Pow(2, o)) != 0
                ? true : false;
            // The partial option can only be changed for proxy terminals, though its checked state
            // is still saved for other types.
            ChkParziale.IsEnabled = type == enumPeriferiche.APE_WLINK_PROXY;
            formLoaded = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            RemoveHelpEventMouseUp(this);
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // The name is stored before the Id is checked, so a rejected Id returns after the new
            // name is already written.
            string nome_salvato = AdjustStringLength(TxtNome.Text, 24, true);
            SetWlinkTerminalName(o, nome_salvato);

            // The message gives the accepted Id range, 512 to 65535.
            if (!CheckValueLimits(TxtId.Text, 512, 65535))
            {
                ShowMessage("Id Wlink non valido [512 - 65535]", true);
                TxtId.Focus();
                return;
            }
            Centrale.prog.PrgWlinkTerminaliIndirizzo[o] = Convert.ToUInt16(TxtId.Text);

            Centrale.prog.PrgGruppiTerminaliWlink[o] = gruppi_selezionati;

            if (ComboTipo.SelectedIndex == 1)
            {
                Centrale.prog.PrgWlinkTerminaliTipo[o] = (byte)enumPeriferiche.VISION_WLINK;
            }
            else if (ComboTipo.SelectedIndex == 2)
            {
                Centrale.prog.PrgWlinkTerminaliTipo[o] = (byte)enumPeriferiche.APE_WLINK;
            }
            else if (ComboTipo.SelectedIndex == 3)
            {
                Centrale.prog.PrgWlinkTerminaliTipo[o] = (byte)enumPeriferiche.APE_WLINK_PROXY;
            }
            else Centrale.prog.PrgWlinkTerminaliTipo[o] = (byte)enumPeriferiche.NON_REGISTRATO;

            // Sets or clears bit o. For example, o = 2 gives ptr 4, and XOR is applied only when
            // that bit is already set, so it always clears and never sets.
            ushort ptr = (ushort)Math.Pow(2, o);
            if (ChkParziale.IsChecked == true)
            {
                Centrale.prog.PrgXapeWlinkParziale |= ptr;
            }
            else
            {
                if ((Centrale.prog.PrgXapeWlinkParziale & ptr) != 0)
                    Centrale.prog.PrgXapeWlinkParziale ^= ptr;
            }

            DialogResult = true;
            this.Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The picker starts from the saved groups, not gruppi_selezionati, so reopening it
            // after an unsaved pick shows the stored selection.
            FrmSelezioneGruppi frm = new FrmSelezioneGruppi(Centrale.prog.PrgGruppiTerminaliWlink[o]);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                TxtGruppi.Text = GetGruppiString(frm.Gruppi);
                gruppi_selezionati = frm.Gruppi;
            }
        }

        private void ComboTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the event raised when Window_Loaded sets SelectedIndex, since the checkbox
            // state is already set there.
            if (!formLoaded) return;
            ChkParziale.IsEnabled = ComboTipo.SelectedIndex == 3;
        }
    }
}
