/*
 * Shows the panel's wired lines in a grid and lets the user edit, reset, move and copy their
 * settings, which live in per-line arrays on ClsApplication.Centrale.prog indexed by line.
 * SetDataToList rebuilds ListLinee from those arrays, optionally skipping lines whose group mask
 * is zero, and SetGrid rebinds the grid to that list on the UI thread. Every action that writes
 * the arrays calls this pair afterwards, directly or through ReloadData. LineaCopiata is the only
 * state carried between clicks: cut stores a source index, and paste moves that line's settings
 * onto the selected one and then resets the source. The control subscribes to the panel's
 * ProgrammingRequestEvent on Loaded, unsubscribes in Grid_Unloaded, and refreshes whenever the
 * event fires.
 */
using ImxGate.Cls;
using ImxGate.FormProgrammazioni;
using ImxGate.FormsUtils;
using ImxGate.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgLinee.xaml
    /// </summary>
    public partial class CtlPrgLinee : UserControl
    {
        /// <summary>
        /// Persists the "show only programmed" filter choice; it is read on Loaded and saved on
        /// each toggle of the menu item.
        /// </summary>
        private Settings set = new Properties.Settings();

        /// <summary>
        /// Rows bound to the grid; the same list instance is cleared and refilled on every refresh
        /// instead of being replaced, so the grid has to be told to refresh its items.
        /// </summary>
        private List<ClsLineaGrid> ListLinee = new List<ClsLineaGrid>();
        /// <summary>
        /// Index of the line marked by cut, or 0xFFFF when nothing is marked; paste compares
        /// against 0xFFFF before doing anything, and being a ushort it can only hold indices below
        /// 65535 as real marks.
        /// </summary>
        private ushort LineaCopiata = 0xFFFF;
        /// <summary>
        /// One grid row: a snapshot of a line's raw bytes taken at refresh time, plus read-only
        /// text properties the grid columns bind to; changing a row object does not write back to
        /// the program arrays.
        /// </summary>
        internal class ClsLineaGrid
        {
            /// <summary>
            /// Zero-based index used to address the prog arrays; Numero is the one-based number
            /// shown to the user.
            /// </summary>
            public int Index { get; set; }
            public int Numero { get; set; }
            public string Nome { get; set; }
            public byte Tipo { get; set; }
            public byte Attivazione { get; set; }
            public byte Stato { get; set; }
            public byte Gruppi { get; set; }
            public byte UsciteAllarme { get; set; }

            /// <summary>
            /// Maps the type code to its label; codes outside 0..4 give an empty string, while the
            /// activation and state maps below give "-".
            /// </summary>
            public string StringTipo
            {
                get
                {
                    switch (Tipo)
                    {
                        case 0:
                            return "BILANCIATA";
                        case 1:
                            return "NORMALMENTE CHIUSA";
                        case 2:
                            return "MICROPULSE";
                        case 3:
                            return "ANALOGICA DAC";
                        case 4:
                            return "FASTSWITCH";
                        default:
                            return "";
                    }
                }
            }
            /// <summary>
            /// Activation code 0..6 to its label, "-" for any other value.
            /// </summary>
            public string StringAttivazione
            {
                get
                {
                    switch (Attivazione)
                    {
                        case 0:
                            return "DIRETTA";
                        case 1:
                            return "RITARDATA";
                        case 2:
                            return "RITARDATA_A_SEGUIRE";
                        case 3:
                            return "24 ORE";
                        case 4:
                            return "COMANDO GRUPPI";
                        case 5:
                            return "COMANDO GRUPPI IMPULSIVO";
                        case 6:
                            return "RITARDATA CON RIARMO";
                        default:
                            return "-";
                    }
                }
            }
            /// <summary>
            /// State code 0..2 to its label; the same Stato byte also selects the icon returned by
            /// ImgStatoLinea.
            /// </summary>
            public string StringStato
            {
                get
                {
                    switch (Stato)
                    {
                        case 0:
                            return "ATTIVO";
                        case 1:
                            return "ESCLUSO";
                        case 2:
                            return "IN PROVA";
                        default:
                            return "-";
                    }
                }
            }
            /// <summary>
            /// Group bitmask rendered through ClsApplication.GetGruppiString with its second
            /// argument false.
            /// </summary>
            public string StringGruppi
            {
                get
                {
                    return ClsApplication.GetGruppiString(Gruppi, false);
                }
            }
            public string StringUsciteAllarme
            {
                get
                {
                    return ClsApplication.GetUsciteString(UsciteAllarme);
                }
            }
            public BitmapImage ImgStatoLinea
            {
                get
                {
                    return ClsApplication.ImmagineStatoLineaCanale(Stato);
                }
            }
        }

        public CtlPrgLinee()
        {
            InitializeComponent();
            ListLinee = new List<ClsLineaGrid>();
        }


        private void CtlPrgLinee_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the filter before the first fill so the initial list already respects it;
            // if this changes the menu item's state, its Checked or Unchecked handler also runs,
            // saving the setting and refilling.
            MnVediSoloProgrammati.IsChecked = set.FrmLineeVisualizzaSoloProgrammati;
            // Paired with the removal in Grid_Unloaded; if Loaded fires again after an unload, the
            // handler is added back once.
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
        /// <summary>
        /// The refill reads MnVediSoloProgrammati.IsChecked, a WPF property, so it runs inside
        /// Dispatcher.Invoke; Invoke blocks the thread that raised the event until the list and
        /// grid are rebuilt.
        /// </summary>
        private void Centrale_ProgrammingRequestEvent(object? sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetDataToList();
                SetGrid();
            }));
        }
        /// <summary>
        /// Rebuilds ListLinee for indices 0..MaxLineeFilari-1. With the filter on, a line whose
        /// PrgLineaGruppi byte is 0 is left out: with groups [3,0,1], only numbers 1 and 3 are
        /// listed, with Index 0 and 2. An exception, such as an array shorter than MaxLineeFilari,
        /// is logged and leaves the list holding only the rows added before it.
        /// </summary>
        private void SetDataToList()
        {
            try
            {
                ListLinee.Clear();
                bool bOk = true;
                for (int i = 0; i < ClsApplication.Centrale.MaxLineeFilari; i++)
                {
                    bOk = true;
                    // IsChecked is a bool?, so comparing with true treats null the same as
                    // unchecked.
                    if (MnVediSoloProgrammati.IsChecked == true)
                    {
                        if (ClsApplication.Centrale.prog.PrgLineaGruppi[i] == 0)
                        {
                            bOk = false;
                        }
                    }
                    if (bOk == true)
                    {
                        ClsLineaGrid cell = new ClsLineaGrid();
                        cell.Index = i;
                        cell.Numero = i + 1;
                        cell.Nome = ClsApplication.GetLineaName(i);
                        cell.Tipo = ClsApplication.Centrale.prog.PrgLineaTipo[i];
                        cell.Attivazione = ClsApplication.Centrale.prog.PrgLineaAttivazione[i];
                        cell.Stato = ClsApplication.Centrale.prog.PrgLineaStato[i];
                        cell.Gruppi = ClsApplication.Centrale.prog.PrgLineaGruppi[i];
                        cell.UsciteAllarme = ClsApplication.Centrale.prog.PrgLineaUscita[i];
                        ListLinee.Add(cell);
                    }
                }
            }
            catch (Exception err)
            {

                ClsApplication.SaveLogsFile("CtlPrgLinee", "SetDataToList", "-", err.Message, false);
            }
        }


        /// <summary>
        /// DataContext and ItemsSource both point at the same list; since that reference does not
        /// change between calls, Items.Refresh is what makes the grid redraw the refilled contents.
        /// Dispatcher.Invoke makes this callable from any thread and runs inline when already on
        /// the UI thread.
        /// </summary>
        private void SetGrid()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.GridLinee.DataContext = ListLinee;
                this.GridLinee.ItemsSource = ListLinee;
                this.GridLinee.Items.Refresh();
            }));
        }

        public bool DatiCorretti()
        {
            return true;
        }


        /// <summary>
        /// Opens the editor for the selected row; with no selection the double-click does nothing.
        /// </summary>
        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsLineaGrid l = (ClsLineaGrid)this.GridLinee.SelectedItem;
            if (l == null)
            {
                return;
            }
            AperturaFinestraLinea(l.Index);
        }

        /// <summary>
        /// Asks ClsApplication for a free line index; -1 means none is free and no editor opens.
        /// </summary>
        private void BtAggiungiCanale_Click(object sender, RoutedEventArgs e)
        {
            int index = ClsApplication.GetIndexLineaLibero();
            if (index==-1)
            {
                return;
            }
            AperturaFinestraLinea(index);
        }
        /// <summary>
        /// Chooses the simple or full editor from ClsApplication.EASY_MODE. ShowDialog blocks until
        /// the window closes, so the refill after it sees whatever the dialog wrote, whether the
        /// user confirmed or cancelled.
        /// </summary>
        private void AperturaFinestraLinea(int IndexIO)
        {
            if (ClsApplication.EASY_MODE)
            {
                FrmLinea f = new FrmLinea(IndexIO);
                f.ShowDialog();
            }
            else
            {
                FrmLineaFull frmLinea = new FrmLineaFull(IndexIO);
                frmLinea.ShowDialog();
            }
            SetDataToList();
            SetGrid();
        }
        /// <summary>
        /// Saves the choice at once through set.Save, then refills so lines with no groups
        /// disappear from the grid.
        /// </summary>
        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
        {
            set.FrmLineeVisualizzaSoloProgrammati = true;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// Same as the Checked handler but stores false, so lines with no groups are listed again.
        /// </summary>
        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
        {
            set.FrmLineeVisualizzaSoloProgrammati = false;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// Opens the button's context menu on a normal click, where the filter menu items are.
        /// </summary>
        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Restores defaults on the selected line and refreshes; nothing happens without a
        /// selection.
        /// </summary>
        private void BtResetCanale_Click(object sender, RoutedEventArgs e)
        {
            ClsLineaGrid? l = (ClsLineaGrid)this.GridLinee.SelectedItem;
            if (l == null)
            {
                return;
            }
            ResetDefault(l.Index);
            SetDataToList();
            SetGrid();
        }
        /// <summary>
        /// Writes a fixed default set for one line: the name "Linea N", with N the one-based
        /// number, adjusted to 32 characters, plus the listed fields; index 4, for example, becomes
        /// "Linea 5". PrgLineaTipo is not written. Because groups become 0, the line is hidden
        /// afterwards while the programmed-only filter is on. An exception is logged with the
        /// index, and fields written before it stay written.
        /// </summary>
        private void ResetDefault(int indexLinea)
        {
            try
            {
                int i = indexLinea;
                ClsApplication.SetLineName(i, ClsApplication.AdjustStringLength("Linea " + (i + 1).ToString(), 32, true));
                ClsApplication.Centrale.prog.PrgLineaAttivazione[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaStato[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaGruppi[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaUscita[i] = 6;
                ClsApplication.Centrale.prog.PrgLineaTempoIngresso[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaTempoUscita[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaAutoesclusione[i] = 6;
                ClsApplication.Centrale.prog.PrgLineaInibizione[i] = 120;
                ClsApplication.Centrale.prog.PrgLineaNumeroImpulsi[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaIntegrazioneImpulsi[i] = 0;
                ClsApplication.Centrale.prog.PrgLinePortType[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaAttributi[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaUscitaParziale[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[i] = 0;
                ClsApplication.Centrale.prog.PrgLineaUscitaTamper[i] = 0;
            }
            catch (Exception err)
            {
                ClsApplication.SaveLogsFile("Linee", "ResetDefault", Convert.ToString(indexLinea), err.Message, false);
            }
        }

        /// <summary>
        /// Cut only records the selected index; no data moves until paste.
        /// </summary>
        private void CmsTagliaLinea_Click(object sender, RoutedEventArgs e)
        {
            ClsLineaGrid? l = (ClsLineaGrid)this.GridLinee.SelectedItem;
            if (l == null)
            {
                return;
            }
            LineaCopiata=(ushort)l.Index;
        }
        /// <summary>
        /// Pastes the marked line onto the selected one; without a prior cut it shows a message,
        /// and pasting onto the marked line itself does nothing and keeps the mark.
        /// </summary>
        private void CmsIncollaLinea_Click(object sender, RoutedEventArgs e)
        {
            if (LineaCopiata==0xFFFF)
            {
                ClsApplication.ShowMessage("E' necessario copiare prima la linea.", true);
                return;
            }
            ClsLineaGrid? l = (ClsLineaGrid)this.GridLinee.SelectedItem;
            if (l == null)
            {
                return;
            }
            if (LineaCopiata!=l.Index)
            {
                int iDaC = LineaCopiata;
                int iAC = l.Index;
                // The source name is passed through AdjustStringLength to 32 characters before
                // storing, as in ResetDefault.
                ClsApplication.SetLineName(iAC, ClsApplication.AdjustStringLength(ClsApplication.GetLineaName(iDaC), 32, true));
                ClsApplication.Centrale.prog.PrgLineaAttivazione[iAC] = ClsApplication.Centrale.prog.PrgLineaAttivazione[iDaC];
                ClsApplication.Centrale.prog.PrgLineaStato[iAC] = ClsApplication.Centrale.prog.PrgLineaStato[iDaC];
                ClsApplication.Centrale.prog.PrgLineaGruppi[iAC] = ClsApplication.Centrale.prog.PrgLineaGruppi[iDaC];
                ClsApplication.Centrale.prog.PrgLineaUscita[iAC] = ClsApplication.Centrale.prog.PrgLineaUscita[iDaC];
                ClsApplication.Centrale.prog.PrgLineaTempoIngresso[iAC] = ClsApplication.Centrale.prog.PrgLineaTempoIngresso[iDaC];
                ClsApplication.Centrale.prog.PrgLineaTempoUscita[iAC] = ClsApplication.Centrale.prog.PrgLineaTempoUscita[iDaC];
                ClsApplication.Centrale.prog.PrgLineaAutoesclusione[iAC] = ClsApplication.Centrale.prog.PrgLineaAutoesclusione[iDaC];
                ClsApplication.Centrale.prog.PrgLineaInibizione[iAC] = ClsApplication.Centrale.prog.PrgLineaInibizione[iDaC];
                ClsApplication.Centrale.prog.PrgLineaNumeroImpulsi[iAC] = ClsApplication.Centrale.prog.PrgLineaNumeroImpulsi[iDaC];
                ClsApplication.Centrale.prog.PrgLineaIntegrazioneImpulsi[iAC] = ClsApplication.Centrale.prog.PrgLineaIntegrazioneImpulsi[iDaC];
                ClsApplication.Centrale.prog.PrgLinePortType[iAC] = ClsApplication.Centrale.prog.PrgLinePortType[iDaC];
                ClsApplication.Centrale.prog.PrgLineaAttributi[iAC] = ClsApplication.Centrale.prog.PrgLineaAttributi[iDaC];
                ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[iAC] = ClsApplication.Centrale.prog.PrgLineaUscitaCortesia[iDaC];
                ClsApplication.Centrale.prog.PrgLineaUscitaParziale[iAC] = ClsApplication.Centrale.prog.PrgLineaUscitaParziale[iDaC];
                ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[iAC] = ClsApplication.Centrale.prog.PrgLineaUscitaPreallarme[iDaC];
                ClsApplication.Centrale.prog.PrgLineaUscitaTamper[iAC] = ClsApplication.Centrale.prog.PrgLineaUscitaTamper[iDaC];
                ResetDefault(LineaCopiata);
                // Clearing the mark means a further paste needs a new cut.
                LineaCopiata = 0xFFFF;
                ReloadData();
            }
        }
        private void CmsCopiaSuTutti_Click(object sender, RoutedEventArgs e)
        {
            string Tag = ((System.Windows.Controls.MenuItem)sender).Tag.ToString().ToUpper();
            if (Tag == null)
            {
                return;
            }
            ClsLineaGrid? l = (ClsLineaGrid)this.GridLinee.SelectedItem;
            if (l == null)
            {
                return;
            }
            switch (Tag)
            {
                case "GRUPPI":
                    // The source value is read again on each pass from l.Index; writing that index
                    // stores the same value, so later passes still read the original.
                    for (int i = 0; i < ClsApplication.Centrale.MaxLineeFilari; i++)
                    {
                        ClsApplication.Centrale.prog.PrgLineaGruppi[i] = ClsApplication.Centrale.prog.PrgLineaGruppi[l.Index];
                    }
                    ReloadData();
                    break;
                case "USCITE":
                    for (int i = 0; i < ClsApplication.Centrale.MaxLineeFilari; i++)
                    {
                        ClsApplication.Centrale.prog.PrgLineaUscita[i] = ClsApplication.Centrale.prog.PrgLineaUscita[l.Index];
                    }
                    ReloadData();
                    break;
                case "FLAGS":
                    for (int i = 0; i < ClsApplication.Centrale.MaxLineeFilari; i++)
                    {
                        ClsApplication.Centrale.prog.PrgLineaAttributi[i] = ClsApplication.Centrale.prog.PrgLineaAttributi[l.Index];
                    }
                    ReloadData();
                    break;
                case "ATTIVAZIONE":
                    for (int i = 0; i < ClsApplication.Centrale.MaxLineeFilari; i++)
                    {
                        ClsApplication.Centrale.prog.PrgLineaAttivazione[i] = ClsApplication.Centrale.prog.PrgLineaAttivazione[l.Index];
                    }
                    ReloadData();
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Same field choices as CmsCopiaSuTutti, but the value goes to one target line picked in a
        /// dialog. The dialog is shown before the tag and the selection are checked.
        /// </summary>
        private void CmsCopiaSuUno_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = ((System.Windows.Controls.MenuItem)sender);
            // Passes true for the isLinea argument of the picker; a negative result means the
            // choice was cancelled.
            int i = ScegliLineaCanale(true);
            if (i < 0) return; // scelta annullata
            string Tag = m.Tag.ToString().ToUpper();
            if (Tag == null)
            {
                return;
            }
            ClsLineaGrid? l = (ClsLineaGrid)this.GridLinee.SelectedItem;
            if (l == null)
            {
                return;
            }
            switch (Tag)
            {
                case "GRUPPI":
                    ClsApplication.Centrale.prog.PrgLineaGruppi[i] = ClsApplication.Centrale.prog.PrgLineaGruppi[l.Index];
                    ReloadData();
                    break;
                case "USCITE":
                    ClsApplication.Centrale.prog.PrgLineaUscita[i] = ClsApplication.Centrale.prog.PrgLineaUscita[l.Index];
                    ReloadData();
                    break;
                case "FLAGS":
                    ClsApplication.Centrale.prog.PrgLineaAttributi[i] = ClsApplication.Centrale.prog.PrgLineaAttributi[l.Index];
                    ReloadData();
                    break;
                case "ATTIVAZIONE":
                    ClsApplication.Centrale.prog.PrgLineaAttivazione[i] = ClsApplication.Centrale.prog.PrgLineaAttivazione[l.Index];
                    ReloadData();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Shows the picker modally and returns its Value only when DialogResult is true; closing
        /// or cancelling gives -1, which the caller treats as an abort.
        /// </summary>
        private int ScegliLineaCanale(bool isLinea)
        {
            FrmSelezionaLineaCanale f = new FrmSelezionaLineaCanale(isLinea);
            f.ShowDialog();
            return f.DialogResult == true ? f.Value : -1;
        }
    }
}
