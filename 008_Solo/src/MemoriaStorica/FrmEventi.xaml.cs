/*
 * Shows the control panel's event memory in a grid. On load, or when the download button is
 * pressed, the form queues command 6 on Centrale; when Centrale raises MemoRequestEvent, the form
 * rebuilds ListEvents from Centrale.temp.Events. Each rebuild walks the circular event buffer and
 * turns each slot into a ClsEvent. A slot is kept only if it passes the code, calendar range,
 * family checkbox and search text filters; the kept rows are sorted newest first and bound to
 * GridEventi. DateFrom and DateTo are written by the calendar handler and read by the rebuild,
 * while formLoaded stops rebuilds before Loaded has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Solo.Cls;
namespace Solo.MemoriaStorica
{
    /// <summary>
    /// Logica di interazione per FrmEventi.xaml
    /// </summary>
    public partial class FrmEventi
    {
        /// <summary>
        /// Row model bound to GridEventi; the String* and Img* properties are computed each time
        /// the grid reads them.
        /// </summary>
        internal class ClsEvent 
        {
            public ClsEvent() 
            {
            }
            public DateTime DataOra
            {
                set;
                get;
            }

            public int EventCode
            {
                set;
                get;
            }
            public int Event1
            {
                set;
                get;
            }
            public int EventFamily
            {
                set;
                get;
            }
            public string StringData
            {
                get
                {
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
            public string StringEvento
            {
                set;
                get;
            }
            /// <summary>
            /// Builds a new BitmapImage on every read, choosing the icon from EventFamily;
            /// programming and debug share one icon, and any unknown family falls back to the same
            /// icon as EVT_VARIOUS.
            /// </summary>
            public System.Windows.Media.Imaging.BitmapImage ImgEventType
            {
                get
                {
                    System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    if (EventFamily == ClsApplication.EVT_ALARM)
                        bitmap.UriSource = new Uri(@"/Img/Memo/siren.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == ClsApplication.EVT_SYSTEM_STATE)
                        bitmap.UriSource = new Uri(@"/Img/Memo/system_partial.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == ClsApplication.EVT_PROGRAMMING)
                        bitmap.UriSource = new Uri(@"/Img/Memo/chip.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == ClsApplication.EVT_TECHNICALS)
                        bitmap.UriSource = new Uri(@"/Img/Memo/technic.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == ClsApplication.EVT_VARIOUS)
                        bitmap.UriSource = new Uri(@"/Img/Memo/another.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == ClsApplication.EVT_DEBUG)
                        bitmap.UriSource = new Uri(@"/Img/Memo/chip.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == ClsApplication.EVT_DETECTOR)
                        bitmap.UriSource = new Uri(@"/Img/Memo/detector.png", UriKind.RelativeOrAbsolute);
                    else if (EventFamily == ClsApplication.EVT_USER)
                        bitmap.UriSource = new Uri(@"/Img/Memo/user.png", UriKind.RelativeOrAbsolute);
                    else
                        bitmap.UriSource = new Uri(@"/Img/Memo/another.png", UriKind.RelativeOrAbsolute);
                    bitmap.EndInit();
                    return bitmap;
                }
            }
        }
        /// <summary>
        /// Inclusive date range set by calendar_SelectedDatesChanged; SetEventsToScreen reads it
        /// only while the calendar has a selected date.
        /// </summary>
        private DateTime DateFrom;
        private DateTime DateTo;
        /// <summary>
        /// Gate for SetEventsToScreen and the calendar handler, so events raised before Loaded do
        /// not touch the grid.
        /// </summary>
        private bool formLoaded = false;

        public FrmEventi()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ListEvents holds the result of the last full rebuild and is the source that
        /// searchBar_TextChanged filters.
        /// </summary>
        private List<ClsEvent> ListEvents = new List<ClsEvent>();
        private List<ClsEvent> FilterList = new List<ClsEvent>();

        private void frmEventi_Loaded(object sender, RoutedEventArgs e)
        {
            // Aggancio il gestore degli eventi Ricezione memoria e timeout
            ClsApplication.Centrale.MemoRequestEvent += Centrale_MemoRequestEvent;
            // Handlers are attached here and removed in frmEventi_Closing, so Centrale does not
            // keep calling into a closed form.
            ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;
            formLoaded = true;
            calendar.SelectedDate = null;
            DateFrom = DateTime.MinValue;
            DateTo = DateTime.MinValue;
            // The progress dialog opened here is closed by HideProgress at the end of
            // SetEventsToScreen, once the memory reply arrives.
            ClsApplication.ShowProgress("Attendere", "Download memoria eventi in corso...");
            RichiestaTuttiEventi();
            formLoaded = true;
        }

        private void BtDownloadMemory_Click(object sender, RoutedEventArgs e)
        {
            ClsApplication.ShowProgress("Attendere", "Download memoria eventi in corso...");
            RichiestaTuttiEventi();
        }


        private void frmEventi_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Sgancio il gestore degli eventi Ricezione memoria e timeout
            ClsApplication.Centrale.MemoRequestEvent -= Centrale_MemoRequestEvent;
            ClsApplication.Centrale.ErrorEvent -= Centrale_ErrorEvent;
        }
        //****** Lettura Eventi *******
        private void RichiestaTuttiEventi()
        {
            // Only queues the request; the data comes back asynchronously through
            // MemoRequestEvent.
            ClsApplication.Centrale.AddCommand(6, null);
        }
        private void Centrale_ErrorEvent(object sender, EventArgs e)
        {
            
        }
        private void Centrale_MemoRequestEvent(object sender, EventArgs e)
        {
            SetEventsToScreen();
        }
        private void SetEventsToScreen() 
        {
            if (!formLoaded)
                return;

            // Invoke runs the rebuild on the UI thread so the controls can be read and the grid
            // updated whatever thread raised the event.
            Application.Current.Dispatcher.Invoke(() => 
            {
                int totEv = ClsApplication.Centrale.temp.Events.Length;
                ListEvents = new List<ClsEvent>();
                // The next-event index is divided by 8 to get a slot index, and the walk starts
                // there; for example, index 80 gives slot 10, so with 100 slots it reads 10..99
                // and then 0..9. An out-of-range result starts the walk from slot 0.
                int startEv = (int)ClsApplication.Centrale.temp.IndiceProssimoEvento / 8;
                if (startEv >= totEv || startEv < 0)
                    startEv = 0;
                // The walk wraps back to slot 0 at the end of the memory read, so it covers totEv
                // slots in circular order from startEv.
                int nEv = totEv;
                uint i = 0;
                while (i < totEv)
                {
                    iMX.Event ev = ClsApplication.Centrale.temp.Events[startEv];
                    ClsEvent cEvt = new ClsEvent();
                    cEvt.EventCode = ev.evento;
                    cEvt.Event1 = ev.evento1;
                    cEvt.DataOra = GetEventDate(ev);
                    bool addEvent = false;
                    // Codes 0 and 255 are treated as empty slots and skipped when no date is
                    // selected.
                    if (cEvt.EventCode != 0 && cEvt.EventCode != 255)
                        addEvent = true;
                    // With a calendar selection, addEvent is overwritten by the date range test
                    // alone, so the code test above no longer applies.
                    if (calendar.SelectedDate != null)
                    {
                        addEvent = false;
                        if (DateFrom <= cEvt.DataOra && cEvt.DataOra <= DateTo)
                            addEvent = true;
                    }
                    if (addEvent)
                    {
                        // The event text and family are parsed only for events still in play; the
                        // family decides which checkbox applies.
                        ClsApplication.EventParseStruct eStru = ClsApplication.setSoloLiteEventStringWithEventCode(ev.evento, ev.evento1);
                        cEvt.StringEvento = eStru.eventString;
                        cEvt.EventFamily = eStru.EvtFamiliy;
                        if (cEvt.EventFamily == ClsApplication.EVT_ALARM)
                        {
                            // The test is == false, so an indeterminate (null) checkbox does not
                            // hide the family.
                            if (this.ChkAlarm.IsChecked == false)
                                addEvent = false;
                        }
                        if (cEvt.EventFamily == ClsApplication.EVT_DEBUG)
                        {
                            if (ChkDebug.IsChecked == false)
                                addEvent = false;
                        }
                        if (cEvt.EventFamily == ClsApplication.EVT_DETECTOR)
                        {
                            if (ChkDetector.IsChecked == false)
                                addEvent = false;
                        }
                        // Programming events are also controlled by ChkDebug.
                        if (cEvt.EventFamily == ClsApplication.EVT_PROGRAMMING)
                        {
                            if (ChkDebug.IsChecked == false)
                                addEvent = false;
                        }
                        if (cEvt.EventFamily == ClsApplication.EVT_SYSTEM_STATE)
                        {
                            if (ChkStatoSistema.IsChecked == false)
                                addEvent = false;
                        }
                        if (cEvt.EventFamily == ClsApplication.EVT_TECHNICALS)
                        {
                            if (ChkTecnici.IsChecked == false)
                                addEvent = false;
                        }
                        if (cEvt.EventFamily == ClsApplication.EVT_USER)
                        {
                            if (ChkUtenti.IsChecked == false)
                                addEvent = false;
                        }
                        if (cEvt.EventFamily == ClsApplication.EVT_VARIOUS)
                        {
                            if (ChkAltro.IsChecked == false)
                                addEvent = false;
                        }
                        // The search is a case-insensitive substring match on the trimmed,
                        // upper-cased text; an empty box keeps everything.
                        string s = searchBar.Text.Trim().ToUpper();
                        if (s != "" &&  ! cEvt.StringEvento.ToUpper().Contains(s))
                            addEvent = false;

                        if (addEvent)
                        {
                            ListEvents.Insert(0, cEvt);
                        }
                    }
                    i++;
                    startEv++;
                    if (startEv >= nEv)
                        startEv = 0;
                }
                // The sort by DataOra, newest first, sets the final order, whatever order the
                // Insert(0) calls produced.
                ListEvents.Sort((x, y) => DateTime.Compare(y.DataOra, x.DataOra));
                GridEventi.ItemsSource = ListEvents;
                GridEventi.Items.Refresh();
                ClsApplication.HideProgress();
            });
        }
        private DateTime GetEventDate(iMX.Event ev) 
        {
            // Starts from 0001-01-01 and adds offsets, so anno 23, mese 5, giorno 7 gives
            // 2023-05-07. Because each field is added rather than set, out-of-range fields roll
            // over: mese 13 moves into January of the next year.
            DateTime data = new DateTime();
                        
            data = data.AddYears(2000 + ev.anno - 1);
            data = data.AddMonths(ev.mese - 1);
            data = data.AddDays(ev.giorno - 1);
            data = data.AddHours(ev.ore);
            data = data.AddMinutes(ev.minuti);
            data = data.AddSeconds(ev.secondi);

            return data;
        }

        private void BtResetCalendar_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection raises SelectedDatesChanged, which rebuilds the list without
            // a date filter.
            calendar.SelectedDate = null;
            calendar.SelectedDates.Clear();
        }

        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!formLoaded)
                return;
            // The search text is cleared first, so the rebuild that follows is not filtered by
            // text.
            searchBar.Text = "";
            int count = calendar.SelectedDates.Count;
            // The bounds are inclusive and DateTo is moved one day past the last selected date;
            // selecting the 3rd and 5th gives a range from the 3rd 00:00 through the 6th 00:00.
            if (count == 0) 
            {
                DateFrom = DateTime.MinValue;
                DateTo = DateTime.MaxValue;
            }
            else if (count == 1)
            {
                DateFrom = (DateTime)calendar.SelectedDate;
                DateTo = (DateTime)calendar.SelectedDate;
                DateTo = DateTo.AddDays(1);
            }
            else 
            {
                // The selection need not be ordered, so the loop finds its earliest and latest
                // dates.
                DateFrom = calendar.SelectedDates[0];
                DateTo = calendar.SelectedDates[0];
                for (int i = 0; i < count; i++) 
                {
                    if (calendar.SelectedDates[i] < DateFrom)
                        DateFrom = calendar.SelectedDates[i];
                    if (calendar.SelectedDates[i] > DateTo)
                        DateTo = calendar.SelectedDates[i];
                }
                DateTo = DateTo.AddDays(1);
            }
            SetEventsToScreen();
            e.Handled = true;
            GridEventi.Focus();
        }

        private void CheckTipologia_Checked(object sender, RoutedEventArgs e)
        {
            // The search box is emptied before the rebuild so the new list reflects only the
            // checkbox and date filters.
            searchBar.Text = "";
            SetEventsToScreen();
        }

        private void CheckTipologia_Unchecked(object sender, RoutedEventArgs e)
        {
            searchBar.Text = "";
            SetEventsToScreen();
        }

        /// <summary>
        /// Re-filters the last rebuilt ListEvents in memory without rebuilding from Centrale; an
        /// empty or blank box restores the full list.
        /// </summary>
        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (searchBar.Text.Trim() == "")
            {
                GridEventi.ItemsSource = ListEvents;
                GridEventi.Items.Refresh();
            }
            else 
            {
                List<ClsEvent> lstFiltered = ListEvents.FindAll(x => x.StringEvento.ToUpper().Contains(searchBar.Text.ToUpper()));
                GridEventi.ItemsSource = lstFiltered;
                GridEventi.Items.Refresh();
            }

        }
    }
}
