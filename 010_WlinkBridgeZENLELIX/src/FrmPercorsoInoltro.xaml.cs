using System;
using System.Windows;
using TorvaVo;
using WlinkBridgeZENLELIX.Cls;

namespace WlinkBridgeZENLELIX
{
    public partial class FrmPercorsoInoltro
    {
        /// <summary>
        /// Row of WlinkRepeaterPaths edited here; its six columns 0..5 map to Txt1..Txt6.
        /// </summary>
        private readonly int index;
        public FrmPercorsoInoltro(int Index)
        {
            InitializeComponent();
            index = Index;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadDataFromProgramming();
        }

        private void LoadDataFromProgramming()
        {
            Txt1.Text = Convert.ToString(ClsApplication.Centrale.prog.WlinkRepeaterPaths[index, 0]);
            Txt2.Text = Convert.ToString(ClsApplication.Centrale.prog.WlinkRepeaterPaths[index, 1]);
            Txt3.Text = Convert.ToString(ClsApplication.Centrale.prog.WlinkRepeaterPaths[index, 2]);
            Txt4.Text = Convert.ToString(ClsApplication.Centrale.prog.WlinkRepeaterPaths[index, 3]);
            Txt5.Text = Convert.ToString(ClsApplication.Centrale.prog.WlinkRepeaterPaths[index, 4]);
            Txt6.Text = Convert.ToString(ClsApplication.Centrale.prog.WlinkRepeaterPaths[index, 5]);

        }

        /// <summary>
        /// Each hop must be exactly "0" or within 16..80, so Convert.ToByte always gets a value
        /// that fits. The "0" test is an exact string match, so text like "00" relies on the range
        /// check alone. All six fields are checked before any is stored, so when a field fails
        /// nothing is written to the programming and false is returned.
        /// </summary>
        private bool DatiCorretti()
        {
            string[] salti = { Txt1.Text, Txt2.Text, Txt3.Text, Txt4.Text, Txt5.Text, Txt6.Text };
            foreach (string s in salti)
            {
                if (!ClsApplication.CheckValueLimits(s, 16, 80) && s != "0")
                {
                    ClsApplication.ShowMessage("Valore percorso non valido: [0, 16->80]", true);
                    return false;
                }
            }
            for (int i = 0; i < 6; i++)
            {
                ClsApplication.Centrale.prog.WlinkRepeaterPaths[index, i] = Convert.ToByte(salti[i]);
            }
            return true;
        }
        /// <summary>
        /// The dialog closes with true only when all six hops were accepted.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti()) return;
            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
