/*
 * Edits the weekly timer events of the panel and the per-group warnings given before a timer acts.
 * Timer events are edited one at a time through the grid and written straight into prog by
 * BtApplica and BtCancella. The eight pairs of warning fields live in the Anticipi list: they are
 * shown on every ReloadData and are validated and saved only through DatiCorretti. An event is
 * stored as a minute count within the week, split into a day index and hh:mm for display, and
 * recombined on apply.
 */
using Solo.Cls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Solo.FormsUtils.ClsCampi;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// The 56 weekly timer events (minutes from Monday 00:00, 0xFFFF = free) with their groups
    /// and on/off action, and the per-group warning before a timer acts.
    /// </summary>
    public partial class CtlPrgTimer : UserControl
    {
        internal class ClsTimerGrid
        {
            public int Index { get; set; }
            public int Numero { get { return Index + 1; } }
            public ushort Evento { get; set; }
            public byte Gruppi { get; set; }
            public byte OnOff { get; set; }
            public string StringOrario { get { return Evento == 0xFFFF ? "-" : ClsApplication.ConvertiMinutiSettimanaliInStringaGiornoOra(Evento); } }
            public string StringGruppi { get { return ClsApplication.GetGruppiString(Gruppi); } }
            /// <summary>
            /// Any nonzero OnOff shows as On, matching the combo index chosen when the row is
            /// selected.
            /// </summary>
            public string StringAzione { get { return OnOff == 0 ? "Off" : "On"; } }
        }

        private List<ClsTimerGrid> ListTimer = new List<ClsTimerGrid>();
        private int Indice = -1;
        private List<Campo> Anticipi = new List<Campo>();

        public CtlPrgTimer()
        {
            InitializeComponent();
            for (int g = 0; g < 8; g++)
            {
                // This is a copy made on each pass. The for variable g is shared by all
                // iterations, so lambdas capturing it would all see 8 after the loop and index
                // past the eight groups.
                int gr = g;
                // The boxes are looked up by name, TxtAnticipo1 to TxtAnticipo8 and
                // TxtUsciteAnticipo1 to TxtUsciteAnticipo8, so each of these names must exist on
                // the control.
                Anticipi.Add(new Campo((TextBox)FindName("TxtAnticipo" + (g + 1)), "Anticipo gruppo " + (g + 1), 0, 255,
                    () => ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[gr], v => ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[gr] = (byte)v));
                Anticipi.Add(new Campo((TextBox)FindName("TxtUsciteAnticipo" + (g + 1)),
                    () => ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[gr], v => ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[gr] = (byte)v));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadData();
        }

        public void ReloadData()
        {
            ListTimer = new List<ClsTimerGrid>();
            for (int i = 0; i < ClsApplication.Centrale.prog.PrgEventoTimerSistema.Length; i++)
            {
                ListTimer.Add(new ClsTimerGrid()
                {
                    Index = i,
                    Evento = ClsApplication.Centrale.prog.PrgEventoTimerSistema[i],
                    Gruppi = ClsApplication.Centrale.prog.PrgGruppiTimerSistema[i],
                    OnOff = ClsApplication.Centrale.prog.PrgTimerOnOff[i]
                });
            }
            GridTimer.ItemsSource = ListTimer;
            GridTimer.Items.Refresh();
            if (Indice >= 0)
                GridTimer.SelectedIndex = Indice;
            // The warning fields do not depend on the selected row, so they are refreshed together
            // with the grid rather than on selection.
            Mostra(Anticipi);
        }

        public bool DatiCorretti()
        {
            return Salva(Anticipi);
        }

        private void GridTimer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClsTimerGrid riga = (ClsTimerGrid)GridTimer.SelectedItem;
            if (riga == null) return;
            Indice = riga.Index;
            if (riga.Evento == 0xFFFF)
            {
                ComboGiorno.SelectedIndex = 0;
                TxtOra.Text = "";
            }
            else
            {
                // Example: Evento 2000 gives day 2000 / 1440 = 1 with 560 minutes into that day,
                // shown as 09:20. Min clamps counts of 10080 or more, which would give day 7 or
                // beyond, to day 6.
                ComboGiorno.SelectedIndex = Math.Min(riga.Evento / 1440, 6);
                TxtOra.Text = (riga.Evento % 1440 / 60).ToString().PadLeft(2, '0') + ":" + (riga.Evento % 60).ToString().PadLeft(2, '0');
            }
            MostraMaschera(TxtGruppi, riga.Gruppi);
            ComboAzione.SelectedIndex = riga.OnOff == 0 ? 0 : 1;
            PnlModifica.IsEnabled = true;
        }

        private void TxtMaschera_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SelezionaMaschera(sender);
        }

        private void BtApplica_Click(object sender, RoutedEventArgs e)
        {
            if (Indice < 0) return;
            string[] hm = TxtOra.Text.Split(':');
            // Hour and minute must each pass CheckValueLimits before Convert.ToInt32 reads them
            // below.
            if (hm.Length != 2 || !ClsApplication.CheckValueLimits(hm[0], 0, 23) || !ClsApplication.CheckValueLimits(hm[1], 0, 59))
            {
                ClsApplication.ShowMessage("Ora non valida [00:00 - 23:59]", true);
                return;
            }
            // Max treats a day combo with no selection (-1) as day 0. Example: day index 2 at
            // "07:30" stores 2 * 1440 + 7 * 60 + 30 = 3330, and day 6 at 23:59 gives 10079, still
            // below the free marker 0xFFFF.
            ClsApplication.Centrale.prog.PrgEventoTimerSistema[Indice] = (ushort)(Math.Max(0, ComboGiorno.SelectedIndex) * 1440 + Convert.ToInt32(hm[0]) * 60 + Convert.ToInt32(hm[1]));
            ClsApplication.Centrale.prog.PrgGruppiTimerSistema[Indice] = Maschera(TxtGruppi);
            // Only combo index 1 stores On; any other index, including no selection, stores 0.
            ClsApplication.Centrale.prog.PrgTimerOnOff[Indice] = (byte)(ComboAzione.SelectedIndex == 1 ? 1 : 0);
            ReloadData();
        }

        /// <summary>
        /// Frees the timer event: 0xFFFF, no groups, off.
        /// </summary>
        private void BtCancella_Click(object sender, RoutedEventArgs e)
        {
            if (Indice < 0) return;
            ClsApplication.Centrale.prog.PrgEventoTimerSistema[Indice] = 0xFFFF;
            ClsApplication.Centrale.prog.PrgGruppiTimerSistema[Indice] = 0;
            ClsApplication.Centrale.prog.PrgTimerOnOff[Indice] = 0;
            ReloadData();
        }
    }
}
