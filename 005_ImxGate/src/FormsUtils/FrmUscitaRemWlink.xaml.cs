/*
 * Edits one entry, chosen by index, of the parallel arrays in ClsApplication.Centrale.prog:
 * address, model type code, output number and path. Window_Loaded copies that entry into the
 * controls, sets formLoaded, then calls SetForm to enable the radio buttons that fit the chosen
 * model. Saving runs DatiCorretti, which checks the input and writes each field back into the
 * arrays as it goes; the dialog closes only if every check passes. Cancel writes nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ImxGate.Cls;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmUscitaRemWlink.xaml
    /// </summary>
    public partial class FrmUscitaRemWlink : Window
    {
        /// <summary>
        /// Position in the programming arrays; it is used as given and not range-checked here.
        /// </summary>
        private int index;
        /// <summary>
        /// Stays false while the data loads, so selection changes made by LoadDataFromProgramming
        /// do not trigger SetForm.
        /// </summary>
        private bool formLoaded = false;

        public FrmUscitaRemWlink(int Index)
        {
            InitializeComponent();
            index = Index;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadDataFromProgramming();
            formLoaded = true;
            SetForm();
        }

        private void SetForm()
        {
            // Model 0 allows outputs 1 and 2 only, and the other buttons are unchecked. A stored
            // output of 4 therefore loses its check, and DatiCorretti then saves 0.
            if (ComboModello.SelectedIndex == 0)
            {
                Rb1.IsEnabled = true;
                Rb2.IsEnabled = true;
                Rb3.IsEnabled = false;
                Rb4.IsEnabled = false;
                Rb5.IsEnabled = false;
                Rb6.IsEnabled = false;
                Rb3.IsChecked = false;
                Rb4.IsChecked = false;
                Rb5.IsChecked = false;
                Rb6.IsChecked = false;
                return;
            }
            // Model 1 enables all six outputs and keeps the current check.
            if (ComboModello.SelectedIndex == 1)
            {
                Rb1.IsEnabled = true;
                Rb2.IsEnabled = true;
                Rb3.IsEnabled = true;
                Rb4.IsEnabled = true;
                Rb5.IsEnabled = true;
                Rb6.IsEnabled = true;
                return;
            }
            // With no model selected, every button is disabled but keeps its checked state.
            Rb1.IsEnabled = false;
            Rb2.IsEnabled = false;
            Rb3.IsEnabled = false;
            Rb4.IsEnabled = false;
            Rb5.IsEnabled = false;
            Rb6.IsEnabled = false;
        }

        private void LoadDataFromProgramming()
        {
            TxtIdRadio.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgRemWlinkIndirizzo[index]);
            // Starts at -1 so that a type code other than 75 or 86 leaves no model selected.
            ComboModello.SelectedIndex = -1;
            if (ClsApplication.Centrale.prog.PrgRemWlinkTipo[(int)index] == 75)
            { ComboModello.SelectedIndex = 0; }
            if (ClsApplication.Centrale.prog.PrgRemWlinkTipo[(int)index] == 86)
            { ComboModello.SelectedIndex = 1; }


            // Output values 0 to 5 check Rb1 to Rb6; any other value leaves all six unchecked.
            byte Out = ClsApplication.Centrale.prog.PrgRemWlinkOut[(int)index];
            if (Out == 0)
            { Rb1.IsChecked = true; }
            if (Out == 1)
            { Rb2.IsChecked = true; }
            if (Out == 2)
            { Rb3.IsChecked = true; }
            if (Out == 3)
            { Rb4.IsChecked = true; }
            if (Out == 4)
            { Rb5.IsChecked = true; }
            if (Out == 5)
            { Rb6.IsChecked = true; }

            // The stored path byte is used directly as the combo index.
            ComboPath.SelectedIndex = ClsApplication.Centrale.prog.PrgRemWlinkPaths[(int)index];
        }

        private bool DatiCorretti()
        {
            // The address must lie within 512 to 65535, inclusive, as the message states.
            if (!ClsApplication.CheckValueLimits(TxtIdRadio.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            // The address is stored before the model check, so a missing model returns false after
            // the address has already been written.
            ClsApplication.Centrale.prog.PrgRemWlinkIndirizzo[(int)index] = Convert.ToUInt16(TxtIdRadio.Text);
            if (ComboModello.SelectedIndex == -1)
            {
                ClsApplication.ShowMessage("Selezionare un modello di periferica!", true);
                return false;
            }
            if (ComboModello.SelectedIndex == 0)
            { ClsApplication.Centrale.prog.PrgRemWlinkTipo[index] = 75; }
            if (ComboModello.SelectedIndex == 1)
            { ClsApplication.Centrale.prog.PrgRemWlinkTipo[index] = 86; }


            // Starts at 0, so if no button is checked, output 0 is stored.
            byte Out = 0;
            if (Rb1.IsChecked == true)
            { Out = 0; }
            if (Rb2.IsChecked == true)
            { Out = 1; }
            if (Rb3.IsChecked == true)
            { Out = 2; }
            if (Rb4.IsChecked == true)
            { Out = 3; }
            if (Rb5.IsChecked == true)
            { Out = 4; }
            if (Rb6.IsChecked == true)
            { Out = 5; }
            ClsApplication.Centrale.prog.PrgRemWlinkOut[(int)index] = Out;

            if (ComboPath.SelectedIndex == -1)
            {
                // A missing path falls back to the first entry, and the combo also shows that
                // entry.
                ComboPath.SelectedIndex = 0;
            }
            ClsApplication.Centrale.prog.PrgRemWlinkPaths[(int)index] = (byte)(ComboPath.SelectedIndex);

            return true;
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // On failure the dialog stays open so the user can correct the input.
            if (!DatiCorretti()) { return; }
            DialogResult = true;
            Close();
        }
        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ComboModello_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!formLoaded) { return; }
            SetForm();
        }
    }
}
