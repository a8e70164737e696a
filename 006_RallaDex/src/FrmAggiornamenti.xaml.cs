using RallaDex.Cls;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace RallaDex
{
    /// <summary>
    /// Logica di interazione per FrmAggiornamenti.xaml
    /// </summary>
    public partial class FrmAggiornamenti : Window
    {
        private ClsUpgradeManager upgradeManager = null;

        /// <summary>
        /// The manager is shared with the caller. This window only subscribes to its progress,
        /// completion and error events.
        /// </summary>
        public FrmAggiornamenti(ref ClsUpgradeManager MainUpgradeManager)
        {
            InitializeComponent();

            // Imposto il riferimento al controllo della libreria
            upgradeManager = MainUpgradeManager;
            // Imposto gli handler
            upgradeManager.DownloadProgress += new EventHandler(UpgradeManager_DownloadProgress);
            upgradeManager.UpgradeDownloaded += new EventHandler(UpgradeManager_UpgradeDownloaded);
            upgradeManager.UpgradeInfoError += new EventHandler(UpgradeManager_UpgradeInfoError);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) 
        {
            Lang.LinguaModificata += new EventHandler(Lang_LinguaModificata);
            ImpostaMessaggi();
        }

        /// <summary>
        /// The manager and Lang outlive this window, so their handlers are removed when it closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            upgradeManager.DownloadProgress -= UpgradeManager_DownloadProgress;
            upgradeManager.UpgradeDownloaded -= UpgradeManager_UpgradeDownloaded;
            upgradeManager.UpgradeInfoError -= UpgradeManager_UpgradeInfoError;
            Lang.LinguaModificata -= Lang_LinguaModificata;
        }

        /// <summary>
        /// Effettua un refresh dei testi utilizzati in Form con la collection aggiornata
        /// </summary>
        private void Lang_LinguaModificata(object sender, EventArgs e) 
        {
            Console.WriteLine(Lang.LinguaCorrente);
            ImpostaMessaggi();
        }

        /// <summary>
        /// Imposta tutti i messaggi correnti
        /// </summary>
        private void ImpostaMessaggi() 
        {
        }

        private bool aggiornato = false;

        /// <summary>
        /// Starts the download of the newer files; its progress and end arrive through
        /// DownloadProgress and UpgradeDownloaded below.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            upgradeManager.DownloadUpgrade();
        }

        /// <summary>
        /// Once the files are in place, leaving hands over to the updater. With UseShellExecute,
        /// the "runas" verb makes Windows ask for elevation before the updater starts. Setting
        /// DialogResult tells the caller that the update was launched, and it is only allowed when
        /// the window was opened with ShowDialog. Declining the prompt leaves it unset.
        /// </summary>
        private void BtSkip_Click(object sender, RoutedEventArgs e)
        {
            if (aggiornato)
            {
                Process process = new Process();
                process.StartInfo.FileName = "OmniaUpdater.exe";
                process.StartInfo.Verb = "runas";
                process.StartInfo.UseShellExecute = true;
                try
                {
                    process.Start();

                    this.DialogResult = true;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // The elevation prompt was declined: the updater did not start, so the window
                    // just closes.
                }
            }
            this.Close();
        }

        /// <summary>
        /// Controls are touched only through the Dispatcher, so the manager may raise this event
        /// from any thread. Both buttons are hidden while a download runs, so neither update nor
        /// exit can be pressed halfway.
        /// </summary>
        private void UpgradeManager_DownloadProgress(object? sender, EventArgs e)
        {
            App.Current.Dispatcher.Invoke((Action)(() =>
            {
                progressBar.Visibility = Visibility.Visible;
                BtSalva.Visibility = Visibility.Hidden;
                BtSkip.Visibility = Visibility.Hidden;
                LbTitle.Content = "Download di [" + upgradeManager.DownloadingFileName + "] in corso...";
                progressBar.Value = upgradeManager.DownloadingPercentage;
            }));
        }

        private void UpgradeManager_UpgradeDownloaded(object? sender, EventArgs e)
        {
            // Binaries are replaced on the thread that raised the event, before the UI changes.
            // Afterwards only the exit button stays visible.
            upgradeManager.ReplaceDownloadedBinaries();
            App.Current.Dispatcher.Invoke((Action)(() =>
            {
                aggiornato = true;
                LbTitle.Content = "Aggiornamento dei pacchetti completato!";
                progressBar.Visibility = Visibility.Hidden;
                BtSalva.Visibility = Visibility.Hidden;
                BtSkip.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// A failed download ends the progress view: the title says so and only the exit button
        /// stays.
        /// </summary>
        private void UpgradeManager_UpgradeInfoError(object? sender, EventArgs e)
        {
            App.Current.Dispatcher.Invoke((Action)(() =>
            {
                LbTitle.Content = "Download degli aggiornamenti non riuscito";
                progressBar.Visibility = Visibility.Hidden;
                BtSkip.Visibility = Visibility.Visible;
            }));
        }
    }
}
