/*
 * Shows one grid row per output of the panel's programming, built from the in-memory data in
 * ClsApplication.Centrale.prog. Every refresh runs SetDataToList and then SetGrid: on load, on a
 * programming request event, after the edit dialog closes with OK, and after a row reset. A
 * double-click opens the edit dialog for the chosen output, except the third output when the
 * bus-repeater box is checked. That checkbox reads and writes bit 0 of PrgVariFlags2 and is hidden
 * for GATE devices.
 */
using ImxGate.Cls;
using ImxGate.FormsUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    public partial class CtlPrgUscite : UserControl
    {
        readonly Properties.Settings set = new Properties.Settings();
        /// <summary>
        /// The grid stays bound to this one list instance, which SetDataToList clears and refills
        /// in place.
        /// </summary>
        List<ClsUscitaGrid> ListUscite = new List<ClsUscitaGrid>();
        public CtlPrgUscite()
        {
            InitializeComponent();
            ListUscite = new List<ClsUscitaGrid>();
        }
        private void CtlPrgUscite_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded subscribes and Grid_Unloaded removes the same handler, so the pair must stay
            // balanced.
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ClsLiveHelp.AddHelpEventMouseUp(this);

            SetDataToList();
            SetGrid();

            if (ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) == ClsApplication.EnumTipoDevice.GATE)
            {
                ChkOut3BusRepeater.Visibility = Visibility.Hidden;
            }
            else
            {
                ChkOut3BusRepeater.Visibility = Visibility.Visible;
                // Setting IsChecked here can raise the Checked or Unchecked handlers, which only
                // write the same bit value back.
                ChkOut3BusRepeater.IsChecked = (ClsApplication.Centrale.prog.PrgVariFlags2 & 0x01) > 0;
            }
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsLiveHelp.RemoveHelpEventMouseUp(this);
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }

        public void ReloadData()
        {
            SetDataToList();
            SetGrid();
        }
        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // Rebuilding on the dispatcher keeps list and grid changes on the UI thread, whichever
            // thread raised the event.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetDataToList();
                SetGrid();
            }));
        }
        private void SetDataToList()
        {
            ListUscite.Clear();
            // PrgTempoOut and PrgTipoOut must hold at least MaxUscite entries, or the indexing
            // throws.
            for (int i = 0; i < ClsApplication.Centrale.MaxUscite; i++)
            {
                ClsUscitaGrid item = new ClsUscitaGrid();
                item.Index = i;
                item.Numero = i + 1;
                item.Nome = ClsApplication.GetOutputName(i);
                item.Tempo = ClsApplication.Centrale.prog.PrgTempoOut[i];
                item.Tipo = ClsApplication.Centrale.prog.PrgTipoOut[i];
                // Output i maps to bit i+2 of PrgOutputTcpDrive; for example, i=0 tests mask 4 and
                // i=2 tests mask 16.
                item.TcpActive = ((ClsApplication.Centrale.prog.PrgOutputTcpDrive & Convert.ToInt32(Math.Pow(2, i + 2))) > 0);

                ListUscite.Add(item);
            }
        }
        private void SetGrid()
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                GridCanali.DataContext = ListUscite;
                GridCanali.ItemsSource = ListUscite;
                // Refresh is needed because the same list object is reassigned, so the binding
                // sees no new source.
                GridCanali.Items.Refresh();
            }));
        }

        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsUscitaGrid? item = (ClsUscitaGrid?)GridCanali.SelectedItem;
            if (item == null) return;

            //Uscita3 programmata come ripetitore bus, schermata non accessibile
            if (item.Index == 2 && ChkOut3BusRepeater.IsChecked == true)
            {
                ClsApplication.ShowMessage("Uscita programmata come [ripetizione di BUS]", true);
                return;
            }

            AperturaFinestraUscita(item.Index);
        }

        private void AperturaFinestraUscita(int indexUscita)
        {
            FrmProgrammaUscita formSetOutput = new FrmProgrammaUscita(indexUscita);
            formSetOutput.ShowDialog();

            // Only a confirmed dialog reloads the rows; a cancel leaves the grid unchanged.
            if (formSetOutput.DialogResult == true)
            {
                SetDataToList();
                SetGrid();
            }
        }

        private void BtResetCanale_Click(object sender, RoutedEventArgs e)
        {
            ClsUscitaGrid? item = (ClsUscitaGrid?)GridCanali.SelectedItem;
            if (item == null) return;

            ResetDefault(item.Index);

            SetDataToList();
            SetGrid();
        }

        private void ResetDefault(int indexUscita)
        {
            try
            {
                int i = indexUscita;

                // For index 2 the default name is "Uscita 3", passed through AdjustStringLength
                // with length 24.
                ClsApplication.SetOutputName(i, ClsApplication.AdjustStringLength("Uscita " + (i + 1).ToString(), 24, true));
                ClsApplication.Centrale.prog.PrgTipoOut[i] = 0;
                // The default is type 0, shown as MONOSTABILE, with time 120.
                ClsApplication.Centrale.prog.PrgTempoOut[i] = 120;
                // The XOR runs only when the bit is set, so it always clears the bit; for i=1 the
                // mask is 8.
                if ((ClsApplication.Centrale.prog.PrgOutputTcpDrive & (Convert.ToInt32(Math.Pow(2, i + 2)))) > 0)
                {
                    ClsApplication.Centrale.prog.PrgOutputTcpDrive ^= Convert.ToByte(Math.Pow(2, i + 2));
                }
            }
            catch (Exception ex)
            {
                // A failure is logged with the output index and not rethrown, so the caller still
                // refreshes the grid.
                ClsApplication.SaveLogsFile("Uscite", "ResetDefault", Convert.ToString(indexUscita), ex.Message, false);
            }
        }

        private void ChkOut3BusRepeater_Checked(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.prog.PrgVariFlags2 |= 0x01;
        }
        private void ChkOut3BusRepeater_Unchecked(object sender, RoutedEventArgs e)
        {
            // The same test-then-XOR pattern clears bit 0 without ever setting it.
            if ((ClsApplication.Centrale.prog.PrgVariFlags2 & 0x01) > 0)
            {
                ClsApplication.Centrale.prog.PrgVariFlags2 ^= 0x01;
            }
        }


        /// <summary>
        /// Row model for the grid; the display strings are computed from Tipo and Tempo.
        /// </summary>
        internal class ClsUscitaGrid
        {
            public int Index { get; set; }
            public int Numero { get; set; }
            public string? Nome { get; set; }
            public byte Tipo { get; set; }
            public string StringTipo
            {
                get
                {
                    // Only types 0 and 1 have labels; any other value shows "-".
                    switch (Tipo)
                    {
                        case 0: return "MONOSTABILE";
                        case 1: return "BISTABILE";
                        default: return "-";
                    }
                }
            }
            public ushort Tempo { get; set; }
            public string StringTempoUscita
            {
                get
                {
                    // The time is shown only for type 0; every other type shows "-".
                    if (Tipo == 0)
                    {
                        return Convert.ToString(Tempo);
                    }
                    else
                    {
                        return "-";
                    }
                }
            }
            public bool TcpActive { get; set; }
        }
    }
}
