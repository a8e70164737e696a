/*
 * Topmost message window with a title and description that can close itself after a given number
 * of seconds while a progress bar fills. Two System.Timers timers drive this: one closes the
 * window after the full delay, the other steps the bar. Their Elapsed events run off the UI
 * thread, so every control access goes through Application.Current.Dispatcher.Invoke. With
 * autoclose at 0 or below, no timer starts and the window closes only through the button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Solo.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmMessage.xaml
    /// </summary>
    public partial class FrmMessage : Window
    {
        System.Timers.Timer TmrAutoclose = new System.Timers.Timer();
        System.Timers.Timer TmrProgressClosing = new System.Timers.Timer();
        float Autoclose = 0f;

        public FrmMessage(string titolo = "", string descrizione = "", float autoclose = 0f)
        {
            InitializeComponent();

            Titolo = titolo;
            Descrizione = descrizione;
            Autoclose = autoclose;
            this.Topmost = true;
        }
        /// <summary>
        /// Write-only properties that set the label content directly.
        /// </summary>
        public string Titolo
        {
            set
            {
                this.LbTitolo.Content = value;
            }
        }
        public string Descrizione
        {
            set
            {
                this.LbDescrizione.Content = value;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Autoclose > 0f)
            {
                PrgBarClosing.Value = 0;
                // The delay is in seconds: autoclose 3 gives 3000 ms.
                TmrAutoclose.Interval = (double)(Autoclose * 1000f);
                TmrAutoclose.Elapsed += TmrAutoclose_Elapsed;

                // Each bar step takes one hundredth of the delay, for example 30 ms for 3 s, so a
                // bar with Maximum 100 fills at about the time the window closes.
                TmrProgressClosing.Interval = (double)(Autoclose * 10f);
                TmrProgressClosing.Elapsed += TmrProgressClosing_Elapsed;

                TmrAutoclose.Start();
                TmrProgressClosing.Start();
            }
        }

        private void TmrProgressClosing_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Any exception from the dispatched update is swallowed.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (PrgBarClosing.Value < PrgBarClosing.Maximum)
                    {
                        PrgBarClosing.Value += 1;
                    }
                    else
                    {
                        TmrProgressClosing.Stop();
                        TmrProgressClosing.Dispose();
                    }
                }));
            }
            catch (Exception)
            {
            }
        }

        private void TmrAutoclose_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Both timers are stopped before closing; without stopping TmrAutoclose, it would keep
            // firing, since a System.Timers.Timer repeats by default.
            TmrProgressClosing.Stop();
            TmrProgressClosing.Dispose();
            TmrAutoclose.Stop();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.Close();
            }));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The timers are started only when Autoclose is positive, so only then are they
            // stopped and disposed.
            if (Autoclose > 0f)
            {
                TmrProgressClosing.Stop();
                TmrProgressClosing.Dispose();
                TmrAutoclose.Dispose();
            }
            GC.Collect();

        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
