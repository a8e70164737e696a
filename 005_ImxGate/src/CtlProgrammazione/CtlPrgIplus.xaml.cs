/*
 * Lists and edits the names of the Iplus modules counted by head.NumIplus. ReloadData builds one
 * row per module from the stored names, and the grid edits those rows in place. DatiCorretti
 * validates each name and writes it back. A ProgrammingRequestEvent, handled only while the page
 * is loaded, rebuilds the rows and drops unsaved edits.
 */
using ImxGate.Cls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina Iplus: nomi dei moduli Iplus installati (head.NumIplus); il modulo n occupa i canali
    /// da 10*n+1 a 10*n+10, il cui tipo linea si imposta nella finestra del canale.
    /// </summary>
    public partial class CtlPrgIplus : UserControl
    {
        internal class ClsIplusGrid
        {
            public int Index { get; set; }
            public int Numero { get { return Index + 1; } }
            /// <summary>
            /// Each module spans ten channels: Index 0 gives "1 - 10", and Index 2 gives "21 - 30".
            /// </summary>
            public string Canali { get { return (Index * 10 + 1) + " - " + (Index * 10 + 10); } }
            public string Nome { get; set; }
        }

        /// <summary>
        /// Kept as a field so that DatiCorretti reads the same row objects the grid edited.
        /// </summary>
        List<ClsIplusGrid> lista = new List<ClsIplusGrid>();

        public CtlPrgIplus()
        {
            InitializeComponent();
        }

        private void CtlPrgIplus_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ReloadData();
        }

        private void CtlPrgIplus_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }

        public void ReloadData()
        {
            lista = new List<ClsIplusGrid>();
            for (int i = 0; i < ClsApplication.Centrale.head.NumIplus; i++)
                lista.Add(new ClsIplusGrid { Index = i, Nome = ClsApplication.GetIplusName(i).Replace("\0", "").Trim() });
            GridIplus.ItemsSource = lista;
            GridIplus.Items.Refresh();
        }

        public bool DatiCorretti()
        {
            // Commits a cell still being edited, so its text reaches the row before validation.
            GridIplus.CommitEdit(DataGridEditingUnit.Row, true);
            foreach (ClsIplusGrid iplus in lista)
            {
                if (!ClsApplication.CheckStringLength(iplus.Nome ?? "", 24, 0))
                {
                    ClsApplication.ShowMessage("Nome Iplus " + iplus.Numero + " non valido", false);
                    return false;
                }
                // Names are written as they pass, so a later invalid name leaves the earlier ones
                // already saved.
                ClsApplication.SetIplusName(iplus.Index, iplus.Nome ?? "");
            }
            return true;
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }
    }
}
