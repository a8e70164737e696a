/*
 * Shows each installed terminal as a row in the GridCanali data grid, with its 1-based number,
 * name, groups, type and type image. The rows are rebuilt into one shared list and rebound to the
 * grid at three points: on load, on ReloadData, and whenever the central raises a programming
 * request. Double-clicking a row opens the configuration dialog that matches the terminal's type
 * bits, and the grid reloads only when that dialog returns OK. A committed name edit is written
 * both to the row and to the programming. The central's event is subscribed on load and removed on
 * unload.
 */
using ImxGate.Cls;
using ImxGate.FormProgrammazioni;
using ImxGate.FormPerifericheRs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgTerminali.xaml
    /// </summary>
    public partial class CtlPrgTerminali : UserControl
    {
        Properties.Settings set = new Properties.Settings();

        public CtlPrgTerminali()
        {
            InitializeComponent();
            ListTerminali = new List<ClsTerminaleGrid>();
        }

        private void CtlPrgUscite_Loaded(object sender, RoutedEventArgs e)
        {
            // This subscription is paired with the removal in Grid_Unloaded, so that the central
            // stops calling back into a control that is no longer shown.
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;

            SetDataToList();
            SetGrid();
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
             ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }

        public void ReloadData()
        {
            SetDataToList();
            SetGrid();
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // The central's event may arrive off the UI thread, so the rebuild runs through the
            // dispatcher before the list and the grid are touched.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetDataToList();
                SetGrid();
            }));
        }
        /// <summary>
        /// This one list instance is cleared and refilled on every rebuild rather than replaced,
        /// and it stays the grid's ItemsSource throughout.
        /// </summary>
        System.Collections.Generic.List<ClsTerminaleGrid> ListTerminali = new System.Collections.Generic.List<ClsTerminaleGrid>();

        private void SetDataToList()
        {
            ListTerminali.Clear();
            // The loop covers slots 0 to InstalledTerminals − 1 and reads PrgGruppiTerminali at
            // the same slot. Index keeps the 0-based slot for array access, while Numero is the
            // 1-based number shown to the user.
            for (int index = 0; index < ClsApplication.Centrale.head.InstalledTerminals; index++)
            {
                ClsTerminaleGrid termGrid = new ClsTerminaleGrid();
                termGrid.Index = index;
                termGrid.Numero = index + 1;
                termGrid.Nome = ClsApplication.GetTerminalName(index);
                termGrid.Gruppi = ClsApplication.Centrale.prog.PrgGruppiTerminali[index];

                ListTerminali.Add(termGrid);
            }
        }

        private void SetGrid()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The same list reference is reassigned, and a List does not notify the grid of
                // changes, so Items.Refresh is what makes the grid re-read the rows.
                GridCanali.ItemsSource = ListTerminali;
                GridCanali.Items.Refresh();
            }));
        }

        internal class ClsTerminaleGrid
        {
            public int Index { get; set; }
            public int Numero { get; set; }
            public string Nome { get; set; }

            /// <summary>
            /// The type is recomputed from the head bitmasks on every read, using bit Index. If the
            /// bit is set in TerminalTypes the result is 1, else if it is set in TerminalStarlight
            /// the result is 2, otherwise 3. For example, Index 3 gives a mask of 8; with
            /// TerminalTypes = 0x0A that bit is set, so the result is 1 even if the Starlight bit
            /// is also set.
            /// </summary>
            public byte Tipo
            {
                get
                {
                    int pow = (int)Math.Pow(2, Index);
                    long t = (ClsApplication.Centrale.head.TerminalTypes & pow);
                    if (t > 0)
                    {
                        return 1;
                    }
                    else
                    {
                        t = (ClsApplication.Centrale.head.TerminalStarlight & pow);
                        if (t > 0)
                        {
                            return 2;
                        }
                        else
                        {
                            return 3;
                        }
                    }
                }
            }

            public byte Gruppi { get; set; }
            public string StringGruppi
            {
                get { return ClsApplication.GetGruppiString(Gruppi); }
            }
            /// <summary>
            /// Maps the same 1/2/3 codes to display text, so any code other than 1 or 2 shows as
            /// the reader text.
            /// </summary>
            public string StringTipo { get { if (Tipo == 1) { return "Vision"; } else if (Tipo == 2) { return "Starlight"; } return "Ape/Proxy reader"; } }
            public System.Windows.Media.Imaging.BitmapImage ImgDispositivo { get { return ClsApplication.ImmagineTerminale(Tipo); } }
        }

        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsTerminaleGrid termGrid = (ClsTerminaleGrid)GridCanali.SelectedItem;
            if (termGrid == null)
            {
                return;
            }

            // Each branch passes the 0-based slot to its dialog and calls ReloadData only when
            // DialogResult is true, so a cancelled dialog leaves the grid untouched.
            if (termGrid.Tipo == 1)
            {
                FrmRsVision frm = new FrmRsVision(termGrid.Index);
                frm.ShowDialog();
                if (frm.DialogResult == true)
                {
                    ReloadData();
                }
            }
            else  if (termGrid.Tipo == 2)
            {
                FrmRsStarlight frm = new FrmRsStarlight(termGrid.Index);
                frm.ShowDialog();
                if (frm.DialogResult == true)
                {
                    ReloadData();
                }
            }
            else if (termGrid.Tipo == 3)
            {
                FrmRsProxyReader frm = new FrmRsProxyReader(termGrid.Index);
                frm.ShowDialog();
                if (frm.DialogResult == true)
                {
                    ReloadData();
                }
            }
        }

        /// <summary>
        /// Nome is the only editable column, so EditingElement is a TextBox. The committed text is
        /// written to the row with the same Index and to the programming.
        /// </summary>
        private void GridCanali_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        { 
            // Cancelled edits are ignored, so the row and the programming keep their previous
            // name.
            if (e.EditAction == System.Windows.Controls.DataGridEditAction.Commit)
            {
                ClsTerminaleGrid termGrid = (ClsTerminaleGrid)GridCanali.SelectedItem;
                TextBox txt = (TextBox)e.EditingElement;
                ListTerminali.Find(term => term.Index == termGrid.Index).Nome = txt.Text;
                // Only the stored name goes through AdjustStringLength with length 24. The grid
                // row keeps the text exactly as typed until the next reload reads the stored name
                // back.
                ClsApplication.SetTerminalName(termGrid.Index, ClsApplication.AdjustStringLength(txt.Text, 24, true));
            }
        }
    }
}
