/*
 * Lists the 16 REM WLINK outputs in a grid, one row each, with description, address and path read
 * from ClsApplication.Centrale.prog. Editing happens only in FrmUscitaRemWlink, opened by double
 * click with the row's 0-based index. The grid is rebuilt when that dialog confirms and each time
 * ProgrammingRequestEvent fires while the page is loaded.
 */
using ImxGate.Cls;
using ImxGate.FormsUtils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina delle 16 uscite REM WLINK; il doppio click apre FrmUscitaRemWlink sull'uscita scelta.
    /// </summary>
    public partial class CtlPrgWlinkRem : UserControl
    {
        /// <summary>
        /// One grid row: Index is the 0-based slot into the prog arrays and the dialog, Numero the
        /// 1-based number shown.
        /// </summary>
        internal class ClsRemGrid
        {
            public int Index { get; set; }
            public int Numero { get { return Index + 1; } }
            public string Descrizione { get; set; }
            public ushort Indirizzo { get; set; }
            public byte Percorso { get; set; }
        }

        public CtlPrgWlinkRem()
        {
            InitializeComponent();
        }

        private void CtlPrgWlinkRem_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ReloadData();
        }

        private void CtlPrgWlinkRem_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }

        public void ReloadData()
        {
            List<ClsRemGrid> lista = new List<ClsRemGrid>();
            // The count is fixed, so PrgRemWlinkIndirizzo and PrgRemWlinkPaths need at least 16
            // entries each.
            for (int i = 0; i < 16; i++)
            {
                lista.Add(new ClsRemGrid
                {
                    Index = i,
                    Descrizione = ClsApplication.GetRemOutputString(i),
                    Indirizzo = ClsApplication.Centrale.prog.PrgRemWlinkIndirizzo[i],
                    Percorso = ClsApplication.Centrale.prog.PrgRemWlinkPaths[i]
                });
            }
            // A new list is assigned on every reload, so rows never keep values from an earlier
            // read.
            GridRem.ItemsSource = lista;
            GridRem.Items.Refresh();
        }

        public bool DatiCorretti()
        {
            // Ogni uscita è validata e salvata da FrmUscitaRemWlink alla conferma.
            return true;
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // Invoke runs ReloadData on the UI thread that owns the grid.
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }

        private void GridRem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsRemGrid rem = (ClsRemGrid)GridRem.SelectedItem;
            // A double click with no selected row opens nothing.
            if (rem == null) return;
            FrmUscitaRemWlink frm = new FrmUscitaRemWlink(rem.Index);
            frm.ShowDialog();
            // Only a confirmed dialog triggers a reload; a cancelled one leaves the grid as it is.
            if (frm.DialogResult == true)
                ReloadData();
        }
    }
}
