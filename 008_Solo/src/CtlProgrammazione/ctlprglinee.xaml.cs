/*
 * Shows the wired lines programmed in the central unit in a grid and lets the user open, add or
 * reset a line. SetDataToList rebuilds ListLinee from the per-line arrays in
 * ClsApplication.Centrale.prog, and SetGrid then rebinds the grid on the UI dispatcher. Each
 * handler that changes data or the filter calls these two in that order. The "only programmed"
 * filter is stored in Settings, so the next load starts with the same choice. ClsLineaGrid is the
 * row model that turns raw byte codes into display text and an image.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Solo.Cls;
using Solo.FormProgrammazioni;
using Solo.Properties;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per ctlprglinee.xaml
    /// </summary>
    public partial class CtlPrgLinee : System.Windows.Controls.UserControl
    {
        public CtlPrgLinee()
        {
            InitializeComponent();
            ListLinee = new List<ClsLineaGrid>();
        }
        /// <summary>
        /// Settings instance read on load and written by the filter menu handlers, where it keeps
        /// the "only programmed" flag.
        /// </summary>
        Settings set = new Settings();
        /// <summary>
        /// The same list object is cleared and refilled on every rebuild rather than replaced, so
        /// the grid still holds that instance.
        /// </summary>
        private List<ClsLineaGrid> ListLinee = new List<ClsLineaGrid>();

        private void CtlPrgLinee_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked can raise the Checked or Unchecked handler, which also reloads;
            // the explicit reload below covers the case where the value does not change.
            MnVediSoloProgrammati.IsChecked = set.FrmLineeVisualizzaSoloProgrammati;
            SetDataToList();
            SetGrid();
        }
        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Public entry point for the hosting form to refresh the grid after the programming data
        /// changed elsewhere.
        /// </summary>
        public void ReloadData()
        {
            SetDataToList();
            SetGrid();
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // Marshals the rebuild onto the UI thread, since SetDataToList reads the IsChecked
            // state of a menu item and SetGrid touches the grid.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetDataToList();
                SetGrid();
            }));
        }

        private void SetDataToList()
        {
            try
            {
                ListLinee.Clear();
                bool aggiungi = true;
                // Every per-line array is indexed from 0 to MaxLineeFilari minus one. If one is
                // shorter, the exception is caught below and the list keeps only the rows added
                // before the failure.
                for (int i = 0; i < ClsApplication.Centrale.MaxLineeFilari; i++)
                {
                    aggiungi = true;
                    // A line counts as programmed only when its group value is nonzero; for
                    // example, index 3 with PrgLineaGruppi[3] equal to 0 is hidden while the
                    // filter is checked.
                    if (MnVediSoloProgrammati.IsChecked && ClsApplication.Centrale.prog.PrgLineaGruppi[i] == 0)
                    {
                        aggiungi = false;
                    }
                    if (aggiungi)
                    {
                        ClsLineaGrid linea = new ClsLineaGrid();
                        // Index is the 0-based array position used for editing and reset, while
                        // Numero is the 1-based number shown to the user.
                        linea.Index = i;
                        linea.Numero = i + 1;
                        linea.Nome = ClsApplication.GetLineaName(i);
                        linea.Attivazione = ClsApplication.Centrale.prog.PrgLineaAttivazione[i];
                        linea.Stato = ClsApplication.Centrale.prog.PrgLineaStato[i];
                        linea.Gruppi = ClsApplication.Centrale.prog.PrgLineaGruppi[i];
                        linea.UsciteAllarme = ClsApplication.Centrale.prog.PrgLineaUscita[i];
                        ListLinee.Add(linea);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the grid simply shows a partial or empty
                // list.
                ClsApplication.SaveLogsFile("CtlPrgLinee", "SetDataToList", "-", ex.Message);
            }
        }

        private void SetGrid()
        {
            // Invoke is synchronous, so the grid is rebound before the caller continues.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                GridLinee.DataContext = ListLinee;
                GridLinee.ItemsSource = ListLinee;
                // Refresh is needed because ItemsSource is assigned the same list object each
                // time, so the assignment alone does not re-read the changed contents.
                GridLinee.Items.Refresh();
            }));
        }

        /// <summary>
        /// Performs no check and always reports the data as valid.
        /// </summary>
        public bool DatiCorretti()
        {
            return true;
        }

        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsLineaGrid riga = (ClsLineaGrid)GridLinee.SelectedItem;
            if (riga == null) return;
            AperturaFinestraLinea(riga.Index);
        }

        private void BtAggiungiCanale_Click(object sender, RoutedEventArgs e)
        {
            // A result of -1 means no free line is available, so no editor opens.
            int index = ClsApplication.GetIndexLineaLibero();
            if (index == -1) return;
            AperturaFinestraLinea(index);
        }

        private void AperturaFinestraLinea(int IndexIO)
        {
            // ShowDialog blocks until the editor closes. The list is rebuilt whatever the dialog
            // result, because the editor may have written to the arrays.
            new FrmLineaFull(IndexIO).ShowDialog();
            SetDataToList();
            SetGrid();
        }

        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
        {
            // The flag is saved before the rebuild; SetDataToList reads IsChecked, which is
            // already true at this point.
            set.FrmLineeVisualizzaSoloProgrammati = true;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
        {
            set.FrmLineeVisualizzaSoloProgrammati = false;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            // Opens the filter context menu on a normal click, instead of only on a right click.
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }

        private void BtResetCanale_Click(object sender, RoutedEventArgs e)
        {
            ClsLineaGrid riga = (ClsLineaGrid)GridLinee.SelectedItem;
            if (riga == null) return;
            // After the reset the line's group value is 0, so with the filter checked the line
            // drops out of the rebuilt grid.
            ResetDefault(riga.Index);
            SetDataToList();
            SetGrid();
        }

        private void ResetDefault(int indexLinea)
        {
            try
            {
                int i = indexLinea;
                // Restores the default name, for example "Linea 5" for index 4, passed through
                // AdjustStringLength with a length of 32.
                ClsApplication.SetLineName(i, ClsApplication.AdjustStringLength("Linea " + (i + 1).ToString(), 32, true));
                // Writes default values into each per-line array at position i only; other lines
                // are not touched.
                ClsApplication.Centrale.prog.PrgLineaAttivazione[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaStato[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaGruppi[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaUscita[i] = 6;
                ClsApplication.Centrale.prog.PrgLineaTempoIngresso[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaTempoUscita[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaAutoesclusione[i] = 6;
                ClsApplication.Centrale.prog.PrgLineaInibizione[i] = 120;
                ClsApplication.Centrale.prog.PrgLineaAttributi[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[i] = 0;
            }
            catch (Exception ex)
            {
                // The failing line index is logged, and nothing is rethrown.
                ClsApplication.SaveLogsFile("Linee", "ResetDefault", Convert.ToString(indexLinea), ex.Message);
            }
        }

        /// <summary>
        /// Row model for the grid. It holds copies of the raw bytes, and its String and image
        /// properties are computed on every read.
        /// </summary>
        internal class ClsLineaGrid
        {
            public int Index { get; set; }
            public int Numero { get; set; }
            public string Nome { get; set; }
            public byte Attivazione { get; set; }
            public byte Stato { get; set; }
            public byte Gruppi { get; set; }
            public byte UsciteAllarme { get; set; }
            public string StringAttivazione
            {
                get
                {
                    // Any activation code outside 0 to 6 is shown as "-".
                    switch (Attivazione)
                    {
                        case 0: return "DIRETTA";
                        case 1: return "RITARDATA";
                        case 2: return "RITARDATA_A_SEGUIRE";
                        case 3: return "24 ORE";
                        case 4: return "COMANDO GRUPPI";
                        case 5: return "COMANDO GRUPPI IMPULSIVO";
                        case 6: return "RITARDATA CON RIARMO";
                        default: return "-";
                    }
                }
            }
            public string StringStato
            {
                get
                {
                    switch (Stato)
                    {
                        case 0: return "ATTIVO";
                        case 1: return "ESCLUSO";
                        case 2: return "IN PROVA";
                        default: return "-";
                    }
                }
            }
            /// <summary>
            /// Text and image formatting is delegated to ClsApplication from the stored byte
            /// values.
            /// </summary>
            public string StringGruppi { get { return ClsApplication.GetGruppiString(Gruppi); } }
            public string StringUsciteAllarme { get { return ClsApplication.GetUsciteString(UsciteAllarme); } }
            public BitmapImage ImgStatoLinea { get { return ClsApplication.ImmagineStatoLineaCanale(Stato); } }
        }
    }
}
