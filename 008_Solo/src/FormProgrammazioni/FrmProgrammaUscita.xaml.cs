/*
 * Edits one output's programming in a modal dialog. On load it reads the name, mode and activation
 * time from the shared ClsApplication.Centrale.prog. On Save it validates the time, writes time
 * and mode back, and closes with DialogResult true. The mode buttons enable the time box except in
 * bistable mode, and a flag keeps the Checked handler idle until loading has set the initial
 * state.
 */
using Solo.Cls;
using System;
using System.Windows;

namespace Solo.FormProgrammazioni
{
    public partial class FrmProgrammaUscita : Window
    {
        // Programmazione per il canale
        private int outputIndex=0;        // indice canale
        /// <summary>
        /// Set only at the end of Window_Loaded, so Checked events raised while the radio buttons
        /// are first set are ignored.
        /// </summary>
        bool formLoaded = false;
        // -----------------------------------------------------------------------------------
        // COSTRUTTORE
        // -----------------------------------------------------------------------------------
        public FrmProgrammaUscita(int OutIndex)
        {           
            InitializeComponent();
            outputIndex = OutIndex;
        }



        // -----------------------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
            TxtNome.Text = ClsApplication.GetOutputName(outputIndex).Trim().Replace("\0","");
           
            // Stored mode 0 is monostable and 1 is bistable. Any other value is shown as
            // intermittent, so a stored 5 selects intermittent and Save then writes 2.
            if (ClsApplication.Centrale.prog.PrgTipoOut[outputIndex] == 0)
            {
                RbMonostabile.IsChecked = true;
                TxtTempo.IsEnabled = true;
            }
            else if (ClsApplication.Centrale.prog.PrgTipoOut[outputIndex] == 1)
            {
                RbBistabile.IsChecked = true;
                TxtTempo.IsEnabled = false;
            }
            else
            {
                RbIntermittent.IsChecked = true;
                TxtTempo.IsEnabled = true;
            }
            TxtTempo.Text = Convert.ToString( ClsApplication.Centrale.prog.PrgTempoOut[outputIndex]);
            formLoaded = true;

        }



        // -----------------------------------------------------------------------------------
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // The time is checked before anything is written. An out-of-range value such as
            // "70000" leaves both time and mode unchanged in the programming.
            if (!ClsApplication.CheckValueLimits(TxtTempo.Text, 0, 65535))
            {
                ClsApplication.ShowMessage("Tempo attivazione uscita non valido [0 - 65535]", true);
                TxtTempo.Focus();
                return;
            }
            else
                ClsApplication.Centrale.prog.PrgTempoOut[outputIndex] = Convert.ToUInt16(TxtTempo.Text);

            if (RbMonostabile.IsChecked == true) ClsApplication.Centrale.prog.PrgTipoOut[outputIndex] = 0;
            else if (RbBistabile.IsChecked == true) ClsApplication.Centrale.prog.PrgTipoOut[outputIndex] = 1;
            else ClsApplication.Centrale.prog.PrgTipoOut[outputIndex] = 2;


            DialogResult = true;
            Close();
        }

        // -----------------------------------------------------------------------------------
        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // -----------------------------------------------------------------------------------
        private void RbMonostabile_Checked(object sender, RoutedEventArgs e)
        {
            // The time box follows whichever button is checked rather than the sender.
            if (!formLoaded) return;
            if (RbMonostabile.IsChecked == true) TxtTempo.IsEnabled = true;
            if (RbBistabile.IsChecked == true) TxtTempo.IsEnabled = false;
            if (RbIntermittent.IsChecked == true) TxtTempo.IsEnabled = true;

        }

      
    }
}
