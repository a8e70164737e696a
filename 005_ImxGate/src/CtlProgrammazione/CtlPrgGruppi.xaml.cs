/*
 * Shows the eight groups of the shared programming in a list and lets the user edit one at a time
 * in FrmGruppo. ReloadData rebuilds the rows from Centrale.prog and the group names. It runs on
 * load, after a confirmed dialog, and whenever the panel raises ProgrammingRequestEvent, which is
 * attached only while the page is loaded.
 */
using ImxGate.Cls;
using ImxGate.FormProgrammazioni;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina Gruppi: elenco degli 8 gruppi; il doppio click apre FrmGruppo sul gruppo scelto.
    /// </summary>
    public partial class CtlPrgGruppi : UserControl
    {
        /// <summary>
        /// Row snapshot for the grid. Index is the zero-based slot in the prog group arrays, and
        /// Numero shows it one-based.
        /// </summary>
        internal class ClsGruppoGrid
        {
            public int Index { get; set; }
            public int Numero { get { return Index + 1; } }
            public string Nome { get; set; }
            public string UsciteAllarme { get; set; }
            public string UsciteStato { get; set; }
            public ushort Autoriattivazione { get; set; }
        }

        public CtlPrgGruppi()
        {
            InitializeComponent();
        }

        private void CtlPrgGruppi_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ReloadData();
        }

        private void CtlPrgGruppi_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }

        public void ReloadData()
        {
            List<ClsGruppoGrid> lista = new List<ClsGruppoGrid>();
            // The count is fixed at 8 and used as the index into three prog arrays, so each must
            // hold at least 8 entries.
            for (int i = 0; i < 8; i++)
            {
                lista.Add(new ClsGruppoGrid
                {
                    Index = i,
                    Nome = ClsApplication.GetGroupName(i).Replace("\0", "").Trim(),
                    UsciteAllarme = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteAllarmeGruppi[i]),
                    UsciteStato = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteGruppi[i]),
                    Autoriattivazione = ClsApplication.Centrale.prog.PrgAutoriattivazioneGruppi[i]
                });
            }
            GridGruppi.ItemsSource = lista;
            GridGruppi.Items.Refresh();
        }

        public bool DatiCorretti()
        {
            // Ogni gruppo è validato e salvato da FrmGruppo alla conferma.
            return true;
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }

        private void GridGruppi_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsGruppoGrid gruppo = (ClsGruppoGrid)GridGruppi.SelectedItem;
            // SelectedItem is null when the double-click happens with no row selected.
            if (gruppo == null) return;
            FrmGruppo frm = new FrmGruppo(gruppo.Index);
            frm.ShowDialog();
            // Only a confirmed dialog has changed prog, so only then is the list rebuilt.
            if (frm.DialogResult == true)
                ReloadData();
        }
    }
}
