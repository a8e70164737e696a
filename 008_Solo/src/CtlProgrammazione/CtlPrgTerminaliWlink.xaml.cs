/*
 * Lists the Wlink terminal slots of the panel programming in a grid. The user can edit the
 * address, groups and options of the selected slot, or free the slot. The Campo lambdas index the
 * prog arrays through the shared Indice field, so they act on whichever row was selected last.
 * Applying or clearing writes straight into prog, then rebuilds the grid and reselects the same
 * row.
 */
using Solo.Cls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Solo.FormsUtils.ClsCampi;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// The sixteen Wlink terminals (learned through the peripheral windows): a grid, and below
    /// it the address, groups and options of the selected one.
    /// </summary>
    public partial class CtlPrgTerminaliWlink : UserControl
    {
        internal class ClsTerminaleGrid
        {
            public int Index { get; set; }
            public int Numero { get { return Index + 1; } }
            public byte Tipo { get; set; }
            public ushort Indirizzo { get; set; }
            public byte Gruppi { get; set; }
            public byte Flags { get; set; }
            /// <summary>
            /// Type 0 marks an empty slot and shows "-". Any other value is cast to enumPeriferiche
            /// and shown by name with underscores turned into spaces, so a name A_B shows as "A B".
            /// </summary>
            public string StringTipo { get { return Tipo == 0 ? "-" : ((iMX.Utils.enumPeriferiche)Tipo).ToString().Replace("_", " "); } }
            public string StringGruppi { get { return ClsApplication.GetGruppiString(Gruppi); } }
        }

        private List<ClsTerminaleGrid> ListTerminali = new List<ClsTerminaleGrid>();
        private int Indice = -1;
        private Campo[] Campi;

        public CtlPrgTerminaliWlink()
        {
            InitializeComponent();
            // The type is not among these fields, so on this page it can only be changed by
            // clearing the slot.
            Campi = new Campo[]
            {
                new Campo(TxtIndirizzo, "Indirizzo", 0, 65535, () => ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[Indice], v => ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[Indice] = (ushort)v),
                new Campo(TxtGruppi, () => ClsApplication.Centrale.prog.PrgGruppiTerminaliWlink[Indice], v => ClsApplication.Centrale.prog.PrgGruppiTerminaliWlink[Indice] = (byte)v),
                new Campo(TxtFlags, "Opzioni", 0, 255, () => ClsApplication.Centrale.prog.PrgWlinkTerminaliFlags[Indice], v => ClsApplication.Centrale.prog.PrgWlinkTerminaliFlags[Indice] = (byte)v),
            };
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadData();
        }

        public void ReloadData()
        {
            ListTerminali = new List<ClsTerminaleGrid>();
            // The row count comes from MaxTerminaliWlink rather than from an array length, so
            // every array read below must hold at least that many entries.
            for (int i = 0; i < ClsApplication.Centrale.MaxTerminaliWlink; i++)
            {
                ListTerminali.Add(new ClsTerminaleGrid()
                {
                    Index = i,
                    Tipo = ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[i],
                    Indirizzo = ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[i],
                    Gruppi = ClsApplication.Centrale.prog.PrgGruppiTerminaliWlink[i],
                    Flags = ClsApplication.Centrale.prog.PrgWlinkTerminaliFlags[i]
                });
            }
            GridTerminali.ItemsSource = ListTerminali;
            GridTerminali.Items.Refresh();
            if (Indice >= 0)
                GridTerminali.SelectedIndex = Indice;
        }

        private void GridTerminali_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClsTerminaleGrid riga = (ClsTerminaleGrid)GridTerminali.SelectedItem;
            // SelectedItem is null while the grid has no selection; the previous Indice is then
            // kept.
            if (riga == null) return;
            Indice = riga.Index;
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
            if (Salva(Campi))
                ReloadData();
        }

        /// <summary>
        /// Frees the slot: type and address 0.
        /// </summary>
        private void BtCancella_Click(object sender, RoutedEventArgs e)
        {
            if (Indice < 0) return;
            // Only type and address are reset; groups and options are left as they were. The grid
            // then shows the slot's type as "-".
            ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[Indice] = 0;
            ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[Indice] = 0;
            ReloadData();
        }
    }
}
