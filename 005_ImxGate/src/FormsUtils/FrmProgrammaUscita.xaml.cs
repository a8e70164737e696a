/*
 * Edits one output of the shared Centrale.prog tables, picked by the constructor index: its name,
 * mode (0 monostable, 1 bistable), activation time and one bit of the TCP-drive mask.
 * Window_Loaded fills the controls and then sets formLoaded, so the radio handlers only react to
 * later user changes. BtSalva_Click writes the values back, and Annulla closes with DialogResult
 * false without writing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using HandyControl.Tools;

using ImxGate.Cls;

using static ImxGate.Cls.ClsApplication;
using static ImxGate.Cls.ClsLiveHelp;

using HandyControl.Data;
using HandyControl.Properties.Langs;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmProgrammaUscita.xaml
    /// </summary>
    public partial class FrmProgrammaUscita : Window
    {
        int o = 0;
        bool formLoaded = false;

        public FrmProgrammaUscita(int OutIndex)
        {
            InitializeComponent();
            o = OutIndex;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AddHelpEventMouseUp(this);
            TxtNome.Text = GetOutputName(o).Trim().Replace("\0", "");

            // Any nonzero stored type is shown as bistable, and the time field is editable only
            // for monostable outputs.
            if (Centrale.prog.PrgTipoOut[o] == 0)
            {
                RbMonostabile.IsChecked = true;
                TxtTempo.IsEnabled = true;
            }
            else
            {
                RbBistabile.IsChecked = true;
                TxtTempo.IsEnabled = false;
            }
            TxtTempo.Text = Convert.ToString(Centrale.prog.PrgTempoOut[o]);
            // Output o uses bit o + 2 of the byte mask; for example, output 0 tests the value 4
            // and output 1 tests 8.
            ChkTcpDrive.IsChecked = (Centrale.prog.PrgOutputTcpDrive & (byte)Math.Pow(2, o + 2)) != 0 ? true : false;
            formLoaded = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            RemoveHelpEventMouseUp(this);
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // The name is stored before the time is checked, so an invalid time returns with the
            // new name already written.
            string nome_salvato = AdjustStringLength(TxtNome.Text, 24, true);
            SetOutputName(o, nome_salvato);

            if (!CheckValueLimits(TxtTempo.Text, 0, 65535))
            {
                ShowMessage("Tempo attivazione uscita non valido [0 - 65535]", true);
                TxtTempo.Focus();
                return;
            }
            Centrale.prog.PrgTempoOut[o] = Convert.ToUInt16(TxtTempo.Text);

            if (RbMonostabile.IsChecked == true)
            {
                Centrale.prog.PrgTipoOut[o] = 0;
            }
            else Centrale.prog.PrgTipoOut[o] = 1;

            // The bit is cleared first and then set again only if the checkbox is checked. For
            // example, o = 1 gives ptr 8, and the other bits are left unchanged.
            byte ptr = (byte)Math.Pow(2, o+2);
            if ((Centrale.prog.PrgOutputTcpDrive & ptr) != 0)
            {
                Centrale.prog.PrgOutputTcpDrive = (byte)(Centrale.prog.PrgOutputTcpDrive ^ ptr);
            }

            if (ChkTcpDrive.IsChecked == true)
            {
                Centrale.prog.PrgOutputTcpDrive |= ptr;
            }

            DialogResult = true;
            this.Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void RbMonostabile_Checked(object sender, RoutedEventArgs e)
        {
            // Radio events raised while the load sets the initial state are ignored, because
            // Window_Loaded sets TxtTempo.IsEnabled itself.
            if (!formLoaded) return;
            TxtTempo.IsEnabled = true;
        }

        private void RbMonostabile_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!formLoaded) return;
            TxtTempo.IsEnabled = false;
        }
    }
}
