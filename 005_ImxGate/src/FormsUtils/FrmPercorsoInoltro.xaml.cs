/*
 * Edits one Wlink repeater path: six hops stored in the row of PrgWlinkRepeaterPaths chosen by the
 * index given to the constructor. Loading copies the six stored values into six text boxes. Saving
 * validates every box and only then writes all six back, so a rejected value leaves the row
 * untouched. The dialog result tells the caller whether the row was saved.
 */
using System;
using System.Windows;
using System.Timers;
using System.Windows.Controls;
using ImxGate.Cls;
using System.Windows.Threading;
using static ImxGate.Cls.ClsApplication;
using System.Windows.Controls.Primitives;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmPercorsoInoltro.xaml
    /// </summary>
    public partial class FrmPercorsoInoltro : Window
    {
        /// <summary>
        /// Row of PrgWlinkRepeaterPaths this dialog reads and writes; columns 0 to 5 map to Txt1 to
        /// Txt6.
        /// </summary>
        private int index;
        
        public FrmPercorsoInoltro(int Index)
        {
            InitializeComponent();

            this.index = Index;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadDataFromProgramming();
        }
        private void LoadDataFromProgramming()
        {
            Txt1.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[index,0]);
            Txt2.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[index,1]);
            Txt3.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[index,2]);
            Txt4.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[index,3]);
            Txt5.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[index,4]);
            Txt6.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[index,5]);
        }
                                                                                                        
        private bool DatiCorretti()
        {
            // The box order here must match the column order used when loading.
            string[] salti = { Txt1.Text, Txt2.Text, Txt3.Text, Txt4.Text, Txt5.Text, Txt6.Text };
            foreach (string s in salti)
            {
                // A hop is accepted when CheckValueLimits accepts it for 16 to 80, or when it is
                // exactly the text "0". The first failing hop shows an error and returns before
                // anything is written.
                if (!Cls.ClsApplication.CheckValueLimits(s, 16, 80) && s != "0") { Cls.ClsApplication.ShowMessage("Valore percorso non valido: [0, 16->80]", true); return false; }
            }
            // Reached only after every hop has passed, so the whole row is written at once.
            for (int i = 0; i < 6; i++)
                Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[index, i] = Convert.ToByte(salti[i]);
            return true;
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // On failure the dialog stays open for correction.
            if (!DatiCorretti()) { return; }
            this.DialogResult = true;
            this.Close();
        }
        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
