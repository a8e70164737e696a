/*
 * Shows an always-on-top error window with a description only, closed by a button or automatically
 * after a given number of seconds. A positive delay starts one timer that closes the window and a
 * second that fills a progress bar over the same span; each passes its work to the application
 * dispatcher. An empty description hides its label. Closing disposes only the close timer, and the
 * progress timer stops itself when the bar is full.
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
    /// Logica di interazione per FrmMessageError.xaml
    /// </summary>
    public partial class FrmMessageError : Window
    {
        private Timer TmrAutoclose = new Timer();
        private Timer TmrProgressClosing = new Timer();

        /// <summary>
        /// Seconds before the window closes itself; zero or a negative value disables both timers.
        /// </summary>
        private float Autoclose;

        public FrmMessageError(string descrizione = "", float autoclose = 0)
        {
            InitializeComponent();
            
            this.Descrizione = descrizione;
            this.Autoclose = autoclose;
            this.Topmost = true;
        }

        public string Descrizione
        {
            set
            {
                LbDescrizione.Content = value;
                // An empty string collapses the label so it takes no space; any other text,
                // including whitespace, keeps it visible.
                if (value == "")
                {
                    LbDescrizione.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LbDescrizione.Visibility = Visibility.Visible;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
             if (this.Autoclose > 0)
            {
                this.PrgBarClosing.Value = 0;
                this.TmrAutoclose.Interval = this.Autoclose * 1000;
                this.TmrAutoclose.Elapsed += TmrAutoclose_Elapsed;
                // The progress interval is one hundredth of the delay: autoclose 4 gives 40 ms per
                // step against 4000 ms before closing.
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
                // Runs on a pool thread while the bar belongs to the UI thread; any exception
                // raised by the dispatched update is swallowed.
                Application.Current.Dispatcher.Invoke(() =>
                {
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
            // Stopping first keeps the timer from firing again while the close is dispatched to
            // the UI thread.
            this.TmrAutoclose.Stop();
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.Close();
            });
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.Autoclose > 0)
            {
                // The progress timer is left alone here; it stops and disposes itself once the bar
                // is full.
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
