/*
 * Lists the panel outputs in a grid built from the programming's output type and time arrays, one
 * row per entry, and reloads the grid whenever an output dialog is confirmed.
 */
using Solo.Cls;
using Solo.FormProgrammazioni;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// The panel's six outputs with their type and time; a double-click opens FrmProgrammaUscita.
    /// </summary>
    public partial class CtlPrgUscite : UserControl
    {
        /// <summary>
        /// One grid row. Index is the zero-based array position used to read the programming and to
        /// open the dialog; Numero is the one-based number shown.
        /// </summary>
        internal class ClsUscitaGrid
        {
            public int Index { get; set; }
            public int Numero { get { return Index + 1; } }
            public string Nome { get; set; }
            public byte Tipo { get; set; }
            public ushort Tempo { get; set; }
            /// <summary>
            /// 0 monostable, 1 bistable, anything else intermittent (as FrmProgrammaUscita reads it).
            /// </summary>
            public string StringTipo
            {
                // Example: a Tipo of 2 and a Tipo of 7 both show INTERMITTENTE.
                get { return Tipo == 0 ? "MONOSTABILE" : Tipo == 1 ? "BISTABILE" : "INTERMITTENTE"; }
            }
        }

        private List<ClsUscitaGrid> ListUscite = new List<ClsUscitaGrid>();

        public CtlPrgUscite()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadData();
        }

        public void ReloadData()
        {
            ListUscite = new List<ClsUscitaGrid>();
            // The row count follows the length of PrgTipoOut, and PrgTempoOut is read at the same
            // index.
            for (int i = 0; i < ClsApplication.Centrale.prog.PrgTipoOut.Length; i++)
            {
                ListUscite.Add(new ClsUscitaGrid()
                {
                    Index = i,
                    Nome = ClsApplication.GetOutputName(i),
                    Tipo = ClsApplication.Centrale.prog.PrgTipoOut[i],
                    Tempo = ClsApplication.Centrale.prog.PrgTempoOut[i]
                });
            }
            GridUscite.ItemsSource = ListUscite;
            GridUscite.Items.Refresh();
        }

        private void GridUscite_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsUscitaGrid riga = (ClsUscitaGrid)GridUscite.SelectedItem;
            if (riga == null) return;
            // Only a confirmed dialog triggers a reload; a cancel leaves the grid as it is.
            if (new FrmProgrammaUscita(riga.Index).ShowDialog() == true)
                ReloadData();
        }
    }
}
