/*
 * Shows an always-on-top message window with a title and a description. The user can close it with
 * a button, or it can close itself after a given number of seconds. When the delay is positive,
 * loading starts two System.Timers timers: one closes the window at the end of the delay, and the
 * other fills a progress bar in hundredths of that delay. Both timers fire on pool threads, so
 * their handlers pass their work to the application dispatcher before touching the window. Closing
 * stops and disposes the timers, then forces a garbage collection.
 */
using System;
using System.Windows;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace TorvaVo
{
    /// <summary>
    /// Logica di interazione per FrmMessage.xaml
    /// </summary>
    public partial class FrmMessage : Window
    {
        /// <summary>
        /// Its handler stops both timers and closes the window once the full delay has passed.
        /// </summary>
        private Timer TmrAutoclose = new Timer();
        private Timer TmrProgressClosing = new Timer();

        /// <summary>
        /// Delay in seconds. Zero or less leaves both timers unstarted, so only the button closes
        /// the window.
        /// </summary>
        private float Autoclose;
        public FrmMessage(string titolo = "",string descrizione = "", float autoclose = 0)
        {
            InitializeComponent();

            this.Titolo = titolo;
            this.Descrizione = descrizione;
            this.Autoclose = autoclose;
            this.Topmost = true;
        }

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
            if (this.Autoclose > 0)
            {
                this.PrgBarClosing.Value = 0;
                // Example: autoclose 2.5 gives 2500 ms until closing and 25 ms per progress step,
                // so 100 steps span the whole delay.
                this.TmrAutoclose.Interval = this.Autoclose * 1000;
                this.TmrAutoclose.Elapsed += TmrAutoclose_Elapsed;
                this.TmrProgressClosing.Interval = this.Autoclose * 10;
                this.TmrProgressClosing.Elapsed += TmrProgressClosing_Elapsed;
                this.TmrAutoclose.Start();
                this.TmrProgressClosing.Start();

            }
        }

        private void TmrProgressClosing_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The bar can only change on the UI thread, so the step runs through the
                // dispatcher; any exception from the dispatched update is discarded.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Once the bar reaches its maximum, the timer stops itself instead of stepping
                    // further.
                    if (this.PrgBarClosing.Value < this.PrgBarClosing.Maximum)
                    {
                        this.PrgBarClosing.Value += 1;
                    }
                    else
                    {
                        this.TmrProgressClosing.Stop();
                        this.TmrProgressClosing.Dispose();
                    }
                });
            }
            catch (Exception)
            {
            }

        }

        private void TmrAutoclose_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The progress timer is halted before the close is dispatched, so no further step is
            // queued for a closing window.
            this.TmrProgressClosing.Stop();
            this.TmrProgressClosing.Dispose();
            this.TmrAutoclose.Stop();
            // Close must run on the UI thread, so it is marshalled synchronously through the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.Close();
            });
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With a non-positive delay the timers were never started, so only the started case is
            // torn down.
            if (this.Autoclose > 0)
            {
                this.TmrProgressClosing.Stop();
                this.TmrProgressClosing.Dispose();
                this.TmrAutoclose.Dispose();
            }
            GC.Collect();
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
