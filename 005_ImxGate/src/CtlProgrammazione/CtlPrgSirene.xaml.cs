/*
 * Lists the RS sirens of the control panel in a grid, one row per siren from 0 to head.NumSirene
 * minus one, with name, group byte and a type derived from head.TipoSirene. SetDataToList refills
 * the shared listSirene, and SetGrid then rebinds it on the UI thread. The pair runs on Loaded, on
 * ReloadData, on the panel's ProgrammingRequestEvent and after a detail dialog closes with a true
 * result. The event handler is attached on Loaded and detached on Unloaded. A double-click opens
 * one of three dialogs, chosen from the row's Tipo and the raw type in TipoSirene.
 */
using ImxGate.Cls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    public partial class CtlPrgSirene : UserControl
    {
        Properties.Settings set = new Properties.Settings();
        /// <summary>
        /// The same instance serves as the grid's ItemsSource, and SetDataToList clears and refills
        /// it in place. SetGrid calls Items.Refresh so the grid shows the new rows even though the
        /// reference has not changed.
        /// </summary>
        List<ClsSireneGrid> listSirene = new List<ClsSireneGrid>();
        public CtlPrgSirene()
        {
            InitializeComponent();

            listSirene = new List<ClsSireneGrid>();
        }

        private void CtlPrgUscite_Loaded(object sender, RoutedEventArgs e)
        {
            // Attached here and detached in Grid_Unloaded, so a control that loads again does not
            // collect a second handler.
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
            // Invoke runs the rebuild synchronously on the UI dispatcher, so the list and the grid
            // change only on the UI thread, whatever thread raised the event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetDataToList();
                SetGrid();
            });
        }
        void SetDataToList()
        {
            try
            {

                listSirene.Clear();


                // With NumSirene at 0 the list stays empty. If an array index fails, the catch
                // logs the error and the list keeps the rows added so far.
                int maxItems = ClsApplication.Centrale.head.NumSirene;
                for (int i = 0; i < maxItems; i++)
                {
                    ClsSireneGrid cgi = new ClsSireneGrid();
                    // Index is the zero-based slot used for every array lookup, and Numero is the
                    // one-based number shown to the user: slot 0 shows as 1.
                    cgi.Index = i;
                    cgi.Numero = i + 1;
                    cgi.Nome = ClsApplication.GetSirenName(i);
                    cgi.Gruppi = ClsApplication.Centrale.prog.PrgRsSirenGroups[i];
                    listSirene.Add(cgi);
                }

            }
            catch (Exception ex)
            {
                // Only the message is logged and nothing is rethrown, so SetGrid still binds
                // whatever rows the list holds.
                ClsApplication.SaveLogsFile("CtlPrgSirene", "SetDataToList", "-", ex.Message, false);
            }
        }
        void SetGrid()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                GridSirene.ItemsSource = listSirene;
                GridSirene.Items.Refresh();
            });
        }

        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsSireneGrid selectedItem = (ClsSireneGrid)GridSirene.SelectedItem;
            if (selectedItem == null) return;

            bool showForm = false;
            // Tipo 1 means the raw entry in TipoSirene is 0, and that case opens the Evo/Diesis
            // dialog.
            if (selectedItem.Tipo == 1)
            {
                FormPerifericheRs.FrmRsDiesisEvo frm = new FormPerifericheRs.FrmRsDiesisEvo(selectedItem.Index);
                frm.ShowDialog();
                showForm = (bool)frm.DialogResult;
            }
            else if (selectedItem.Tipo == 2)
            {
                // For Tipo 2 the raw type picks the dialog: FLY or FLY_RS opens FrmRsFly, and
                // DSOUND opens FrmRsDsound. Any other value opens nothing and leaves showForm
                // false.
                int tipo = ClsApplication.Centrale.head.TipoSirene[selectedItem.Index];
                if (tipo == (int)ClsApplication.enumPeriferiche.FLY || tipo == (int)ClsApplication.enumPeriferiche.FLY_RS)
                {
                    FormPerifericheRs.FrmRsFly frm = new FormPerifericheRs.FrmRsFly(selectedItem.Index);
                    frm.ShowDialog();
                    showForm = (bool)frm.DialogResult;
                }
                else if (tipo == (int)ClsApplication.enumPeriferiche.DSOUND)
                {
                    FormPerifericheRs.FrmRsDsound frm = new FormPerifericheRs.FrmRsDsound(selectedItem.Index);
                    frm.ShowDialog();
                    showForm = (bool)frm.DialogResult;
                }
            }

            // The rows are rebuilt only when a dialog closed with a true result.
            if (showForm)
            {
                SetDataToList();
                SetGrid();
            }
        }

        private void GridCanali_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var editAction = e.EditAction;
        }

        internal class ClsSireneGrid
        {
            public int Index { get; set; }
            public int Numero { get; set; }
            public string Nome { get; set; }
            /// <summary>
            /// Read live from head on each access and reduced to two values: a raw type of 0 gives
            /// 1, and any other value gives 2.
            /// </summary>
            public byte Tipo { get { return ClsApplication.Centrale.head.TipoSirene[this.Index] == 0 ? (byte)1 : (byte)2; } }
            public byte Gruppi { get; set; }
            public string StringGruppi { get { return ClsApplication.GetGruppiString(this.Gruppi, false); } }
            /// <summary>
            /// For Tipo 2 the label is the enum name with underscores replaced by spaces, so FLY_RS
            /// shows as "FLY RS".
            /// </summary>
            public string StringTipo
            {
                get
                {
                    if (this.Tipo == 1) return "Evo-xp/Diesis";
                    else if (this.Tipo == 2) return ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.head.TipoSirene[this.Index]).ToString().Replace("_", " ");
                    else return "-";
                }
            }
            /// <summary>
            /// Computed on each read from Tipo and Index through ImmagineSirena.
            /// </summary>
            public System.Windows.Media.Imaging.BitmapImage ImgDispositivo { get { return ClsApplication.ImmagineSirena(this.Tipo, this.Index); } }
        }
    }
}
