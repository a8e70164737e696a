/*
 * Edits the per-group programming of the panel. A grid lists one row per group, and selecting a
 * row loads that group's values into the detail fields below it. The Campo lambdas index the prog
 * arrays through the shared Indice field, which is read when Mostra or Salva calls them. The
 * selection handler must therefore set Indice before calling Mostra, and BtApplica must not run
 * while Indice is still -1. Applying writes the fields and the name back into prog, then rebuilds
 * the grid and reselects the same row.
 */
using Solo.Cls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Solo.FormsUtils.ClsCampi;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// The eight groups: a grid, and below it the fields of the selected group,
    /// with the 16 inputs of its AND.
    /// </summary>
    public partial class CtlPrgGruppi : UserControl
    {
        /// <summary>
        /// One grid row, a snapshot copied from prog in ReloadData. Edits go straight to prog and
        /// not to these objects, so a row shows new values only after a reload.
        /// </summary>
        internal class ClsGruppoGrid
        {
            public int Index { get; set; }
            public int Numero { get { return Index + 1; } }
            public string Nome { get; set; }
            public byte UsciteAllarme { get; set; }
            public byte Uscite { get; set; }
            public ushort Autoriattivazione { get; set; }
            public string StringUsciteAllarme { get { return ClsApplication.GetUsciteString(UsciteAllarme); } }
            public string StringUscite { get { return ClsApplication.GetUsciteString(Uscite); } }
        }

        private List<ClsGruppoGrid> ListGruppi = new List<ClsGruppoGrid>();
        /// <summary>
        /// -1 means no group has been chosen yet. ReloadData reselects a row only when Indice is 0
        /// or more.
        /// </summary>
        private int Indice = -1;
        private Campo[] Campi;

        public CtlPrgGruppi()
        {
            InitializeComponent();
            Campi = new Campo[]
            {
                new Campo(TxtUsciteAllarme, () => ClsApplication.Centrale.prog.PrgUsciteAllarmeGruppi[Indice], v => ClsApplication.Centrale.prog.PrgUsciteAllarmeGruppi[Indice] = (byte)v),
                new Campo(TxtUsciteStato, () => ClsApplication.Centrale.prog.PrgUsciteGruppi[Indice], v => ClsApplication.Centrale.prog.PrgUsciteGruppi[Indice] = (byte)v),
                new Campo(TxtAutoriattivazione, "Autoriattivazione", 0, 65535, () => ClsApplication.Centrale.prog.PrgAutoriattivazioneGruppi[Indice], v => ClsApplication.Centrale.prog.PrgAutoriattivazioneGruppi[Indice] = (ushort)v),
                new Campo(TxtTempoAnd, "Tempo AND", 0, 65535, () => ClsApplication.Centrale.prog.PrgTempoAndGruppi[Indice], v => ClsApplication.Centrale.prog.PrgTempoAndGruppi[Indice] = (ushort)v),
                new Campo(TxtMinimoAnd, "Minimo canali AND", 0, 255, () => ClsApplication.Centrale.prog.PrgMinimoAndCanaliGruppi[Indice], v => ClsApplication.Centrale.prog.PrgMinimoAndCanaliGruppi[Indice] = (byte)v),
                new Campo(TxtAttributi, "Attributi", 0, 255, () => ClsApplication.Centrale.prog.PrgAttributiGruppi[Indice], v => ClsApplication.Centrale.prog.PrgAttributiGruppi[Indice] = (byte)v),
            }.Concat(Enumerable.Range(0, 16).Select(k =>
            {
                // Each group owns 16 slots of PrgAndGruppi, from Indice * 16.
                TextBox t = new TextBox() { Margin = new Thickness(3) };
                // The boxes are created and added to PnlAnd while ToArray enumerates the Select,
                // so they appear once, in order 1 to 16. Enumerating the query a second time would
                // add another set of boxes.
                PnlAnd.Children.Add(t);
                // Example: with group 3 selected (Indice 2), input 6 (k 5) reads and writes slot 2
                // * 16 + 5 = 37.
                return new Campo(t, "Ingresso AND " + (k + 1), 0, 255, () => ClsApplication.Centrale.prog.PrgAndGruppi[Indice * 16 + k], v => ClsApplication.Centrale.prog.PrgAndGruppi[Indice * 16 + k] = (byte)v);
            })).ToArray();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadData();
        }

        public void ReloadData()
        {
            ListGruppi = new List<ClsGruppoGrid>();
            // The row count follows the length of PrgUsciteGruppi, so the other per-group arrays
            // read here must be at least as long.
            for (int i = 0; i < ClsApplication.Centrale.prog.PrgUsciteGruppi.Length; i++)
            {
                ListGruppi.Add(new ClsGruppoGrid()
                {
                    Index = i,
                    Nome = ClsApplication.GetGroupName(i).Replace("\0", "").Trim(),
                    UsciteAllarme = ClsApplication.Centrale.prog.PrgUsciteAllarmeGruppi[i],
                    Uscite = ClsApplication.Centrale.prog.PrgUsciteGruppi[i],
                    Autoriattivazione = ClsApplication.Centrale.prog.PrgAutoriattivazioneGruppi[i]
                });
            }
            GridGruppi.ItemsSource = ListGruppi;
            GridGruppi.Items.Refresh();
            if (Indice >= 0)
                GridGruppi.SelectedIndex = Indice;
        }

        private void GridGruppi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClsGruppoGrid riga = (ClsGruppoGrid)GridGruppi.SelectedItem;
            // SelectedItem is null while the grid has no selection, for example while its rows are
            // replaced. Indice and the fields then keep their previous values.
            if (riga == null) return;
            Indice = riga.Index;
            TxtNome.Text = riga.Nome;
            Mostra(Campi);
            PnlModifica.IsEnabled = true;
        }

        private void TxtMaschera_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SelezionaMaschera(sender);
        }

        private void BtApplica_Click(object sender, RoutedEventArgs e)
        {
            if (Indice < 0) return;
            // The name is checked before Salva, so a rejected name stops the apply before any
            // field is written. The name is stored only after Salva returns true.
            if (!ClsApplication.CheckStringLength(TxtNome.Text, 32, 0)) { ClsApplication.ShowMessage("Nome gruppo troppo lungo [32]", true); return; }
            if (!Salva(Campi)) return;
            ClsApplication.SetGroupName(Indice, ClsApplication.AdjustStringLength(TxtNome.Text, 32));
            ReloadData();
        }
    }
}
