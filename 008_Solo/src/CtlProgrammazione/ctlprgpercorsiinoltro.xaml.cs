/*
 * Lists the 16 Wlink repeater paths stored in ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths,
 * each a row of six byte IDs, and lets the user edit or clear one. LoadDataFromProgramming builds
 * a new ClsSingleWlinkPath list from the array and binds it to the grid. It runs on load, on
 * ReloadData, after a confirmed edit dialog and after a reset. A separate button opens a modal
 * window for choosing a router peripheral.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Solo.Cls;
using Solo.FormsUtils;
using Solo.Properties;
using TorvaVo;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per ctlprgpercorsiinoltro.xaml
    /// </summary>
    public partial class CtlPrgPercorsiInoltro : System.Windows.Controls.UserControl
    {
        public CtlPrgPercorsiInoltro()
        {
            InitializeComponent();
        }
        Settings set = new Settings();
        /// <summary>
        /// The field is replaced by a new list on each load rather than cleared.
        /// </summary>
        public List<ClsSingleWlinkPath> ListPercorsi = new List<ClsSingleWlinkPath>();
        private void CtlPrgAlimentazioni_Loaded(object sender, RoutedEventArgs e)
        {
            LoadDataFromProgramming();
            SetForm();
        }
        private void CtlPrgAlimentazioni_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        private void SetForm()
        {

        }

        private void LoadDataFromProgramming()
        {
            ListPercorsi = new List<ClsSingleWlinkPath>();
            // Reads a fixed 16 rows, with columns 0 to 5 of the second dimension.
            for (int i = 0; i < 16; i++)
            {
                ClsSingleWlinkPath percorso = new ClsSingleWlinkPath();
                percorso.Index = i;
                percorso.Id1 = ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 0];
                percorso.Id2 = ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 1];
                percorso.Id3 = ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 2];
                percorso.Id4 = ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 3];
                percorso.Id5 = ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 4];
                percorso.Id6 = ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 5];
                ListPercorsi.Add(percorso);
            }

            // A new list is assigned each time, so the grid rebinds to the fresh rows.
            GridWlinkPath.ItemsSource = ListPercorsi;
            GridWlinkPath.Items.Refresh();
        }

        public void ReloadData()
        {
            LoadDataFromProgramming();
            SetForm();
        }

        public bool DatiCorretti()
        {
            // Performs no validation and always returns true.
            return true;
        }

        /// <summary>
        /// Row model for one path. Index is the 0-based row in PrgWlinkRepeaterPaths.
        /// </summary>
        public class ClsSingleWlinkPath
        {
            public int Index { get; set; }
            public byte Id1 { get; set; }
            public byte Id2 { get; set; }
            public byte Id3 { get; set; }
            public byte Id4 { get; set; }
            public byte Id5 { get; set; }
            public byte Id6 { get; set; }
            /// <summary>
            /// Index 0 displays as "Percorso 1".
            /// </summary>
            public string StrNumero { get { return "Percorso " + (Index + 1).ToString(); } }
            /// <summary>
            /// Each ID is shown as a plain decimal number, so a cleared hop shows "0".
            /// </summary>
            public string StrPath1 { get { return Convert.ToString(Id1); } }
            public string StrPath2 { get { return Convert.ToString(Id2); } }
            public string StrPath3 { get { return Convert.ToString(Id3); } }
            public string StrPath4 { get { return Convert.ToString(Id4); } }
            public string StrPath5 { get { return Convert.ToString(Id5); } }
            public string StrPath6 { get { return Convert.ToString(Id6); } }
        }

        #region
        private void GridWlinkPath_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsSingleWlinkPath riga = (ClsSingleWlinkPath)GridWlinkPath.SelectedItem;
            if (riga == null) return;
            AperturaFinestraPercorsoInoltro(riga.Index);
        }
        private void AperturaFinestraPercorsoInoltro(int index)
        {
            // Negative indices are ignored before the dialog is built.
            if (index < 0) return;
            FrmPercorsoInoltro frm = new FrmPercorsoInoltro(index);
            frm.ShowDialog();
            // The grid is reloaded only when the dialog returns true; a cancelled dialog leaves
            // the rows as they were.
            if (frm.DialogResult == true)
            {
                LoadDataFromProgramming();
            }
        }

        private void BtReset_Click(object sender, RoutedEventArgs e)
        {
            ClsSingleWlinkPath riga = (ClsSingleWlinkPath)GridWlinkPath.SelectedItem;
            if (riga == null) return;
            // Sets all six IDs of the selected path to 0 directly in the shared array, without
            // asking for confirmation.
            for (int i = 0; i < 6; i++)
            {
                ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[riga.Index, i] = 0;
            }
            LoadDataFromProgramming();
        }

        private void BtProgrammaExtender_Click(object sender, RoutedEventArgs e)
        {
            // Opens the router selection window modally; the path grid is not reloaded afterwards.
            Window frm = new FrmSceltaPerifericaVarie(TorvaVo.FrmSceltaPerifericaVarie.TipoPerifericaScelta.ROUTERS);
            frm.ShowDialog();
        }
        #endregion
    }
}
