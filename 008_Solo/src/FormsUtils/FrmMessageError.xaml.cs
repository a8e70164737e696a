/*
 * Topmost error window that shows only a description and, like FrmMessage, can close itself after
 * a given number of seconds while a progress bar fills. One System.Timers timer closes the window
 * after the full delay, another steps the bar at one hundredth of that delay. Elapsed handlers
 * reach the controls through Application.Current.Dispatcher.Invoke because they run off the UI
 * thread. With no positive delay, only the close button closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Solo.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmMessageError.xaml
    /// </summary>
    public partial class FrmMessageError : Window
    {
        System.Timers.Timer TmrAutoclose = new System.Timers.Timer();
        System.Timers.Timer TmrProgressClosing = new System.Timers.Timer();
        float Autoclose = 0f;

        public FrmMessageError(string descrizione = "",float autoclose = 0f)
        {
            InitializeComponent();

            Descrizione = descrizione;
            Autoclose = autoclose;
            this.Topmost = true;
        }
        public string Descrizione
        {
            set
            {
                this.LbDescrizione.Content = value;
                // Only the empty string hides the label; a null value leaves it visible.
                if (value == "")
                {
                    LbDescrizione.Visibility = Visibility.Hidden;
                }
                else
                {
                    LbDescrizione.Visibility = Visibility.Visible;
                }
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Autoclose > 0f)
            {
                PrgBarClosing.Value = 0;
                // Seconds to milliseconds: autoclose 2 gives 2000 ms, and the progress step below
                // gives 20 ms.
                TmrAutoclose.Interval = (double)(Autoclose * 1000f);
                TmrAutoclose.Elapsed += TmrAutoclose_Elapsed;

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
                // The bar steps until it reaches Maximum, then the progress timer stops itself;
                // any exception from the dispatched update is swallowed.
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
            // Only the autoclose timer is stopped here, so it does not fire again; the progress
            // timer ends on its own when the bar is full.
            TmrAutoclose.Stop();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.Close();
            }));
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only TmrAutoclose is disposed here, and only when it was started.
            if(Autoclose > 0)
            {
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
