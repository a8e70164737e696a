/*
 * Shows the event memory held by Centrale in a grid. On load and on the download button it queues
 * a command on Centrale, and when Centrale raises its event-block or memo-request events the
 * window rebuilds the list from Centrale.temp.Events. SetEventsToScreen walks that buffer as a
 * ring starting at the next-event index, converts each record and keeps it only if it passes the
 * date, family-checkbox and search filters, then sorts the list newest first. The calendar and the
 * checkboxes trigger that full rebuild, while typing in the search box only filters the list
 * already built. Handlers are attached on Loaded and detached on Closing.
 */
using ImxGate.Cls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static ImxGate.Cls.ClsApplication;

namespace ImxGate.MemoriaStorica
{
    /// <summary>
    /// Logica di interazione per FrmEventi.xaml
    /// </summary>
    public partial class FrmEventi : Window
    {

        
        /// <summary>
        /// Events from the last rebuild, newest first. The rebuild replaces this with a new list
        /// each time, and the search box filters this list.
        /// </summary>
        private List<ClsEvent> ListEvents = new List<ClsEvent>();
        private List<ClsEvent> FilterList = new List<ClsEvent>();

        /// <summary>
        /// Date range used only while the calendar has a selection. DateTo is one day past the last
        /// selected day, and the test is inclusive at both ends.
        /// </summary>
        private DateTime DateFrom;
        private DateTime DateTo;
        /// <summary>
        /// Guards SetEventsToScreen and the calendar handler, so neither touches the filters or the
        /// grid before Loaded has run.
        /// </summary>
        private bool formLoaded;


        public FrmEventi()
        {
            InitializeComponent();
        }

        private void frmEventi_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached before the first request is queued, so the reply can reach
            // SetEventsToScreen.
            Centrale.EventBlock += Centrale_EventBlock;
            Centrale.MemoRequestEvent += Centrale_MemoRequestEvent;
            Centrale.ErrorEvent += Centrale_ErrorEvent;

            // Must be true before the request, otherwise SetEventsToScreen returns early and never
            // reaches HideProgress.
            formLoaded = true;

            //Reset Calendario
            calendar.SelectedDate = null;
            // These values are not consulted while no date is selected, because the date test runs
            // only when calendar.SelectedDate is set.
            DateFrom = DateTime.MinValue;
            DateTo = DateTime.MinValue;

            ClsApplication.ShowProgress("Attendere", "Download memoria eventi in corso...");
            RichiestaTuttiEventi();
            formLoaded = true;
        }

        private void BtDownloadMemory_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads the whole memory; the progress shown here is hidden at the end of
            // SetEventsToScreen.
            ClsApplication.ShowProgress("Attendere", "Download memoria eventi in corso...");
            RichiestaTuttiEventi();
        }

        private void frmEventi_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Detaching stops later Centrale events from rebuilding the grid of a closed window.
            Centrale.EventBlock -= Centrale_EventBlock;
            Centrale.MemoRequestEvent -= Centrale_MemoRequestEvent;
            Centrale.ErrorEvent -= Centrale_ErrorEvent;
        }


        private void RichiestaUltimiEventi()
        {
            Centrale.AddCommand(28, null);
        }

        private void RichiestaTuttiEventi()
        {
            Centrale.AddCommand(6, null);
        }

        private void Centrale_ErrorEvent(object sender, EventArgs e)
        {

        }

        private void Centrale_EventBlock(object sender, EventArgs e)
        {
            SetEventsToScreen();

        }

        private void Centrale_MemoRequestEvent(object sender, EventArgs e)
        {
            SetEventsToScreen();
        }


        private void SetEventsToScreen()
        {

            if (!formLoaded)
                return;

            // The rebuild reads the checkboxes, calendar and search box and sets the grid, so it
            // runs synchronously on the UI thread through the dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                int TotalEvent = Centrale.temp.Events.Length;
                ListEvents = new List<ClsEvent>();
                // Example: an index of 80 gives slot 10. A result outside the array falls back to
                // slot 0, so the walk always starts at a valid slot.
                int posEvent = (int)Centrale.temp.IndiceProssimoEvento / 8; //Posiziona l'iteratore nella posizione del prossimo evento

                if (posEvent >= TotalEvent || posEvent < 0)
                {
                    posEvent = 0;
                }


                uint ComunicationBufferLenght = 0x1000; //Dimensione standard degli eventi nella centrale
                uint Count = 0;
                //Scrorro la lista degli eventi
                while (Count < TotalEvent)
                {
                    // The loop visits every slot exactly once, starting at posEvent and wrapping
                    // to 0, so all TotalEvent entries are read whatever the start slot.
                    iMX.Event evento = Centrale.temp.Events[posEvent];
                    ClsEvent newEvento = new ClsEvent();

                    newEvento.EventCode = evento.evento;
                    newEvento.Event1 = evento.evento1;
                    newEvento.DataOra = GetEventDate(evento);

                    DateTime DataOra = newEvento.DataOra;
                    bool Include = false;

                    // Codes 0 and 255 are treated as empty slots and left out.
                    if (newEvento.EventCode != 0 && newEvento.EventCode != 255)
                        Include = true;

                    //Controlla le date
                    if (calendar.SelectedDate != null)
                    {
                        // With a date selected, the range test replaces the code test, so Include
                        // then depends only on whether the date falls within DateFrom and DateTo.
                        Include = false;
                        if (DateFrom <= DataOra && DataOra <= DateTo)
                            Include = true;
                    }
                    //Filtri

                    if (Include)
                    {

                        // Text and family are resolved only for events that passed the earlier
                        // tests, and the family drives the checkbox filters below.
                        EventParseStruct evt = ClsApplication.setiMXEventStringWithEventCode(evento.evento, evento.evento1);

                        newEvento.StringEvento = evt.eventString;
                        newEvento.EventFamily = evt.EvtFamiliy;


                        // Each family constant is paired with a checkbox. An unchecked box drops
                        // events of that family, and a family that matches none of these constants
                        // is kept.
                        if (newEvento.EventFamily == EVT_ALARM && ChkAlarm.IsChecked == false)
                            Include = false;

                        if (newEvento.EventFamily == EVT_DEBUG && ChkDebug.IsChecked == false)
                            Include = false;

                        if (newEvento.EventFamily == EVT_DETECTOR && ChkDetector.IsChecked == false)
                            Include = false;

                        if (newEvento.EventFamily == EVT_PROGRAMMING && ChkDebug.IsChecked == false)
                            Include = false;

                        if (newEvento.EventFamily == EVT_SYSTEM_STATE && ChkStatoSistema.IsChecked == false)
                            Include = false;

                        if (newEvento.EventFamily == EVT_TECHNICALS && ChkTecnici.IsChecked == false)
                            Include = false;

                        if (newEvento.EventFamily == EVT_USER && ChkUtenti.IsChecked == false)
                            Include = false;

                        if (newEvento.EventFamily == EVT_VARIOUS && ChkAltro.IsChecked == false)
                            Include = false;


                        string SearchString = searchBar.Text.Trim();

                        // Case-insensitive substring match on the trimmed search text; an empty
                        // box applies no text filter.
                        if (SearchString != "")
                        {
                            if (!newEvento.StringEvento.ToUpper().Contains(SearchString.ToUpper()))
                                Include = false;
                        }

                        if (Include)
                            ListEvents.Insert(0, newEvento);
                    }

                    Count++;
                    posEvent++;

                    if (posEvent >= TotalEvent)
                        posEvent = 0;

                }

                //La Collection va ordinata per data 
                ListEvents.Sort((x, y) =>
                {

                    // The arguments are compared as y then x, so later dates come first.
                    int gg = DateTime.Compare(y.DataOra, x.DataOra);
                    return gg;
                });

                GridEventi.ItemsSource = ListEvents;
                // Refresh makes the grid re-read its items, because a List<T> raises no change
                // notifications.
                GridEventi.Items.Refresh();

                ClsApplication.HideProgress();

            }));

        }


        //Determina la data del singolo evento
        private DateTime GetEventDate(iMX.Event ev)
        {
            // new DateTime() is 1 January of year 1, so adding each field minus one yields the
            // stored values. For example, anno 24, mese 3, giorno 5 and ore 14 give 5 March 2024
            // 14:00. A giorno of 0 steps back to the last day of the previous month.
            DateTime dt = new DateTime();
            dt = dt.AddYears(2000 + ev.anno - 1);
            dt = dt.AddMonths(ev.mese - 1);

            dt = dt.AddDays(ev.giorno - 1);

            dt = dt.AddHours(ev.ore);
            dt = dt.AddMinutes(ev.minuti);
            dt = dt.AddSeconds(ev.secondi);

            return dt;
        }


        private void BtResetCalendar_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection raises SelectedDatesChanged, whose empty branch resets the
            // range and rebuilds the grid without a date filter.
            calendar.SelectedDate = null;
            calendar.SelectedDates.Clear();
        }

        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!formLoaded)
                return;

            // The search box is cleared so the rebuilt list has no text filter. If it held text,
            // this also raises searchBar_TextChanged first.
            searchBar.Text = "";
            int CoundDate = calendar.SelectedDates.Count;

            if (CoundDate == 0)
            {

                // With no dates the range is fully open, and SetEventsToScreen skips the date test
                // anyway because SelectedDate is null.
                DateFrom = DateTime.MinValue;
                DateTo = DateTime.MaxValue;

            }
            else if (CoundDate == 1)
            {
                // Single day: 5 March gives a range from 5 March 00:00 to 6 March 00:00, both ends
                // included.
                DateFrom = (DateTime)calendar.SelectedDate;
                DateTo = (DateTime)calendar.SelectedDate;
                DateTo = DateTo.AddDays(1);
            }
            else
            {

                // Several days: the earliest and latest selected dates bound the range, so
                // unselected days between them also count. For example, 3 and 7 March give 3 March
                // 00:00 to 8 March 00:00.
                DateFrom = calendar.SelectedDates[0];
                DateTo = calendar.SelectedDates[0];

                for (int i = 0; i < CoundDate; i++)
                {

                    if (calendar.SelectedDates[i] < DateFrom)
                        DateFrom = calendar.SelectedDates[i];


                    if (calendar.SelectedDates[i] > DateTo)
                        DateTo = calendar.SelectedDates[i];
                }

                DateTo = DateTo.AddDays(1);
            }

            SetEventsToScreen();

            // Marks the routed selection event handled so it does not bubble further, then moves
            // focus to the grid.
            e.Handled = true;
            GridEventi.Focus();
        }



        /// <summary>
        /// Row model for the grid. It holds the raw codes and timestamp from the buffer plus the
        /// text and family resolved in SetEventsToScreen, and its String and image properties are
        /// computed on each read.
        /// </summary>
        internal class ClsEvent
        {
            public ClsEvent() { }
            public DateTime DataOra { get; set; }
            public int EventCode { get; set; }
            public int Event1 { get; set; }

            public int EventFamily { get; set; }

            public string StringData
            {
                get
                {
                    // Formatted with the current culture's default date and time pattern.
                    return DataOra.ToString();
                }
            }
            public string StringCodice
            {
                get
                {
                    return Convert.ToString(EventCode);
                }
            }

            public string StringEvento { get; set; }

            public System.Windows.Media.Imaging.BitmapImage ImgEventType
            {
                get
                {
                    // A new BitmapImage is built on every read. The programming and debug families
                    // share chip.png, and any other family falls back to another.png.
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();

                    if (EventFamily == EVT_ALARM)
                        bitmap.UriSource = new Uri("/Img/Memo/siren.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == EVT_SYSTEM_STATE)
                        bitmap.UriSource = new Uri("/Img/Memo/system_partial.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == EVT_PROGRAMMING)
                        bitmap.UriSource = new Uri("/Img/Memo/chip.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == EVT_TECHNICALS)
                        bitmap.UriSource = new Uri("/Img/Memo/technic.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == EVT_VARIOUS)
                        bitmap.UriSource = new Uri("/Img/Memo/another.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == EVT_DEBUG)
                        bitmap.UriSource = new Uri("/Img/Memo/chip.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == EVT_DETECTOR)
                        bitmap.UriSource = new Uri("/Img/Memo/detector.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == EVT_USER)
                        bitmap.UriSource = new Uri("/Img/Memo/user.png", UriKind.RelativeOrAbsolute);
                    else
                        bitmap.UriSource = new Uri("/Img/Memo/another.png", UriKind.RelativeOrAbsolute);

                    bitmap.EndInit();

                    return bitmap;
                }
            }

        }

        private void CheckTipologia_Checked(object sender, RoutedEventArgs e)
        {
            // Family filtering happens only in SetEventsToScreen, so toggling a box clears the
            // search and rebuilds from the buffer.
            searchBar.Text = "";
            SetEventsToScreen();
        }

        private void CheckTipologia_Unchecked(object sender, RoutedEventArgs e)
        {
            searchBar.Text = "";
            SetEventsToScreen();
        }

        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {

            // An empty search restores the full list from the last rebuild without re-reading the
            // buffer.
            if(searchBar.Text.Trim() == "")
            {
                GridEventi.ItemsSource = ListEvents;
                GridEventi.Items.Refresh();
                return;
            }

            
            // Filters the last built list in memory, ignoring case. Unlike SetEventsToScreen, it
            // matches on the text as typed, without trimming.
            List<ClsEvent> Filtered = ListEvents.FindAll(x => x.StringEvento.ToUpper().Contains(searchBar.Text.ToUpper()));
            GridEventi.ItemsSource = Filtered;               
            GridEventi.Items.Refresh();
           

            
            
        }

    }
}
