/*
 * Shows the 16 forwarding paths stored in the shared programming table, each a row of six byte
 * ids, in the GridWlinkPath grid. On Loaded the control subscribes to the central object's
 * ProgrammingRequestEvent and builds the rows, and Unloaded removes that handler. The event, the
 * edit dialog and the reset button all end in the same rebuild, which makes fresh row objects from
 * the table. Edits go to the table first, never to the rows.
 */
#pragma warning disable CA1416 // Validate platform compatibility

using HandyControl.Tools.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgPercorsiInoltro.xaml
    /// </summary>
    public partial class CtlPrgPercorsiInoltro : UserControl
    {
        Properties.Settings set = new Properties.Settings();

        /// <summary>
        /// One grid row. The Str properties give the bound text, and StrNumero shows Index plus
        /// one, so index 0 reads "Percorso 1".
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
            public string StrNumero { get { return "Percorso " + (this.Index + 1).ToString(); } }
            public string StrPath1 { get { return Convert.ToString(this.Id1); } }
            public string StrPath2 { get { return Convert.ToString(this.Id2);} }
            public string StrPath3 { get { return Convert.ToString(this.Id3);} }
            public string StrPath4 { get { return Convert.ToString(this.Id4);} }
            public string StrPath5 { get { return Convert.ToString(this.Id5);} }
            public string StrPath6 { get { return Convert.ToString(this.Id6);} }
          }

        /// <summary>
        /// Replaced by a new list on every load, so a reference taken earlier stops matching the
        /// grid.
        /// </summary>
        public List<ClsSingleWlinkPath> ListPercorsi = new List<ClsSingleWlinkPath>();
        public CtlPrgPercorsiInoltro()
        {
            InitializeComponent();
        }

        private void CtlPrgAlimentazioni_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded adds one handler and each Unloaded removes one, so a reloaded control is
            // not called twice per event.
            Cls.ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;

            LoadDataFromProgramming();
            SetForm();
        }

        private void CtlPrgAlimentazioni_Unloaded(object sender, RoutedEventArgs e)
        {
            Cls.ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }
        private void SetForm()
        {
        }

        /// <summary>
        /// Copies rows 0 to 15 and columns 0 to 5 of PrgWlinkRepeaterPaths into new row objects.
        /// Later table changes appear only after this runs again.
        /// </summary>
        private void LoadDataFromProgramming()
        {
            ListPercorsi = new List<ClsSingleWlinkPath>();
            for (int i = 0; i < 16; i++)
            {
                ClsSingleWlinkPath cls = new ClsSingleWlinkPath();
                cls.Index =i;
                cls.Id1 = Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 0];
                cls.Id2 = Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 1];
                cls.Id3 = Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 2];
                cls.Id4 = Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 3];
                cls.Id5 = Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 4];
                cls.Id6 = Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[i, 5];
                this.ListPercorsi.Add(cls);
            }
            // Binding the new list and calling Refresh makes the grid show the rebuilt rows.
            this.GridWlinkPath.ItemsSource = this.ListPercorsi;
            this.GridWlinkPath.Items.Refresh();
        }

        public void ReloadData()
        {
            LoadDataFromProgramming();
            SetForm();
        }
        /// <summary>
        /// Always reports the data as valid; nothing is checked.
        /// </summary>
        public bool DatiCorretti()
        {
            return true;
        }

        private void Centrale_ProgrammingRequestEvent(object? sender, EventArgs e)
        {
            // The grid may only be touched on the UI thread. Invoke runs the reload there and
            // blocks the raising thread until it finishes.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ReloadData();
            }));
        }

        private void GridWlinkPath_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // SelectedItem is null when no row is selected, and the click is then ignored.
            ClsSingleWlinkPath? path = (ClsSingleWlinkPath?)this.GridWlinkPath.SelectedItem;
            if (path == null) return;
            AperturaFinestraPercorsoInoltro(path.Index);
        }

        void AperturaFinestraPercorsoInoltro(int index)
        {
            if (index < 0) { return; }
            FormsUtils.FrmPercorsoInoltro finestra = new FormsUtils.FrmPercorsoInoltro(index);
            finestra.ShowDialog();
            // The grid is rebuilt only when the dialog returns true, so a cancelled edit leaves
            // the rows as they were.
            if (finestra.DialogResult == true)
            {
                this.LoadDataFromProgramming();
            }
        }

        private void BtReset_Click(object sender, RoutedEventArgs e)
        {
            ClsSingleWlinkPath? path = (ClsSingleWlinkPath?)this.GridWlinkPath.SelectedItem;
            if (path == null) return;
            // Zeroes all six ids of the selected path directly in the shared table, without asking
            // for confirmation, then rebuilds the grid.
            for (int i = 0; i < 6; i++)
            {
                Cls.ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[path.Index, i] = 0;
            }
            LoadDataFromProgramming();
        }

        private void BtProgrammaExtender_Click(object sender, RoutedEventArgs e)
        {
            // Opens the peripheral choice dialog limited to ROUTERS. Its result is not read here.
            TorvaVo.FrmSceltaPerifericaVarie finestra = new TorvaVo.FrmSceltaPerifericaVarie(TorvaVo.FrmSceltaPerifericaVarie.TipoPerifericaScelta.ROUTERS);
            finestra.ShowDialog();
        }
    }

}
