/*
 * Displays and edits the timer programming held in ClsApplication.Centrale.prog, as a grid of 56
 * timer rows and eight per-group cards. ReloadData copies three parallel arrays into ClsTimer rows
 * bound to GridTimer, then fills each card with the group name, its outputs and its warning lead
 * value. Row edits go through FrmEventoTimer or the reset button, and the grid is rebuilt from
 * prog afterwards. Output selections are written to prog as soon as they are confirmed, while lead
 * values reach prog only when DatiCorretti is called. While the control is loaded, a programming
 * request from the central reloads everything.
 */
using ImxGate.Cls;
using ImxGate.FormsUtils;
using ImxGate.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace ImxGate.CtlProgrammazione;

/// <summary>
/// Logica di interazione per CtlPrgTimer.xaml
/// </summary>
public partial class CtlPrgTimer : UserControl
{
    Settings set = new Settings();

    public CtlPrgTimer()
    {
        InitializeComponent();

        ListEventi = new List<ClsTimer>();
    }

    /// <summary>
    /// Subscribes before the first reload so that a request arriving later still refreshes the
    /// view; Grid_Unloaded removes the same handler, so each load and unload pair leaves at most
    /// one subscription.
    /// </summary>
    private void CtlPrgGruppi_Loaded(object sender, RoutedEventArgs e)
    {
        ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
        ReloadData();

        // Sets the card panel to the height of a single item.
        PnlCards.Height = PnlCards.ItemHeight;
    }

    private void Grid_Unloaded(object sender, RoutedEventArgs e)
    {
        // Without this, the central would keep a reference to a removed control and go on
        // reloading it on every request.
        ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
    }


    /// <summary>
    /// ReloadData sets control properties, so the work is marshalled to the UI dispatcher; Invoke
    /// blocks the raising thread until the reload has finished.
    /// </summary>
    private void Centrale_ProgrammingRequestEvent(object? sender, EventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            ReloadData();
        });
    }

    List<ClsTimer> ListEventi = new List<ClsTimer>();

    /// <summary>
    /// Grid row for one timer: it holds the raw values from prog and computes the display strings
    /// each time they are read.
    /// </summary>
    internal class ClsTimer
    {
        public int Index { get; set; }
        /// <summary>
        /// One-based number for display, so Index 0 is shown as 1 and Index 55 as 56.
        /// </summary>
        public int Numero
        {
            get
            {
                return Index + 1;
            }
        }

        public uint Gruppi { get; set; }

        public string StringGruppi
        {
            get
            {
                return ClsApplication.GetGruppiString(Gruppi);
            }
        }

        public ushort EventoTimer { get; set; }

        public string EventoTimerString
        {
            get
            {
                // 0xffff is the value ResetDefault writes and is shown as "-". Any other value is
                // formatted by ClsApplication.ConvertiMinutiSettimanaliInStringaGiornoOra.
                if (EventoTimer == 0xffff)
                    return "-";

                return ClsApplication.ConvertiMinutiSettimanaliInStringaGiornoOra(EventoTimer);
            }
        }


        public int TimerOnOff { get; set; }

        public string TimerOnOffString
        {
            get
            {
                // Only 0 reads as "Off"; any other value, such as 1 or 255, reads as "On".
                if (TimerOnOff == 0)
                    return "Off";

                return "On";
            }
        }
    }

    /// <summary>
    /// The list must be filled before the grid is bound to it. The cards read prog directly and do
    /// not depend on the list.
    /// </summary>
    public void ReloadData()
    {
        SetDataToList();
        SetGrid();
        SetCardsAnticipi();
    }

    /// <summary>
    /// Rebuilds all 56 rows from new objects, using the same index c into each of the three arrays,
    /// so every array must hold at least 56 entries. Rows from an earlier build, such as a stale
    /// selection, are no longer in the list.
    /// </summary>
    private void SetDataToList()
    {
        ListEventi.Clear();

        for (int c = 0; c < 56; c++)
        {
            ClsTimer item = new ClsTimer();
            item.Index = c;

            item.Gruppi = ClsApplication.Centrale.prog.PrgGruppiTimerSistema[c]; ;
            item.EventoTimer = ClsApplication.Centrale.prog.PrgEventoTimerSistema[c];
            item.TimerOnOff = ClsApplication.Centrale.prog.PrgTimerOnOff[c];

            ListEventi.Add(item);
        }
    }

    /// <summary>
    /// List&lt;T&gt; raises no change notifications, and the same instance is assigned again, so
    /// Items.Refresh is what makes the grid re-read the cleared and refilled list.
    /// </summary>
    private void SetGrid()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            GridTimer.DataContext = ListEventi;
            GridTimer.ItemsSource = ListEventi;
            GridTimer.Items.Refresh();
        });
    }


    /// <summary>
    /// Card k (1 to 8) uses index k-1 for the group name, the output mask and the lead value; the
    /// lead byte is shown as decimal text.
    /// </summary>
    private void SetCardsAnticipi()
    {
        LbGruppo1.Content = ClsApplication.GetGroupName(0);
        TxtUscite1.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[0]);
        TxtAnticipo1.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[0]);


        LbGruppo2.Content = ClsApplication.GetGroupName(1);
        TxtUscite2.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[1]);
        TxtAnticipo2.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[1]);


        LbGruppo3.Content = ClsApplication.GetGroupName(2);
        TxtUscite3.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[2]);
        TxtAnticipo3.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[2]);


        LbGruppo4.Content = ClsApplication.GetGroupName(3);
        TxtUscite4.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[3]);
        TxtAnticipo4.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[3]);


        LbGruppo5.Content = ClsApplication.GetGroupName(4);
        TxtUscite5.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[4]);
        TxtAnticipo5.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[4]);


        LbGruppo6.Content = ClsApplication.GetGroupName(5);
        TxtUscite6.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[5]);
        TxtAnticipo6.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[5]);


        LbGruppo7.Content = ClsApplication.GetGroupName(6);
        TxtUscite7.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[6]);
        TxtAnticipo7.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[6]);


        LbGruppo8.Content = ClsApplication.GetGroupName(7);
        TxtUscite8.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[7]);
        TxtAnticipo8.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[7]);
    }

    /// <summary>
    /// Checks cards 1 to 8 in order and writes each valid lead value to prog at once. It stops at
    /// the first invalid one with a message, so earlier groups stay written. For example, "300" in
    /// card 3 leaves groups 0 and 1 stored, shows the message with GetGroupName(2) and returns
    /// false. The 0 to 255 limit is the range that Convert.ToByte accepts.
    /// </summary>
    public bool DatiCorretti()
    {
        if (!ClsApplication.CheckValueLimits(TxtAnticipo1.Text, 0, 255))
        {
            ClsApplication.ShowMessage("Valore anticipo timer non valido: " + ClsApplication.GetGroupName(0));
            return false;
        }
        ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[0] = Convert.ToByte(TxtAnticipo1.Text);

        if (!ClsApplication.CheckValueLimits(TxtAnticipo2.Text, 0, 255))
        {
            ClsApplication.ShowMessage("Valore anticipo timer non valido: " + ClsApplication.GetGroupName(1));
            return false;
        }
        ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[1] = Convert.ToByte(TxtAnticipo2.Text);

        if (!ClsApplication.CheckValueLimits(TxtAnticipo3.Text, 0, 255))
        {
            ClsApplication.ShowMessage("Valore anticipo timer non valido: " + ClsApplication.GetGroupName(2));
            return false;
        }
        ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[2] = Convert.ToByte(TxtAnticipo3.Text);

        if (!ClsApplication.CheckValueLimits(TxtAnticipo4.Text, 0, 255))
        {
            ClsApplication.ShowMessage("Valore anticipo timer non valido: " + ClsApplication.GetGroupName(3));
            return false;
        }
        ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[3] = Convert.ToByte(TxtAnticipo4.Text);

        if (!ClsApplication.CheckValueLimits(TxtAnticipo5.Text, 0, 255))
        {
            ClsApplication.ShowMessage("Valore anticipo timer non valido: " + ClsApplication.GetGroupName(4));
            return false;
        }
        ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[4] = Convert.ToByte(TxtAnticipo5.Text);

        if (!ClsApplication.CheckValueLimits(TxtAnticipo6.Text, 0, 255))
        {
            ClsApplication.ShowMessage("Valore anticipo timer non valido: " + ClsApplication.GetGroupName(5));
            return false;
        }
        ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[5] = Convert.ToByte(TxtAnticipo6.Text);

        if (!ClsApplication.CheckValueLimits(TxtAnticipo7.Text, 0, 255))
        {
            ClsApplication.ShowMessage("Valore anticipo timer non valido: " + ClsApplication.GetGroupName(6));
            return false;
        }
        ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[6] = Convert.ToByte(TxtAnticipo7.Text);

        if (!ClsApplication.CheckValueLimits(TxtAnticipo8.Text, 0, 255))
        {
            ClsApplication.ShowMessage("Valore anticipo timer non valido: " + ClsApplication.GetGroupName(7));
            return false;
        }
        ClsApplication.Centrale.prog.PrgAnticipoSegnalazioneGruppiTimer[7] = Convert.ToByte(TxtAnticipo8.Text);

        return true;
    }

    private void GridCanali_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // SelectedItem is null when no row is selected, so the guard below ends the handler
        // without opening the dialog.
        var item = (ClsTimer)GridTimer.SelectedItem;

        if (item == null)
            return;

        AperturaFinestraTimer(item.Index);
    }

    /// <summary>
    /// Modal edit of one timer. The grid is rebuilt from prog only when the dialog returns true;
    /// the group cards are not refreshed.
    /// </summary>
    private void AperturaFinestraTimer(int indexTimer)
    {
        FrmEventoTimer frm = new FrmEventoTimer(indexTimer);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            SetDataToList();
            SetGrid();
        }
    }

    private void BtResetCanale_Click(object sender, RoutedEventArgs e)
    {
        // Resets the selected row to its defaults; nothing happens if no row is selected.
        var item = (ClsTimer)GridTimer.SelectedItem as ClsTimer;

        if (item == null)
            return;

        // Rebuilding afterwards makes the row show "-", "Off" and the group string for mask 0.
        ResetDefault(item.Index);

        SetDataToList();
        SetGrid();
    }

    /// <summary>
    /// Defaults are no event (0xffff), off and no groups. An exception, such as an index outside
    /// the arrays, is logged with the index and is not rethrown, so the caller still reloads the
    /// grid.
    /// </summary>
    private void ResetDefault(int index)
    {
        try
        {
            int newIndex = index;

            ClsApplication.Centrale.prog.PrgEventoTimerSistema[newIndex] = 0xffff;
            ClsApplication.Centrale.prog.PrgTimerOnOff[newIndex] = 0;
            ClsApplication.Centrale.prog.PrgGruppiTimerSistema[newIndex] = 0;
        }
        catch (Exception ex)
        {
            ClsApplication.SaveLogsFile("Timer", "ResetDefault", Convert.ToString(index), ex.Message);
        }
    }

    /// <summary>
    /// PreviewMouseDown opens the output selector with group 0's current mask. On confirm, the text
    /// box and prog are both updated at once, with no need for DatiCorretti.
    /// </summary>
    private void TxtUscite1_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[0]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
            ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[0] = frm.Output;
        }
    }

    /// <summary>
    /// Same flow as card 1, for the group at index 1.
    /// </summary>
    private void TxtUscite2_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[1]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
            ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[1] = frm.Output;
        }
    }

    /// <summary>
    /// Same flow, for index 2.
    /// </summary>
    private void TxtUscite3_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[2]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
            ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[2] = frm.Output;
        }
    }

    /// <summary>
    /// Same flow, for index 3.
    /// </summary>
    private void TxtUscite4_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[3]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
            ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[3] = frm.Output;
        }
    }

    /// <summary>
    /// Same flow, for index 4.
    /// </summary>
    private void TxtUscite5_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[4]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
            ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[4] = frm.Output;
        }
    }

    /// <summary>
    /// Same flow, for index 5.
    /// </summary>
    private void TxtUscite6_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[5]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
            ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[5] = frm.Output;
        }
    }

    /// <summary>
    /// Same flow, for index 6.
    /// </summary>
    private void TxtUscite7_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[6]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
            ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[6] = frm.Output;
        }
    }

    /// <summary>
    /// Same flow for the last card, at index 7; a cancelled dialog leaves both the text and prog
    /// unchanged.
    /// </summary>
    private void TxtUscite8_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

        FrmSelezioneUscite frm = new FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[7]);
        frm.ShowDialog();

        if (frm.DialogResult == true)
        {
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
            ClsApplication.Centrale.prog.PrgUsciteAnticipoTimer[7] = frm.Output;
        }
    }
}
