/*
 * Shows a dialog for editing one output of a Starlight device: its 16-byte name, its type, and
 * which of six outputs it drives. The constructor keeps the device and the output index o, and
 * both handlers work on row o of the device's arrays. Loading labels the six radio buttons with
 * output names and selects the one that matches the stored driven-output number. Saving writes the
 * name, type and selected number back into the device. Load errors are logged rather than shown.
 */
using FendeLia;
using ImxGate.Cls;
using iMX;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmDrivenOutput.xaml
    /// </summary>
    public partial class FrmDrivenOutput : Window
    {
        /// <summary>
        /// Index of the edited output; it selects the row in OutputsNames and the element in
        /// OutputsTypes and DrivenOutputs.
        /// </summary>
        private int o;
        bool formLoaded = false;
        PrgStarlight device;

        public FrmDrivenOutput(ref PrgStarlight parent, int Index)
        {
            InitializeComponent();
            o = Index;
            device = parent;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Radio buttons are numbered from 1, while GetOutputName takes a 0-based index, so
                // RbOut3 shows output 2 and stores the value 3.
                RbOut1.Content = ClsApplication.GetOutputName(0);
                RbOut2.Content = ClsApplication.GetOutputName(1);
                RbOut3.Content = ClsApplication.GetOutputName(2);
                RbOut4.Content = ClsApplication.GetOutputName(3);
                RbOut5.Content = ClsApplication.GetOutputName(4);
                RbOut6.Content = ClsApplication.GetOutputName(5);
                // Names are stored as a fixed 16-byte row per output, so the row is copied out
                // before it is converted to text.
                byte[] ind = new byte[16];
                for (int i = 0; i < 16; i++)
                {
                    ind[i] = device.OutputsNames[o, i];
                }
                TxtNome.Text = Utils.BytesToString(ind).Replace('\0', ' ').Trim();
                ComboTipo.SelectedIndex = (int)device.OutputsTypes[o];
                // Values 1–6 select the matching button; any other value, such as 0, leaves every
                // button unchecked.
                if (device.DrivenOutputs[o] == 1)
                    RbOut1.IsChecked = true;
                if (device.DrivenOutputs[o] == 2)
                    RbOut2.IsChecked = true;
                if (device.DrivenOutputs[o] == 3)
                    RbOut3.IsChecked = true;
                if (device.DrivenOutputs[o] == 4)
                    RbOut4.IsChecked = true;
                if (device.DrivenOutputs[o] == 5)
                    RbOut5.IsChecked = true;
                if (device.DrivenOutputs[o] == 6)
                    RbOut6.IsChecked = true;
            }
            catch (Exception ex)
            {
                // Any failure while filling the controls is written to the log, and the dialog
                // stays open with whatever was already filled in.
                ClsApplication.SaveLogsFile("Starlight", "DriveOutputForm_Loaded", "-", ex.Message, false);
            }
            formLoaded = true;
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // The name is adjusted to the 16-byte slot, and the loop copies 16 bytes, so the
            // converted array must hold at least that many.
            byte[] ind = Utils.StringToBytes(ClsApplication.AdjustStringLength(TxtNome.Text, 16, true));
            for (int i = 0; i < 16; i++)
            {
                device.OutputsNames[o, i] = ind[i];
            }
            // The combo box index is stored directly as the output type, matching how it was read
            // on load.
            device.OutputsTypes[o] = (byte)ComboTipo.SelectedIndex;

            // If no button is checked, DrivenOutputs[o] keeps its previous value.
            if (RbOut1.IsChecked == true)
                device.DrivenOutputs[o] = 1;
            if (RbOut2.IsChecked == true)
                device.DrivenOutputs[o] = 2;
            if (RbOut3.IsChecked == true)
                device.DrivenOutputs[o] = 3;
            if (RbOut4.IsChecked == true)
                device.DrivenOutputs[o] = 4;
            if (RbOut5.IsChecked == true)
                device.DrivenOutputs[o] = 5;
            if (RbOut6.IsChecked == true)
                device.DrivenOutputs[o] = 6;

            DialogResult = true;
            this.Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
