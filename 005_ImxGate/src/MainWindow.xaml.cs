/*
 * Main window of a WPF editor that holds a control panel's programming in the shared
 * ClsApplication.Centrale model, loads and saves it as files, and moves it to and from the device
 * over TCP/IP, cloud, radio through a USB pod, or a wired USB pod. Window_Loaded reads the
 * settings and may ask for a user code, loads the named or default file into the model and copies
 * it to srcBuffer, shows either the first-connection view or the general page, and then subscribes
 * to the model's and the pod's events. A System.Timers timer queues a periodic read, and the reply
 * and error handlers restart it, reset its interval and set the status labels, sending UI work
 * through Dispatcher.Invoke because they may run off the UI thread. Side-menu handlers validate
 * the page currently shown with CheckDatiCorretti before replacing it, and AggiornaUISelezionata
 * reloads whichever page is open after new data arrives. On closing, the re-serialised model is
 * compared with srcBuffer to offer saving.
 */
using TorvaVo;
using HandyControl.Controls;
using ImxGate.Cls;
using ImxGate.CtlProgrammazione;
using ImxGate.FormsUtils;
using ImxGate.MemoriaStorica;
using ImxGate.TestImpianto;
using iMX;
using iMX.CustomArgs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using UsbPod;
using Window = System.Windows.Window;

namespace ImxGate
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Normal polling interval in milliseconds: 120000 ms is two minutes. It is restored by the
        /// system-data, clock and programming handlers after every successful reply, undoing any
        /// longer wait set after an error.
        /// </summary>
        private int POLLING_TIME = 120000;      //tempo di polling centrale
        /// <summary>
        /// Wait applied by Centrale_ErrorEvent after any error before the next automatic read:
        /// 180000 ms, three minutes.
        /// </summary>
        private int POLLING_WAIT_SHORT = 180000;     //tempo di polling centrale in attesa dopo un errore
        private int POLLING_WAIT_10_MIN = 600000; //tempo di polling centrale in attesa dopo un errore
        /// <summary>
        /// Interval set only for TypeError.CodeError, so a wrong user code is retried much less
        /// often than any other error; it overrides the short wait set earlier in the same handler.
        /// </summary>
        private int POLLING_WAIT_30MIN = 18000000; //tempo di polling centrale in attesa dopo un errore

        /// <summary>
        /// Created in Window_Loaded with POLLING_TIME and enabled by ImpostaConnessione only for
        /// TCP/IP and cloud. Without a SynchronizingObject its Elapsed runs on a thread-pool
        /// thread; each read disables it and the reply or error handler enables it again.
        /// </summary>
        private System.Timers.Timer TmrCheckConnection;         //timer che richiede i dati alla centrale
        /// <summary>
        /// Replaced on every network scan; it fires every 100 ms until the scanner's result file
        /// appears or the scanner process has exited.
        /// </summary>
        private System.Timers.Timer TmrCheckScanner;
        /// <summary>
        /// Scanner process started by MnTrovaCentrali_Click; TmrCheckScanner_Elapsed reads its
        /// HasExited to stop waiting when no result file will come.
        /// </summary>
        private Process PrcScanner;
        /// <summary>
        /// Checked by TmrCheckConnection_Elapsed: while false, a tick queues nothing even if the
        /// timer fires. Cleared for opened files, radio and wired connections, manual reads and
        /// writes and the test form; set again by ImpostaConnessione and after a programming is
        /// received or sent.
        /// </summary>
        private Boolean CheckConnectionEnable = true;           //abilitazione timer
        /// <summary>
        /// Byte copy of the programming as last loaded or saved. Window_Closing compares the
        /// re-serialised model with it to decide whether to ask about saving; while it is null,
        /// both that comparison and the close-time validation are skipped.
        /// </summary>
        private byte[] srcBuffer;                               //programmazione caricata, usata per evitare perdite dati

        /// <summary>
        /// Settings object read once at load for theme, modes, last user code and update-notes
        /// flag; FrmSettings may change stored values, which are copied to ClsApplication only here
        /// at load.
        /// </summary>
        private Properties.Settings @set = new Properties.Settings();       //impostazioni dell'applicazione

        /// <summary>
        /// Lets the first tick, which Window_Loaded forces, query the panel even when LIVE_CHECK is
        /// off; it is cleared as soon as a read is queued, so later ticks obey LIVE_CHECK.
        /// </summary>
        private Boolean FirstOpeningSystemCheck = true; //il primo check viene fatto anche se è disabilitato LiveCheck nelle impostazioni

        /// <summary>
        /// Set when an upload found pending crypto resyncs and sent only those with command 0x35;
        /// Centrale_CryptoSynchroWriteEvent then clears it and queues the real programming upload
        /// as the second step.
        /// </summary>
        private Boolean SendProgramming = false; //flag per gestire il doppio tipo di programmazione ( classica o in background )
        /// <summary>
        /// True while a background read is pending, so Centrale_ErrorEvent updates the status label
        /// without a popup; cleared by the error and system-data handlers so a later manual command
        /// shows its errors.
        /// </summary>
        private Boolean SuppressWarnings = false; //flag per eliminare i popup di errore
        /// <summary>
        /// Time of the last upload with command 0x03; MnLeggiProgrammazione_Click refuses a network
        /// read for 30 seconds after it. DateTime.MinValue means no wait is pending.
        /// </summary>
        private DateTime InvioProgrammazioneTimeStamp = DateTime.MinValue; //tempo dell'ultimo invio programmazione

        //finestre
        private FrmTestMain FormTest;

        //------------Controlli---------
        // Inizializzazione del controllo
        public MainWindow()
        {
            // Rilevazione Cultura
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("it");
            //Initializes the components
            InitializeComponent();
        }

        //Init after load
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // On the first run after an update, Upgrade migrates the previous version's settings,
            // the flag is saved as false so this happens once, and the patch notes open modelessly
            // without blocking the load.
            if (@set.ShowUpdateNotes)
            {
                @set.Upgrade();
                @set.ShowUpdateNotes = false;
                @set.Save();
                new FrmPatchNotes().Show();
            }

            //Verifica esistenza cartella per il documenti dell'utente
            if (!Directory.Exists(ClsApplication.ApplicationDocFilePath))
                Directory.CreateDirectory(ClsApplication.ApplicationDocFilePath);

            // Settings are copied into the static ClsApplication so pages can read them without
            // this settings object; ImpostaTema right after relies on Theme being set here.
            ClsApplication.Theme = @set.Theme;
            ClsApplication.EASY_MODE = @set.EasyMode;
            ClsApplication.LIVE_CHECK = @set.LiveCheck;
            ClsApplication.CODE_REQUEST = @set.StartupCodeRequest;

            //Imposta il Tema
            ImpostaTema();

            if (ClsApplication.CODE_REQUEST == false)
                ClsApplication.TipoConnessione.CodiceUtente = @set.LastCode;
            else
            {
                // CodiceUtente is cleared so the dialog loop runs at least once; it repeats until
                // the dialog yields a non-null code, so closing it without one reopens it, while
                // an empty string ends the loop and later fails the timer's length check.
                ClsApplication.TipoConnessione.CodiceUtente = null;
                while (ClsApplication.TipoConnessione.CodiceUtente == null)
                {
                    //Menu di scelta azione
                    FrmRichiestaCodiceImpianto frmCodice = new FrmRichiestaCodiceImpianto();
                    // Owner with CenterOwner centres the modal dialog on this window; Topmost
                    // keeps it above the main window, which is still being loaded.
                    frmCodice.Owner = this;
                    frmCodice.Topmost = true;
                    frmCodice.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    frmCodice.ShowDialog();
                    ClsApplication.TipoConnessione.CodiceUtente = frmCodice.CodiceUtente;
                }
            }

            //se sono in debug rendo visibili le funzioni di debug
            if (AppContext.BaseDirectory.ToUpper().Contains("DEBUG"))
                BtWizardWlink.Visibility = Visibility.Visible;
            else
                BtWizardWlink.Visibility = Visibility.Collapsed;


            //Scrive sulla title bar
            Version Ver = Assembly.GetEntryAssembly().GetName().Version;

            // The title carries the entry assembly version and the current file path; with no file
            // open the brackets are empty.
            this.Title = "Omnia " + Ver.ToString() + " [" + ClsApplication.ApplicationFile + "]";

            // A non-empty ApplicationFile means a programming file is opened at start: its bytes
            // seed both srcBuffer and the model, and the connection settings come from the file
            // header instead of the fixed fallbacks below.
            if (ClsApplication.ApplicationFile != "")
            {
                byte[] Buff = File.ReadAllBytes(ClsApplication.ApplicationFile);

                //Copia buffer programmazione
                srcBuffer = new byte[Buff.Length];
                // Explicit byte-by-byte copy so srcBuffer is a separate array from Buff, which is
                // handed to ReadProgrammingFromFile; the comparison on close needs these bytes as
                // they were when loaded.
                for (int i = 0; i < Buff.Length; i++)
                    srcBuffer[i] = Buff[i];

                //Importa il buffer
                ClsApplication.Centrale.ReadProgrammingFromFile(Buff);

                // imposta il tipo di dispositivo e il tipo di connessione per l'allineamento del menu
                if (ClsApplication.ApplicationFile.ToUpper().EndsWith(".GTE") && ClsApplication.Centrale.head.IdDispositivo == 2)
                    ClsApplication.Centrale.head.IdDispositivo = 123;
                // The header's ConnectionType is cast straight to EnumTipoConnessione; for .gte
                // files an IdDispositivo of 2 has just been rewritten to 123 so
                // AggiornaAbilitazioniMenu treats it like the 121/123/149 group.
                ClsApplication.TipoConnessione.TipoConnessione = (ClsApplication.EnumTipoConnessione)ClsApplication.Centrale.head.ConnectionType;
                ClsApplication.TipoConnessione.UID = ClsApplication.GetUidString();
                // CheckPassword is a byte array; decoding it as ASCII, removing NUL padding and
                // trimming gives the cloud password. The default-file branch below removes NULs
                // but does not trim.
                ClsApplication.TipoConnessione.UIDPassword = System.Text.Encoding.ASCII.GetString(ClsApplication.Centrale.head.CheckPassword).Replace("\0", "").Trim();
                // Host and port come from the header's IpConnection and PortConnection, and the
                // radio system id from the programming's PrgWlinkSiteCode, so a file carries the
                // connection it was saved with.
                ClsApplication.TipoConnessione.Hostname = ClsApplication.GetIpString(ClsApplication.Centrale.head.IpConnection);
                ClsApplication.TipoConnessione.Port = ClsApplication.Centrale.head.PortConnection;
                ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
                // Marks the connection as configured, so the general page is shown instead of the
                // first-connection view unless the header TimeStamp turns out to be zero below.
                ClsApplication.TipoConnessione.Set = true;
                // Polling is switched off for a file, but when Set stays true ImpostaConnessione
                // runs later in this method and turns it back on for TCP/IP or cloud headers;
                // radio and wired leave it off.
                CheckConnectionEnable = false; //una programmazione non ha un buffer di ram densato all'occorrenza
            }
            else
            {
                //carica il Buffer del file default
                if (File.Exists("default.imx"))
                {
                    // Without a named file, default.imx from the working directory seeds the
                    // model; if it is missing the model keeps its current state and srcBuffer
                    // stays null, which disables the save prompt on close.
                    Byte[] Buff = File.ReadAllBytes("default.imx");

                    //Copia buffer programmazione
                    srcBuffer = new byte[Buff.Length];
                    for (int i = 0; i < Buff.Length; i++)
                        srcBuffer[i] = Buff[i];

                    //Importa il buffer
                    ClsApplication.Centrale.ReadProgrammingFromFile(Buff);               
                }

                //Inizializza connessione IP
                ClsApplication.TipoConnessione.UID = ClsApplication.GetUidString();
                // UID and password are taken from whatever header is loaded, possibly the default
                // file's, while host, port and radio system id below are fixed fallbacks; the
                // connection type itself is not set here.
                ClsApplication.TipoConnessione.UIDPassword = System.Text.Encoding.ASCII.GetString(ClsApplication.Centrale.head.CheckPassword).Replace("\0", "");
                // Fixed fallback host, port 1000 and radio system id 6795 for starting without a
                // file; they can be changed later in the connection settings or by the network
                // scan.
                ClsApplication.TipoConnessione.Hostname = "192.168.1.60";
                ClsApplication.TipoConnessione.Port = 1000;
                ClsApplication.TipoConnessione.IdSistemaWlink = 6795;
            }

            //Se buffer date è a zero salta il controllo in background
            if (ClsApplication.Centrale.head.TimeStamp == 0)
            {
                // A zero TimeStamp in the header forces Set false, so the first-connection view is
                // shown even for an opened file; saving connection settings and saving a file both
                // write a non-zero TimeStamp.
                CheckConnectionEnable = false;
                ClsApplication.TipoConnessione.Set = false;
            }

            // The timer is created here but not started; ImpostaConnessione enables it, and it
            // must exist first, because ImpostaConnessione sets TmrCheckConnection.Enabled.
            TmrCheckConnection = new System.Timers.Timer(Convert.ToDouble(POLLING_TIME));
            TmrCheckConnection.Elapsed += TmrCheckConnection_Elapsed;

            //Se non ho mai impostato nessuna connessione metto la vista prima connessione
            if (ClsApplication.TipoConnessione.Set == false)
            {
                // A left margin of 0 gives the whole width to the first-connection view because
                // the side menu is collapsed; pages shown later use a left margin of 150.
                PnlContainer.Margin = new Thickness(0, 60, 0, 33);
                // The view raises ConnessioneScelta once the user picks a connection type;
                // CnnView_ConnessioneScelta then shows either the settings view or the general
                // page.
                CtlVari.CtlPrimaConnessione Cnn = new CtlVari.CtlPrimaConnessione();
                Cnn.ConnessioneScelta += CnnView_ConnessioneScelta;
                CheckConnectionEnable = false;
                PnlContainer.Children.Add(Cnn);
                SideMenu.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Applies the code and connection to the model and may enable the timer; it has to
                // follow the timer's creation above, since TmrCheckConnection would still be null
                // before it.
                ImpostaConnessione();

                CtlPrgGenerale ctlP = new CtlPrgGenerale();
                // CentraleCambiata lets the general page refresh the side menu when the device
                // type is changed there.
                ctlP.CentraleCambiata += General_CentraleCambiata; //usco una volta alla prima apertura
                // The direct call to the Elapsed handler that follows runs on the UI thread with
                // FirstOpeningSystemCheck still true, so a read is queued at once instead of after
                // the first two-minute interval.
                MostraCtlProgrammazione(ctlP);

                //Forzo il primo timer visto che la prima volta sono veloce
                TmrCheckConnection_Elapsed(TmrCheckConnection, null);
            }
            // Menu visibility depends on the header's IdDispositivo, which is final only now that
            // the file or default buffer and any .gte rewrite have been applied.
            AggiornaAbilitazioniMenu();

            //Associo gli eventi della centrale
            ClsApplication.Centrale.ClockRequestEvent += Centrale_ClockRequestEvent;
            // Model events are subscribed once, for the window's lifetime; BtAvviaTest_Click
            // detaches ErrorEvent while the test form is open, and the Rs detector events are
            // attached only around the peripheral dialog.
            ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ClsApplication.Centrale.ProgrammingCommandEvent += Centrale_ProgrammingCommandEvent;
            ClsApplication.Centrale.SystemDataRequestEvent += Centrale_SystemDataRequestEvent;
            ClsApplication.Centrale.ProgressEvent += Centrale_ProgressEvent;
            ClsApplication.Centrale.CryptoSynchroWriteEvent += Centrale_CryptoSynchroWriteEvent;
            ClsApplication.Centrale.PeripheralSearchEvent += Centrale_PeripheralSearchEvent;

            // USB pod events are attached before StartUsbPodLibrary is called below, so handlers
            // are in place for any event the library raises once it runs; each handler marshals UI
            // work to the dispatcher.
            ClsApplication.Centrale.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.Centrale.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.Centrale.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp += UsbPod_UsbPodCompletedCp;
            ClsApplication.Centrale.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
            ClsApplication.Centrale.usbPod.UsbPodHeaderCp += UsbPod_UsbPodHeaderCp;
            ClsApplication.Centrale.usbPod.UsbPodHeaderDevice += UsbPod_UsbPodHeaderDevice;
            ClsApplication.Centrale.usbPod.UsbPodError += UsbPod_UsbPodError;
            ClsApplication.Centrale.usbPod.UsbPodWiredCodice += UsbPod_UsbPodWiredCodice;
            ClsApplication.Centrale.usbPod.UsbPodWiredProgrammingRead += UsbPod_UsbPodWiredProgrammingRead;           

            //avvia la libreria USBpod (fermata in Window_Closing)
            ClsApplication.Centrale.usbPod.StartUsbPodLibrary();
        }


        //Evento processo
        private void Centrale_ProgressEvent(object sender, EventArgs e)
        {
            // e is cast to ValueArgs without a check; any other argument type would throw
            // InvalidCastException here, before anything is shown.
            iMX.CustomArgs.ValueArgs EventArgs = (ValueArgs)e;
            string progressString = "";
            // Value is converted to float and then truncated for display: 47.8 shows as "47 %",
            // and any value below 1 shows as "0 %".
            float progressValue = (float)EventArgs.Value;
            switch (EventArgs.Type)
            {
                // Only the four upload types get specific labels; every other type, downloads
                // included, falls to the default text.
                case iMX.Core.EnumDownloadType.UPLOAD_CENTRALE: progressString = "Programmazione centrale"; break;
                case iMX.Core.EnumDownloadType.UPLOAD_SENSORI: progressString = "Programmazione sensori"; break;
                case iMX.Core.EnumDownloadType.UPLOAD_TERMINALI: progressString = "Programmazione terminali"; break;
                case iMX.Core.EnumDownloadType.UPLOAD_SIRENE: progressString = "Programmazione sirene"; break;
                default: progressString = "Trasferimento in corso"; break;
            }
            progressString += " " + ((int)progressValue).ToString()+" %";
            //chiama la funzione del thread e feeda la value
            Application.Current.Dispatcher.Invoke(delegate
            {
                // UpdateProgress touches UI, so it runs synchronously on the dispatcher and the
                // thread raising the event waits until the label is updated.
                ClsApplication.UpdateProgress(progressString);
            });
        }

        //Chiusura
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A page with invalid data keeps the window open, with the page's own message, before
            // anything below is stopped.
            if (srcBuffer != null && CheckDatiCorretti() == false)
            {
                // Returning before StopUsbPodLibrary leaves the pod library and the polling timer
                // running, since nothing has been stopped yet when the close is cancelled.
                e.Cancel = true;
                return;
            }

            //ferma la liberia USBpod
            ClsApplication.Centrale.usbPod.StopUsbPodLibrary();

            // Disabling the timer and clearing the flag stop further automatic reads while the
            // unsaved-changes check and a possible save dialog run.
            TmrCheckConnection.Enabled = false;
            CheckConnectionEnable = false;

            //verifica buffer con la valore importato all'apertura
            if (srcBuffer != null)
            {
                // Set at the first differing byte; the loop breaks there, so one difference is
                // enough to ask.
                Boolean Salva = false;
                //aggiorna timestamp
                ClsApplication.Centrale.head.TimeStamp = (UInt32)(DateTime.Today.Day << 0 | DateTime.Today.Month << 8 | ((DateTime.Today.Year - 2000) << 16));
                // The model is serialised with today's TimeStamp, but the loop compares only the
                // 16384 bytes from offset 106 to 16489, so bytes 0 to 105 never trigger the
                // prompt.
                Byte[] prg = ClsApplication.Centrale.WriteProgrammingToFile();
                int index = 106;
                
                // The index starts at 106 and advances once per pass, so the last compared byte is
                // 106 + 16383 = 16489; both arrays are read up to that offset.
                for (int i = 0; i < 16384; i++)//lunghezza dati programmazione skippando intestazione
                {
                    if (prg[index] != srcBuffer[index])
                    {
                        Salva = true;
                        break;//se è diverso lo segnalo e esco, non devo controllare ogni volta se è uscito il messaggio
                        //del resto se ho scritto su un buffer del gemello allora non terrà buono il buffer nemmeno della centrale
                    }
                    index++;
                }
                if (Salva)
                    if (System.Windows.MessageBox.Show("Salvare le modifiche?", "Attenzione", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        // Validation already passed at the top of this method, so MnSalva_Click
                        // writes straight to ApplicationFile, or falls through to the Save As
                        // dialog when that file does not exist.
                        MnSalva_Click(null, null);
                    }
            }

            // Shutdown ends the whole application, so any other window still open, such as the Rs
            // sensor search, closes with it.
            Application.Current.Shutdown();            
        }

        //Zoom Font se premuto tasto ctrl + rotellina
        private void MainWindow_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Only with Ctrl held. Each wheel event changes FontSize by exactly 1 whatever the
            // Delta size, and shrinking stops at 1; child elements that take their font size from
            // the window scale with it.
            if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) != 0)
            {
                if (e.Delta > 0)
                    this.FontSize += 1;
                if (e.Delta < 0)
                    if (this.FontSize > 1)
                        this.FontSize -= 1;
            }
        }

        //Menu Apri
        private void MnApri_Click(object sender, RoutedEventArgs e)
        {
            // OpenFileDialog offers iMX and Gate filters; only one file can be chosen.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".imx|.gte";
            dlg.Filter = "File iMX|*.imx|File Gate|*.gte";
            dlg.Multiselect = false;
            string Path = "";
            // ShowDialog returns false on cancel, leaving Path empty so the block below is skipped
            // and nothing changes.
            if (dlg.ShowDialog().Value)
            {
                Path = dlg.FileName;
            }

            // The whole file is read, stored as both ProgrammingFilePath and ApplicationFile, and
            // shown in the title before it is parsed.
            if (Path.Length > 0)
            {
                //Apre il Buffer
                Byte[] Buff = File.ReadAllBytes(Path);

                //Aggiorna le impostazioni per l'invio programmazione
                ClsApplication.ProgrammingFilePath = Path;
                // ApplicationFile is what MnSalva_Click later writes to, so saving goes back to
                // the file just opened.
                ClsApplication.ApplicationFile = Path;
                this.Title = "Omnia " + Assembly.GetEntryAssembly().GetName().Version.ToString() + " [" + Path + "]";

                //Copia buffer programmazione
                srcBuffer = new byte[Buff.Length];
                // srcBuffer is replaced with this file's bytes, so the close-time comparison now
                // measures changes against the opened file.
                for (int i = 0; i < Buff.Length; i++)
                    srcBuffer[i] = Buff[i];

                //Importa il buffer
                ClsApplication.Centrale.ReadProgrammingFromFile(Buff);

                // imposta il tipo di dispositivo per l'allineamento del menu
                if (Path.ToUpper().EndsWith(".GTE") && ClsApplication.Centrale.head.IdDispositivo == 2)
                    ClsApplication.Centrale.head.IdDispositivo = 123;
                // After the .gte id rewrite the menu is refreshed; unlike Window_Loaded, the
                // connection settings are not taken from this file's header.
                AggiornaAbilitazioniMenu();

                //Aggiorna UI
                AggiornaUISelezionata();
            }
        }

        //Menu Salva
        private void MnSalva_Click(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                // The routed event is left unhandled and nothing is saved when the page currently
                // shown reports invalid data.
                e.Handled = false;
                return;
            }

            //salva sul path corrente se esiste
            String Path = ClsApplication.ApplicationFile;
            // File.Exists is false for an empty path, as after MnNuovo_Click, or for a deleted
            // file; both cases continue to Save As below.
            if (File.Exists(Path))
            {
                // TimeStamp packs the day in bits 0 to 7, the month in bits 8 to 15 and year minus
                // 2000 from bit 16: day 15, month 3, year 24 give 15 + 3×256 + 24×65536 =
                // 0x18030F.
                ClsApplication.Centrale.head.TimeStamp = (UInt32)(DateTime.Today.Day << 0 | DateTime.Today.Month << 8 | ((DateTime.Today.Year - 2000) << 16));

                // The serialised bytes are also kept in ClsApplication.ProgrammingBuffer, so other
                // code reading it sees exactly what was written to disk.
                ClsApplication.ProgrammingBuffer = ClsApplication.Centrale.WriteProgrammingToFile();
                File.WriteAllBytes(Path, ClsApplication.ProgrammingBuffer);
                //aggiorna il buffer in memoria con quello impostato all'uscita diversamente svanisconi le modifiche
                srcBuffer = new byte[ClsApplication.ProgrammingBuffer.Length];
                // srcBuffer now matches the saved file, so closing without further edits shows no
                // save prompt.
                for (int i = 0; i < ClsApplication.ProgrammingBuffer.Length; i++)
                    srcBuffer[i] = ClsApplication.ProgrammingBuffer[i];

                ClsApplication.ShowTimedCheck(1.5f);
                // Returning here keeps the Save As dialog below from opening after a successful
                // save.
                return;
            }

            //altrimenti come salva con nome
            MnSalvaConNome_Click(sender, e);
        }

        //Menu Salva con Nome
        private void MnSalvaConNome_Click(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                // Same validation as MnSalva_Click; when reached from it the check simply runs
                // again.
                e.Handled = false;
                return;
            }

            // The user picks the target file; the stored TimeStamp and ProgrammingBuffer change
            // only if the dialog is confirmed.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".imx|.gte";
            dlg.Filter = "File iMX|*.imx|File Gate|*.gte";
            
            //continua a salvare
            if (dlg.ShowDialog().Value)
            {
                // TimeStamp is packed with the same day, month and year layout as in MnSalva_Click
                // before serialising.
                ClsApplication.Centrale.head.TimeStamp = (UInt32)(DateTime.Today.Day << 0 | DateTime.Today.Month << 8 | ((DateTime.Today.Year - 2000) << 16));

                ClsApplication.ProgrammingBuffer = ClsApplication.Centrale.WriteProgrammingToFile();
                // WriteAllBytes creates the file or overwrites it whole; the dialog is left to
                // confirm replacing an existing one.
                File.WriteAllBytes(dlg.FileName, ClsApplication.ProgrammingBuffer);
                ClsApplication.ShowTimedCheck(1.5f);
                //aggiorna il buffer in memoria con quello impostato all'uscita diversamente svanisconi le modifiche
                srcBuffer = new byte[ClsApplication.ProgrammingBuffer.Length];
                // srcBuffer is updated after the write so closing does not ask to save again, and
                // ApplicationFile below makes later saves go to this file.
                for (int i = 0; i < ClsApplication.ProgrammingBuffer.Length; i++)
                    srcBuffer[i] = ClsApplication.ProgrammingBuffer[i];

                //imposta il path corrente
                ClsApplication.ApplicationFile = dlg.FileName;

                //scrive sulla title bar
                this.Title = "Omnia " + Assembly.GetEntryAssembly().GetName().Version.ToString() + " [" + ClsApplication.ApplicationFile + "]";
            }
        }

        //-----------Connessione-----------

        //Menu Impostazioni Connessione
        private void MnSetConnessione_Click(object sender, RoutedEventArgs e)
        {
            // The settings dialog edits ClsApplication.TipoConnessione; ImpostaConnessione applies
            // it only when the dialog returns true, so a cancelled dialog leaves the model's
            // connection unchanged.
            FormsUtils.FrmImpostazioniConnessione frmConnessioni = new FormsUtils.FrmImpostazioniConnessione();
            if (frmConnessioni.ShowDialog().Value)
            {
                ImpostaConnessione();
            }
        }

        //Evento uscita dalla view
        private void CnnView_ConnessioneScelta(object sender, EventArgs e)
        {
            // Any choice but OFFLINE adds the settings view on top of the first-connection view
            // without clearing it, so both stay in PnlContainer; CheckDatiCorretti then finds the
            // first-connection view at index 0 and returns true.
            if (ClsApplication.TipoConnessione.TipoConnessione != ClsApplication.EnumTipoConnessione.OFFLINE)
            {
                //Menu Impostazioni Connessione
                CtlVari.CtlImpostaPrimaConnessione CnnSet = new CtlVari.CtlImpostaPrimaConnessione();
                // Saved settings switch to the general page; success and failure reuse the clock
                // and error handlers to set the status label and restart the timer.
                CnnSet.ImpostazioniSalvate += CtlconfigConnection_ImpostazioniSalvate;
                CnnSet.ConnessioneRiuscita += CtlconfigConnection_ConnessioneRiuscita;
                CnnSet.ConnessioneFallita += CtlconfigConnection_ConnessioneFallita;
                CheckConnectionEnable = false;
                PnlContainer.Children.Add(CnnSet);
            }
            else
            {
                // OFFLINE goes straight to the general page with room for the side menu;
                // ImpostaConnessione is not called, so automatic polling stays disabled.
                PnlContainer.Margin = new Thickness(150, 60, 0, 33);

                CtlPrgGenerale ctlP = new CtlPrgGenerale();
                ctlP.CentraleCambiata += General_CentraleCambiata; //usco una volta alla prima apertura
                MostraCtlProgrammazione(ctlP);
                // GC.Collect runs after the previous view is removed so its resources are
                // reclaimed at once.
                GC.Collect();
            }
        }

        //Evento uscita da view
        private void CtlconfigConnection_ImpostazioniSalvate(object sender, EventArgs e)
        {
            // Nothing happens unless the settings view marked the connection as Set.
            if (ClsApplication.TipoConnessione.Set == true)
            {
                // The 150 left margin makes room for the side menu again; writing a non-zero
                // TimeStamp means a file saved later no longer opens on the first-connection view.
                PnlContainer.Margin = new Thickness(150, 60, 0, 33);
                //Imposta timestamp per invio programmazione
                ClsApplication.Centrale.head.TimeStamp = (UInt32)(DateTime.Today.Day << 0 | DateTime.Today.Month << 8 | ((DateTime.Today.Year - 2000) << 16));

                //una volta salvato, imposto la vista default
                {
                    //Menu Impostazioni Connessione
                    CtlPrgGenerale ctlP = new CtlPrgGenerale();
                    // The general page is shown before ImpostaConnessione, so the page is in place
                    // when a first poll's reply arrives.
                    ctlP.CentraleCambiata += General_CentraleCambiata; //usco una volta alla prima apertura
                    MostraCtlProgrammazione(ctlP);
                }

                // Applies the new code and connection to the model and starts the timer for TCP/IP
                // or cloud.
                ImpostaConnessione();

                //ABILITA LA LETTURA DEI DATI
                AggiornaAbilitazioniMenu();
                // Collects the replaced connection views after the new page has been added.
                GC.Collect();
            }
        }

        //Evento uscita connessione non riuscita
        private void CtlconfigConnection_ConnessioneFallita(object sender, EventArgs e)
        {
            // Reuses the error handler, which expects ErrorArgs; with other arguments the cast
            // fails inside its try, but the progress is already hidden and the interval set to the
            // short wait.
            Centrale_ErrorEvent(sender, e);
        }

        //Evento uscita connessione riuscita
        private void CtlconfigConnection_ConnessioneRiuscita(object sender, EventArgs e)
        {
            // Reuses the clock handler to show "Connesso" and restart the timer after a successful
            // test connection.
            Centrale_ClockRequestEvent(sender, e);
        }

        //-----------Utility--------------

        //Mostra Ctl di Programmazione
        private void MostraCtlProgrammazione(Object Ctl)
        {
            //Visualizza Menu
            SideMenu.Visibility = Visibility.Visible;

            //Mostra Finestra
            PnlContainer.Children.Clear();
            // The panel is cleared first so it holds exactly one page; CheckDatiCorretti and
            // AggiornaUISelezionata both read Children[0]. The object must be a UIElement or the
            // cast throws.
            PnlContainer.Children.Add((UIElement)Ctl);
            // Forces a collection so the page just removed is released straight away.
            GC.Collect();
        }

        //Imposta configurazione centrale
        private void ImpostaConnessione()
        {            
            // The user code is set on the model for every connection type before the type-specific
            // data.
            ClsApplication.Centrale.SetCode(ClsApplication.TipoConnessione.CodiceUtente);
            switch (ClsApplication.TipoConnessione.TipoConnessione)
            {
                // TCP/IP: host and port go to the model and polling starts; the first tick occurs
                // one interval later unless a tick is forced.
                case ClsApplication.EnumTipoConnessione.TCP_IP:
                    ClsApplication.Centrale.setIpConnectionData(ClsApplication.TipoConnessione.Hostname, (int)ClsApplication.TipoConnessione.Port);
                    CheckConnectionEnable = true;
                    TmrCheckConnection.Enabled = true;
                    break;
                // Cloud: UID and password identify the panel to the service; polling starts as for
                // TCP/IP.
                case ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD:
                    ClsApplication.Centrale.setCloudConnectionData(ClsApplication.TipoConnessione.UID, ClsApplication.TipoConnessione.UIDPassword);
                    CheckConnectionEnable = true;
                    TmrCheckConnection.Enabled = true;
                    break;
                // Radio: no automatic polling; reads and writes go through explicit USB pod
                // commands from the menu.
                case ClsApplication.EnumTipoConnessione.RADIO_WLINK:
                    CheckConnectionEnable = false;
                    TmrCheckConnection.Enabled = false;
                    break;

                // Every other type, including WIRED and OFFLINE, copies the
                // old-wired-compatibility choice to the pod and stops polling.
                default:
                    ClsApplication.Centrale.usbPod.OldWiredCompatible = ClsApplication.TipoConnessione.UsbPodOldVersionMode;
                    CheckConnectionEnable = false;
                    TmrCheckConnection.Enabled = false;
                    break;
            }
            
        }

        //-----------Timers---------------

        //Gestione timer connessione
        private void TmrCheckConnection_Elapsed(Object sender, ElapsedEventArgs e)
        {
            //Eseguo la richiesta dati alla centrale se abilitato
            if (!ClsApplication.LIVE_CHECK && !FirstOpeningSystemCheck)
                return;

            //Eseguo la richiesta dati alla centrale se ho il codice
            if (CheckConnectionEnable)
            {
                //Controlla se il codice utente è settato
                if (ClsApplication.TipoConnessione.CodiceUtente == null)
                    return;
                // An empty code is skipped as well as a null one.
                if (ClsApplication.TipoConnessione.CodiceUtente == "")
                    return;
                // Codes must be 4 to 8 characters: "123" or "123456789" skip the read, "1234"
                // passes.
                if (ClsApplication.TipoConnessione.CodiceUtente.Length < 4 || ClsApplication.TipoConnessione.CodiceUtente.Length > 8)
                    return;

                //controlla se è attiva una connessione TCP_IP o Cloud
                if ((ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.TCP_IP)
                    || (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD))
                {
                    // Cleared so later ticks obey LIVE_CHECK. The timer is disabled before the
                    // read is queued so no second read can overlap; the reply or error handler
                    // enables it again.
                    FirstOpeningSystemCheck = false;

                    //modo veloce di inviare un comando, senza passare dalla coda
                    //disabilita il timer
                    TmrCheckConnection.Enabled = false;

                    //sopprime le segnalazioni di errori
                    SuppressWarnings = true;

                    //legge i dati dalla centrale
                    ClsApplication.Centrale.AddCommand(0x01, null);
                }
            }
        }

        //-----------Events Centrale--------
        //Errore centrale
        private void Centrale_ErrorEvent(object sender, EventArgs e)
        {
            // Any exception inside, including a failed cast of e, is swallowed, so a malformed
            // event never reaches the caller.
            try
            {
                // First marshalled step: close the progress and set the short three-minute wait
                // before the next read attempt.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    ClsApplication.HideProgress();

                    //imposta un tempo di attesa prima di nuovo tentativo
                    TmrCheckConnection.Interval = POLLING_WAIT_SHORT;
                });

                // e must be ErrorArgs; the Err code selects the message and display time below.
                ErrorArgs EventArgs = (ErrorArgs)e;
                // Messages show for 5 by default; only a wrong code uses 8.
                float msgTime = 5f;
                string errString = "";

                // An Err value not listed leaves errString empty, so the label and any popup are
                // blank.
                switch (EventArgs.Err)
                {
                    case TypeError.TimeoutConnection: errString = "Timeout di connessione"; break;
                    case TypeError.HostUnreachable: errString = "Connessione non riuscita"; break;
                    // A wrong code also sets the long interval, overriding the short wait set
                    // above since it runs afterwards.
                    case TypeError.CodeError: errString = "Codice errato"; msgTime = 8f;
                        //allunga il tempo di polling per evitare bannati
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            TmrCheckConnection.Interval = POLLING_WAIT_30MIN;
                        });
                        break;
                    case TypeError.TimeoutData: errString = "Timeout ricezione dati"; break;
                    case TypeError.SocketGenericException: errString = "Errore di connessione"; break;
                    case TypeError.CodeNotAllowed: errString = "Codice non abilitato"; break;
                    case TypeError.ConnectionNakNoRegister: errString = "Centrale non registrata al ZENLELIX Cloud"; break;
                    case TypeError.ConnectionNakPasswordError: errString = "Password di connessione errata"; break;
                    case TypeError.ConnectionNakSystemNotFound: errString = "Centrale non connessa al ZENLELIX Cloud"; break;
                    case TypeError.ConnectionNakOutOfTime: errString = "Centrale scaduta sul ZENLELIX Cloud"; break;
                    case TypeError.ConnectionNakSystemBusy: errString = "Centrale occupata"; break;
                    case TypeError.KeyError: errString = "Errore chiavi di cifratura"; break;
                    case TypeError.ConnectionRefused: errString = "Connessione rifiutata"; break;
                    case TypeError.CommandError: errString = "Errore esecuzione comando"; break;
                    case TypeError.GenericException: errString = "Errore generico"; break;
                }


                // Second marshalled step: popup only outside silent background reads, then pod
                // error handling and the status label in the danger colour.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    //segnala solo se non sono in modalità silente
                    if (SuppressWarnings == false)
                        ClsApplication.ShowTimedError(errString, msgTime, false);

                    //raccoglie eventuali pod connessi via usb
                    RsDeviceController.HandleError();

                    //testo radio
                    LbStatoConnessione.Content = errString;
                    LbStatoConnessione.Background = (Brush)this.FindResource("DangerBrush");
                });
                // Reset after the dispatcher call returns, so the next error shows a popup unless
                // a new background read sets it again.
                SuppressWarnings = false;

                // The timer is re-enabled whatever the connection type; its ticks still do nothing
                // unless CheckConnectionEnable and the type checks allow a read.
                TmrCheckConnection.Enabled = true;
            }
            catch (Exception)
            {

            }
        }

        //Aggiorna dati centrale
        private void Centrale_SystemDataRequestEvent(object sender, EventArgs e)
        {

            // The whole handler is guarded; exceptions are swallowed so a failed UI refresh does
            // not stop the reply path.
            try
            {
                //resetta il flag
                SuppressWarnings = false;

                // All UI work, including the menu refresh, runs in one synchronous dispatcher
                // call.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    // The reply may change device data, so menu visibility is recomputed first.
                    AggiornaAbilitazioniMenu();
                    //aggiorna il polling time in caso di errore precedente
                    TmrCheckConnection.Interval = POLLING_TIME;

                    //chiudo testo radio
                    LbStatoConnessione.Content = "Connesso";
                    LbStatoConnessione.Background = (Brush)this.FindResource("SuccessBrush");

                    // Only the general page's live panel view is refreshed, and only when that
                    // page is open; the test form is refreshed if visible.
                    AggiornaUIGeneral();
                    AggiornaFinestraTest();
                });

                // Polling resumes after a good reply, with the interval already back at
                // POLLING_TIME.
                TmrCheckConnection.Enabled = true;
            }
            catch (Exception)
            {

            }
        }

        //Richiesta invio orologio
        private void Centrale_ClockRequestEvent(object sender, EventArgs e)
        {
            // The normal interval replaces any error wait, and the status shows connected.
            Application.Current.Dispatcher.Invoke(delegate
            {
                TmrCheckConnection.Interval = POLLING_TIME;

                //chiudo testo radio
                LbStatoConnessione.Content = "Connesso";
                LbStatoConnessione.Background = (Brush)this.FindResource("SuccessBrush");
            });

            // Enabling the timer is done outside the dispatcher call, from the event's own thread.
            TmrCheckConnection.Enabled = true;
        }

        //Richiesta invio programmazione
        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // The menu is refreshed and the progress closed first, since the received programming
            // may have changed the device type.
            Application.Current.Dispatcher.Invoke(delegate
            {
                AggiornaAbilitazioniMenu();
                ClsApplication.HideProgress();
            });

            // A second dispatcher call sets the command label, connection label and a timed
            // confirmation.
            Application.Current.Dispatcher.Invoke(delegate
            {
                //aggiorna il polling time in caso di errore precedente
                TmrCheckConnection.Interval = POLLING_TIME;

                LbStatoComando.Content = "Programmazione ricevuta";
                LbStatoComando.Background = (Brush)this.FindResource("SuccessBrush");

                //chiudo testo radio
                LbStatoConnessione.Content = "Connesso";
                LbStatoConnessione.Background = (Brush)this.FindResource("SuccessBrush");
                ClsApplication.ShowTimedCheck(1.5f);
            });

            // Automatic polling may resume after a received programming.
            CheckConnectionEnable = true;

            // The open page reloads from the model, which now holds the received programming.
            AggiornaUISelezionata();
        }

        //Richiesta invio programmazione
        private void Centrale_ProgrammingCommandEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                // After the first successful send the flag is true, so later uploads in
                // MnScriviProgrammazione_Click and Centrale_CryptoSynchroWriteEvent use command
                // 0x46 instead of 0x03.
                if (ClsApplication.SendProgrammingNoRestart == false)
                {
                    ClsApplication.SendProgrammingNoRestart = true;
                }
                // The progress is closed inside the same dispatcher call that updates labels and
                // interval.
                ClsApplication.HideProgress();

                //aggiorna il polling time in caso di errore precedente
                TmrCheckConnection.Interval = POLLING_TIME;

                // "Programmazione inviata" marks a completed send on the command label.
                LbStatoComando.Content = "Programmazione inviata";
                LbStatoComando.Background = (Brush)this.FindResource("SuccessBrush");

                //chiudo testo radio
                LbStatoConnessione.Content = "Connesso";
                LbStatoConnessione.Background = (Brush)this.FindResource("SuccessBrush");

                ClsApplication.ShowTimedCheck(1.5f);
            });

            //Azzera la programmazione crittografica
            for (int i = 0; i < 32; i++)
            {
                // The 32 crypto entries are reset after an upload, so pending resyncs are not sent
                // again with the next upload.
                ClsApplication.Centrale.cryptoSynchro[i].newSynchro = false;
                ClsApplication.Centrale.cryptoSynchro[i].SynchroWord = 0;
            }

            // Automatic polling may resume after the upload.
            CheckConnectionEnable = true;
        }

        //Richiesta re invio programmazione
        private void Centrale_CryptoSynchroWriteEvent(object sender, EventArgs e)
        {
            // Second step of a two-step upload: the resync write just finished, so the programming
            // itself is queued now.
            if (SendProgramming == true)
            {
                SendProgramming = false;
                if (ClsApplication.SendProgrammingNoRestart == false)
                {
                    // First-time upload path: the timestamp starts the 30-second block on network
                    // reads.
                    InvioProgrammazioneTimeStamp = DateTime.Now;
                    ClsApplication.ShowProgress("Upload programmazione", "0%");
                    ClsApplication.Centrale.AddCommand(0x03, null);
                }
                else
                {
                    // Upload with 0x46 clears the timestamp, so reads are not blocked afterwards.
                    InvioProgrammazioneTimeStamp = DateTime.MinValue;
                    ClsApplication.ShowProgress("Upload programmazione", "0%");
                    ClsApplication.Centrale.AddCommand(0x46, null);
                }
            }
            else
                Application.Current.Dispatcher.Invoke(delegate
                {
                    // Without a pending upload, as after MnResetCrypto_Click, the resync write
                    // just closes the progress and shows a confirmation.
                    ClsApplication.HideProgress();
                    ClsApplication.ShowTimedCheck(1.0f);
                });
        }

        //Richiesta apertura centrale dopo ricerca periferiche
        private void Centrale_PeripheralSearchEvent(object sender, EventArgs e)
        {
            //Aspetta 10 secondi prima di far ripartire la centrale
            Thread.Sleep(10000);
            // Thread.Sleep blocks the thread raising the event for 10 seconds; then, on the UI
            // thread, the progress closes and a silent read is queued as a timer tick would,
            // refreshing data after the search.
            Application.Current.Dispatcher.Invoke(delegate
            {
                // The timer is disabled and warnings suppressed before queueing, matching the
                // background-read pattern so the read's reply or error re-enables polling.
                ClsApplication.HideProgress();
                ClsApplication.ShowTimedCheck(1.0f);

                //imposta flag silenzioso e disabilita timer
                TmrCheckConnection.Enabled = false;
                SuppressWarnings = true;
                //legge i dati dalla centrale
                ClsApplication.Centrale.AddCommand(0x01, null);
            });
        }

        //-----------Eventi USBPod---------

        //Evento errore comunicazione
        private void UsbPod_UsbPodError(object sender, EventArgs e)
        {
            // Exceptions from the dispatcher call are swallowed.
            try
            {
                //Chiude aperture finestre se errore è diverso da check
                Application.Current.Dispatcher.Invoke(delegate
                {
                    // Only with no received buffer or a non-zero error byte does it close the
                    // progress and show the error label; other error events change nothing here.
                    if (ClsApplication.Centrale.usbPod.UsbPodData.BufferReceived == null || ClsApplication.Centrale.usbPod.UsbPodData.Error != (byte)0)
                    {
                        ClsApplication.HideProgress();

                        LbStatoConnessione.Content = "USBPod Error";
                        LbStatoConnessione.Background = (Brush)this.FindResource("DangerBrush");
                    }
                });
            }
            catch (Exception)
            {

            }
        }

        //Evento rilevato pod connesso
        private void UsbPod_UsbPodConnected(object sender, EventArgs e)
        {
            // Only the command label changes; the connection type is not affected by the pod
            // appearing.
            Application.Current.Dispatcher.Invoke(delegate
            {
                LbStatoComando.Content = "USBPod connesso";
            });
        }

        //Evento rilevato pod disconnessione
        private void UsbPod_UsbPodDisconnected(object sender, EventArgs e)
        {
            // The label reports the pod missing; transfers are not cancelled here.
            Application.Current.Dispatcher.Invoke(delegate
            {
                LbStatoComando.Content = "USBPod non trovato";
            });

        }

        //Evento rilevato progress invio/ricezione
        private void UsbPod_UsbPodProgress(object sender, EventArgs e)
        {
            // The progress value arrives as sender, not as the source object; a null sender is
            // ignored.
            if (sender == null)
                return;

            // Convert.ToSingle accepts any boxed numeric value, and the display truncates it: 99.9
            // shows "99%".
            float progress = Convert.ToSingle(sender);

            Application.Current.Dispatcher.Invoke(delegate
            {
                // Both the progress box and the command label show the same truncated percentage.
                ClsApplication.UpdateProgress("Trasferimento dati UsbPod: " + ((int)progress).ToString() + "%");
                LbStatoComando.Content = "Progress UsbPod: " + ((int)progress).ToString() + "%";
            });
        }

        //Evento header programmazione device
        private void UsbPod_UsbPodHeaderDevice(object sender, EventArgs e)
        {

        }

        //Evento header programmazione uscito
        private void UsbPod_UsbPodHeaderCp(object sender, EventArgs e)
        {
            //importa lheader un pò tarato
            if ((ClsApplication.EnumTipoConnessione)ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.WIRED)
                ClsApplication.Centrale.ParseFileHeaderUsbPod(ref ClsApplication.Centrale.usbPod.UsbPodData.CommunicationHeader, false);
            else
                ClsApplication.Centrale.ParseFileHeaderUsbPod(ref ClsApplication.Centrale.usbPod.UsbPodData.CommunicationHeader, true);

            //aggiorna ui
            Application.Current.Dispatcher.Invoke(delegate
            {
                // The header is parsed from the pod's communication header with false for WIRED
                // and true for any other type, then the menu and open page refresh from it.
                AggiornaAbilitazioniMenu();
                AggiornaUISelezionata();
            });
        }

        //Evento ricezione programmazione cp
        private void UsbPod_UsbPodCompletedCp(object sender, EventArgs e)
        {
            // A transfer fails when command 0xa1 produced no buffer or the error byte is non-zero;
            // a null buffer after another command is not a failure here.
            if (((ClsApplication.Centrale.usbPod.UsbPodData.BufferReceived==null)&&(ClsApplication.Centrale.usbPod.UsbPodData.LastCommand== 0xa1)) || ClsApplication.Centrale.usbPod.UsbPodData.Error != (byte)0)
            {//aggiunta condizione su ultimo comando per evitare di uscire nel caso di ricezione comando errore CRC
                Application.Current.Dispatcher.Invoke(delegate
                {
                    ClsApplication.HideProgress();

                    LbStatoConnessione.Content = "Download error";
                    LbStatoConnessione.Background = (Brush)this.FindResource("DangerBrush");
                });

                return;
            }

            // On success the label returns to "-" in the neutral border colour.
            Application.Current.Dispatcher.Invoke(delegate
            {//aggiorno label ultima comunicazione ai soli casi in cui si avvicina a buon fine
                ClsApplication.HideProgress();

                LbStatoConnessione.Content = "-";
                LbStatoConnessione.Background = (Brush)this.FindResource("BorderBrush");

            });

            // Only a 0xa1 reply carries a programming to extract; other completions only refresh
            // the page.
            if (ClsApplication.Centrale.usbPod.UsbPodData.LastCommand == 0xa1)
            {//uscita nel caso di ricezione comando di programmazione corretta
                //Estrae programmazione
                try
                {                  
                    // Offset starts at 0 and ReadData advances it through the buffer by reference.
                    int Offset = 0;
                    ClsApplication.Centrale.prog.ReadData(ClsApplication.Centrale.usbPod.UsbPodData.BufferReceived, ref Offset);
                    //Legge dati radio
                    ClsApplication.Centrale.prog.PrgWlinkDetectors = ClsApplication.Centrale.usbPod.UsbPodData.WlinkDetectorProg;
                    // Radio detector programming, state, working hours and battery data are copied
                    // from the pod as whole values.
                    ClsApplication.Centrale.prog.StateWlinkDetectors = ClsApplication.Centrale.usbPod.UsbPodData.WlinkDetectorState;
                    ClsApplication.Centrale.prog.WorkinghoursWlinkDetectors = ClsApplication.Centrale.usbPod.UsbPodData.WlinkDetectorWorkingHours;
                    ClsApplication.Centrale.prog.BatteryStateWlinkDetectors = ClsApplication.Centrale.usbPod.UsbPodData.WlinkDetectorLowBatteries;
                    // Terminal index is positional, so list order must match terminal numbers.
                    int index = 0;
                    // A 128-byte buffer is stored as a Vision terminal and any other length as
                    // Starlight; this list is not null-checked here, unlike the wired handler.
                    foreach (byte[] prg in ClsApplication.Centrale.usbPod.UsbPodData.TerminalProgr)
                    {
                        //controllo tipologia terminale
                        if (prg.Length == 128)
                            ClsApplication.Centrale.prog.SetVisionProgramming(index, prg);
                        else
                            ClsApplication.Centrale.prog.SetStarlightProgramming(index, prg);
                        index++;
                    }
                    index = 0;
                    // A 32-byte siren buffer uses the standard layout and any other length the ID
                    // variant.
                    foreach (byte[] prg in ClsApplication.Centrale.usbPod.UsbPodData.SirenProgr)
                    {
                        //controllo tipologia sirena
                        if (prg.Length == 32)
                            ClsApplication.Centrale.prog.SetSirenProgramming(index, prg);
                        else
                            ClsApplication.Centrale.prog.SetSirenProgrammingID(index, prg);

                        index++;
                    }

                    // The confirmation shows only when every step above succeeded.
                    ClsApplication.ShowTimedCheck(1.5f);
                }
                catch(Exception ex)
                {
                    // Failures are logged, not shown; the progress is already closed.
                    ClsApplication.SaveLogsFile("Programmazione radio", "UsbPod_UsbPodCompletedCP", "-", ex.Message);
                }
            }

            // The open page reloads even after an extraction failure, showing whatever part was
            // applied.
            AggiornaUISelezionata();
        }

        // Evento ricezione programmmazione device
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {

        }

        // Evento ricezione programmmazione terminati da connessione USB
        private void UsbPod_UsbPodWiredProgrammingRead(object sender, EventArgs e)
        {
            //verifica se ha dati di programmazione
            if (ClsApplication.Centrale.usbPod.UsbPodData.Prog != null)
            {
                //Chiude aperture finestre e ripristina visualizzazioni
                Application.Current.Dispatcher.Invoke(delegate
                {
                    // Nothing happens when Prog is null, so the progress box stays open.
                    ClsApplication.HideProgress();
                    //testo radio
                    LbStatoConnessione.Content = "-";
                    LbStatoConnessione.Background = (Brush)this.FindResource("BorderBrush");
                });

                // Estrae programmazione
                try
                {
                    int Offset = 0;
                    // ReadData parses the wired programming starting at offset 0, advanced by
                    // reference.
                    ClsApplication.Centrale.prog.ReadData(ClsApplication.Centrale.usbPod.UsbPodData.Prog, ref Offset);
                    //Legge dati radio
                    ClsApplication.Centrale.prog.PrgWlinkDetectors = ClsApplication.Centrale.usbPod.UsbPodData.WlinkDetectorProg;
                    ClsApplication.Centrale.prog.StateWlinkDetectors = ClsApplication.Centrale.usbPod.UsbPodData.WlinkDetectorState;
                    ClsApplication.Centrale.prog.WorkinghoursWlinkDetectors = ClsApplication.Centrale.usbPod.UsbPodData.WlinkDetectorWorkingHours;
                    ClsApplication.Centrale.prog.BatteryStateWlinkDetectors = ClsApplication.Centrale.usbPod.UsbPodData.WlinkDetectorLowBatteries;
                    int index = 0;
                    // Terminal and siren lists are null-checked here, so a wired read without them
                    // still applies the main programming.
                    if (ClsApplication.Centrale.usbPod.UsbPodData.TerminalProgr != null)
                    {
                        foreach (byte[] prg in ClsApplication.Centrale.usbPod.UsbPodData.TerminalProgr)
                        {
                            //controllo tipologia terminale
                            if (prg.Length == 128)
                                ClsApplication.Centrale.prog.SetVisionProgramming(index, prg);
                            else
                                ClsApplication.Centrale.prog.SetStarlightProgramming(index, prg);
                            index++;
                        }
                    }
                    index = 0;
                    // Sirens use the same 32-byte versus other-length choice as the radio path.
                    if (ClsApplication.Centrale.usbPod.UsbPodData.SirenProgr != null)
                    {
                        foreach (byte[] prg in ClsApplication.Centrale.usbPod.UsbPodData.SirenProgr)
                        {
                            //controllo tipologia sirena
                            if (prg.Length == 32)
                                ClsApplication.Centrale.prog.SetSirenProgramming(index, prg);
                            else
                                ClsApplication.Centrale.prog.SetSirenProgrammingID(index, prg);
                            index++;
                        }
                    }
                    ClsApplication.ShowTimedCheck(1.5f);
                }
                catch (Exception ex)
                {
                    // The log label names the radio handler although this is the wired path.
                    ClsApplication.SaveLogsFile("Programmazione radio", "UsbPod_UsbPodCompletedCP", "-", ex.Message);
                }

                // Reload happens only when Prog was present.
                AggiornaUISelezionata();
            }
        }

        /// <summary>
        /// Second step of a wired read: MnLeggiProgrammazione_Click sent the code, and a success
        /// starts reading the programming.
        /// </summary>
        private void UsbPod_UsbPodWiredCodice(object sender, EventArgs e)
        {
            if (ClsApplication.Centrale.usbPod.UsbPodData.CodeRequestSuccess)
            {
                // The read is started straight from this event handler, on its thread, with no
                // dispatcher call.
                ClsApplication.Centrale.usbPod.LetturaProgrammazioneWired();
            }
            else
            {
                //comunica codice errato
                Application.Current.Dispatcher.Invoke(
                delegate
                {
                    // A rejected code shows a message and stops; nothing is retried.
                    ClsApplication.ShowMessage("Codice errato", false);
                });
            }
        }

        //-----------Utility-----------
        //Aggiorna abilitazioni menu
        private void AggiornaAbilitazioniMenu()
        {
            // The whole update runs on the dispatcher, so callers on any thread can use it.
            Application.Current.Dispatcher.Invoke(delegate
            {
                // Ids 121, 123 and 149 hide the terminal, siren, Iplus and display entries and
                // disable the Rs sensor menu; 123 includes .gte files whose header id 2 was
                // rewritten.
                if ((ClsApplication.Centrale.head.IdDispositivo == 121) || (ClsApplication.Centrale.head.IdDispositivo == 123)|| (ClsApplication.Centrale.head.IdDispositivo == 149))//gate o promax o siriusiot
                {
                    SdMenu_Terminali.Visibility = Visibility.Collapsed;
                    SdMenu_Sirene.Visibility = Visibility.Collapsed;
                    SdMenu_Iplus.Visibility = Visibility.Collapsed;
                    SdMenu_Display.Visibility = Visibility.Collapsed;
                    MnSensoriRs.IsEnabled = false;
                }
                else
                {
                    // Other devices show terminals, sirens and Iplus; the display entry depends on
                    // HaAltoparlanteInterno.
                    SdMenu_Terminali.Visibility = Visibility.Visible;
                    SdMenu_Sirene.Visibility = Visibility.Visible;
                    SdMenu_Iplus.Visibility = Visibility.Visible;
                    
                    //Abilita il Display solo se c'è il modulo altoparlante interno
                    if (ClsApplication.Centrale.HaAltoparlanteInterno)
                        SdMenu_Display.Visibility = Visibility.Visible;
                    else
                        SdMenu_Display.Visibility = Visibility.Collapsed;

                    // The Rs sensor search is available only outside the 121/123/149 group.
                    MnSensoriRs.IsEnabled = true;
                }
            });
        }

        private void SideMenu_SelectionChanged(object sender, HandyControl.Data.FunctionEventArgs<object> e)
        {

        }

        /// <summary>
        /// Every side-menu handler follows this pattern: validate the page shown, keep it when
        /// invalid, else build a new instance and swap it in.
        /// </summary>
        private void SdMenu_Generale_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                // The old page stays displayed; the event is left unhandled.
                e.Handled = false;
                return;
            }

            CtlPrgGenerale ctlP = new CtlPrgGenerale();
            // The general page is the only one whose CentraleCambiata event refreshes the menu.
            ctlP.CentraleCambiata += General_CentraleCambiata; //uso una volta alla prima apertura
            MostraCtlProgrammazione(ctlP);
        }

        //Cambio dispositivo generale
        private void General_CentraleCambiata(object sender, EventArgs e)
        {
            //In caso di variazione impostazioni dispositivo aggiorna i parametri visibili
            AggiornaAbilitazioniMenu();
        }

        /// <summary>
        /// Lines page: validated by CheckDatiCorretti and reloaded by AggiornaUISelezionata.
        /// </summary>
        private void SdMenu_Linee_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgLinee ctlP = new CtlPrgLinee();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Channels page: CheckDatiCorretti returns true for it without asking it, so leaving it is
        /// never blocked.
        /// </summary>
        private void SdMenu_Canali_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgCanali ctlP = new CtlPrgCanali();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Network page: validated on leaving and reloaded after new data.
        /// </summary>
        private void SdMenu_Rete_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgRete ctlP = new CtlPrgRete();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Outputs page has no entry in CheckDatiCorretti, so leaving it or saving is never blocked
        /// by its data.
        /// </summary>
        private void SdMenu_Uscite_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgUscite ctlP = new CtlPrgUscite();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Users page is also absent from CheckDatiCorretti, but is reloaded after new data.
        /// </summary>
        private void SdMenu_Codici_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgUtenti ctlP = new CtlPrgUtenti();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Groups page: validated and reloaded.
        /// </summary>
        private void SdMenu_Gruppi_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgGruppi ctlP = new CtlPrgGruppi();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Radio page: validated and reloaded.
        /// </summary>
        private void SdMenu_Radio_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgWlink ctlP = new CtlPrgWlink();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Communicator page is validated but not reloaded by AggiornaUISelezionata, so received
        /// data appears after reopening it.
        /// </summary>
        private void SdMenu_Comunicatore_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgComunicatore ctlP = new CtlPrgComunicatore();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Terminals page is neither validated nor reloaded; its menu entry is hidden for ids 121,
        /// 123 and 149.
        /// </summary>
        private void SdMenu_Terminali_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgTerminali ctlP = new CtlPrgTerminali();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Sirens page is neither validated nor reloaded; hidden like terminals for the same ids.
        /// </summary>
        private void SdMenu_Sirene_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgSirene ctlP = new CtlPrgSirene();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Power supply page: validated and reloaded.
        /// </summary>
        private void SdMenu_Alimentazioni_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgAlimentazioni ctlP = new CtlPrgAlimentazioni();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Miscellaneous page: validated and reloaded.
        /// </summary>
        private void SdMenu_Varie_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgVarie ctlP = new CtlPrgVarie();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Timers page: validated and reloaded.
        /// </summary>
        private void SdMenu_Timers_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgTimer ctlP = new CtlPrgTimer();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Radio remote page is neither validated nor reloaded.
        /// </summary>
        private void SdMenu_RemWlink_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgWlinkRem ctlP = new CtlPrgWlinkRem();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Radio siren page is not validated but is reloaded after new data.
        /// </summary>
        private void SdMenu_SireneWlink_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgSireneWlink ctlP = new CtlPrgSireneWlink();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Radio terminal page is neither validated nor reloaded.
        /// </summary>
        private void SdMenu_TerminaliWlink_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgTerminaliWlink ctlP = new CtlPrgTerminaliWlink();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Iplus page: validated and reloaded; hidden for ids 121, 123 and 149.
        /// </summary>
        private void SdMenu_Iplus_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgIplus ctlP = new CtlPrgIplus();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Forwarding paths page is not validated but is reloaded.
        /// </summary>
        private void SdMenu_WlinkPath_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgPercorsiInoltro ctlP = new CtlPrgPercorsiInoltro();
            MostraCtlProgrammazione(ctlP);
        }

        /// <summary>
        /// Display page: validated and reloaded; shown only with the internal speaker module.
        /// </summary>
        private void SdMenu_Display_Selected(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
            {
                e.Handled = false;
                return;
            }

            CtlPrgVarieDisplay ctlP = new CtlPrgVarieDisplay();
            MostraCtlProgrammazione(ctlP);
        }

        //controllo dati della programmazione aperta uscendo dalla modifica se errori
        private Boolean CheckDatiCorretti()
        {
            //Guarda quale Control è aperto in questo momento
            UIElement Ctl = (UIElement)PnlContainer.Children[0];

            // Requires at least one child in PnlContainer; Children[0] on an empty panel throws.
            // Types are matched exactly, so subclasses fall to the default.
            Type Tipo = Ctl.GetType();

            // Each listed page answers through its own DatiCorretti; the channels page is accepted
            // without asking.
            if (Tipo == typeof(CtlPrgGenerale)) return ((CtlPrgGenerale)Ctl).DatiCorretti();
            if (Tipo == typeof(CtlPrgRete)) return ((CtlPrgRete)Ctl).DatiCorretti();
            if (Tipo == typeof(CtlPrgCanali)) return true;
            if (Tipo == typeof(CtlPrgLinee)) return ((CtlPrgLinee)Ctl).DatiCorretti();
            if (Tipo == typeof(CtlPrgGruppi)) return ((CtlPrgGruppi)Ctl).DatiCorretti(); 
            if (Tipo == typeof(CtlPrgWlink)) return ((CtlPrgWlink)Ctl).DatiCorretti();
            if (Tipo == typeof(CtlPrgComunicatore)) return ((CtlPrgComunicatore)Ctl).DatiCorretti();
            if (Tipo == typeof(CtlPrgAlimentazioni)) return ((CtlPrgAlimentazioni)Ctl).DatiCorretti();
            if (Tipo == typeof(CtlPrgVarie)) return ((CtlPrgVarie)Ctl).DatiCorretti();
            if (Tipo == typeof(CtlPrgTimer)) return ((CtlPrgTimer)Ctl).DatiCorretti();
            if (Tipo == typeof(CtlPrgIplus)) return ((CtlPrgIplus)Ctl).DatiCorretti();
            if (Tipo == typeof(CtlPrgVarieDisplay)) return ((CtlPrgVarieDisplay)Ctl).DatiCorretti();

            // Any other page, including the first-connection view and the wizard, counts as valid.
            return true;
        }

        //Richiede l'aggiornamento dei dati della UI
        private void AggiornaUISelezionata()
        {
            // Runs on the dispatcher so model-event handlers on other threads can call it.
            Application.Current.Dispatcher.Invoke(delegate
            {
                //Guarda quale Control è aperto in questo momento
                UIElement Ctl = (UIElement)PnlContainer.Children[0];

                Type Tipo = Ctl.GetType();

                // The first matching type reloads and returns; pages not listed are left
                // unchanged.
                if (Tipo == typeof(CtlPrgRete)) { ((CtlPrgRete)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgCanali)) { ((CtlPrgCanali)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgGenerale)) { ((CtlPrgGenerale)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgLinee)) { ((CtlPrgLinee)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgUtenti)) { ((CtlPrgUtenti)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgUscite)) { ((CtlPrgUscite)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgGruppi)) { ((CtlPrgGruppi)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgWlink)) { ((CtlPrgWlink)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgAlimentazioni)) { ((CtlPrgAlimentazioni)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgVarie)) { ((CtlPrgVarie)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgTimer)) { ((CtlPrgTimer)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgSireneWlink)) { ((CtlPrgSireneWlink)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgIplus)) { ((CtlPrgIplus)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgPercorsiInoltro)) { ((CtlPrgPercorsiInoltro)Ctl).ReloadData(); return; }
                if (Tipo == typeof(CtlPrgVarieDisplay)) { ((CtlPrgVarieDisplay)Ctl).ReloadData(); return; }
            });
        }

        //Richiede l'aggiornamento dei dati della UI
        private void AggiornaUIGeneral()
        {
            // Reads Children[0] without the dispatcher, so it must be called on the UI thread, as
            // in Centrale_SystemDataRequestEvent.
            UIElement Ctl = (UIElement)PnlContainer.Children[0];

            // Only the general page has a live panel view to refresh.
            if (Ctl.GetType() == typeof(CtlPrgGenerale))
                ((CtlPrgGenerale)Ctl).ReloadVistaCentrale();
        }

        private void AggiornaFinestraTest()
        {
            // FormTest is null until the first test run and keeps its last instance after closing.
            if (FormTest == null)
                return;

            // A closed form has IsVisible false, so only the open test form is refreshed.
            if (FormTest.IsVisible == false)
                return;

            // Called from the system-data handler, so the test form follows each read reply.
            FormTest.AggiornaViewPrincipale();
        }
 
        #region Menu Hamburger

        //trova le centrali sulla rete
        private void MnTrovaCentrali_Click(object sender, RoutedEventArgs e)
        {
            // Exchanges data with ZenlelixScanner.exe through files in the documents folder. The old
            // SystemAddress.zenlelix is deleted so that its reappearance means a fresh result.
            // ScannerFromProgramming.zenlelix is written with "0" before launch, and a 100 ms timer
            // waits for the result file.
            try
            {
                // Any previous scan timer is disposed so only one scan waits for the result file.
                TmrCheckScanner?.Dispose();
                //cancella il file vecchio

                if (File.Exists(Path.Combine(ClsApplication.ApplicationDocFilePath, "SystemAddress.zenlelix")))
                    File.Delete(Path.Combine(ClsApplication.ApplicationDocFilePath, "SystemAddress.zenlelix"));

                // The request file is written before the scanner starts, so it exists when the
                // scanner runs.
                File.WriteAllText(Path.Combine(ClsApplication.ApplicationDocFilePath, "ScannerFromProgramming.zenlelix"),"0");

                Process process = new Process();
                //avvia lo scanner
                process.StartInfo.FileName = "ZenlelixScanner.exe";
                // The scanner is looked up in the working directory; a start failure is logged by
                // the catch below.
                process.Start();
                // The process is kept so the timer can tell when the scanner has exited.
                PrcScanner = process;

                //attende la creazione del file e poi aggiorna i dati
                TmrCheckScanner = new System.Timers.Timer(100);
                // The timer is kept in a field and replaced on each click; the handler releases it
                // once the file appears or the scanner has exited, and until then it fires every
                // 100 ms.
                TmrCheckScanner.Elapsed += TmrCheckScanner_Elapsed;
                // The timer starts only after the handler is attached and the process is running.
                TmrCheckScanner.Enabled = true;
            }
            catch(Exception ex)
            {
                ClsApplication.SaveLogsFile("MainWindow", "MntrovaCentrali_Click", "-", ex.Message);
            }
        }

        //attende il file indirizzamento dallo scanner
        private void TmrCheckScanner_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (sender == null)
                return;

            try
            {
                // HasExited is read before checking the file, so a scanner that writes the file
                // and then exits is still seen as done with its file, not as exited without one.
                bool scannerTerminato = PrcScanner.HasExited;
                if (File.Exists(Path.Combine(ClsApplication.ApplicationDocFilePath, "SystemAddress.zenlelix")))
                {
                    // The local variable shadows the field and is the sender, disabled first so no
                    // further tick reads the same file.
                    System.Timers.Timer TmrCheckScanner = (System.Timers.Timer)sender;
                    TmrCheckScanner.Enabled = false;
                    // Line index 1 is the host and index 2 the port; a file with fewer lines or a
                    // port over 65535 throws, caught and logged below.
                    string[] Addressing = File.ReadAllLines(Path.Combine(ClsApplication.ApplicationDocFilePath, "SystemAddress.zenlelix"));
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        // Only the in-memory connection changes; the model uses it after
                        // ImpostaConnessione runs again, as from the connection settings dialog.
                        ClsApplication.TipoConnessione.Hostname = Addressing[1];
                        ClsApplication.TipoConnessione.Port = Convert.ToUInt16(Addressing[2]);
                    });

                    // The handler is detached and the timer disposed once the file has been read.
                    TmrCheckScanner.Elapsed -= TmrCheckScanner_Elapsed;
                    TmrCheckScanner.Dispose();
                }
                else if (scannerTerminato)
                    ((System.Timers.Timer)sender).Dispose();
            }
            catch (Exception ex)
            {
                // Errors are logged and the timer is left as it was.
                ClsApplication.SaveLogsFile("MainWindow", "TmrCheckScanner_Elapsed", "-", ex.Message);
            }
        }

        //Menu Nuova Programmazione
        private void MnNuovo_Click(object sender, RoutedEventArgs e)
        {
            // Resets the model to the default template for the current device family: default.gte
            // for GATE, default.imx otherwise, both from the working directory. srcBuffer is left
            // unchanged.
            byte[] Buff;

            //Se programmazione GATE scarico programmazione
            if (ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) == ClsApplication.EnumTipoDevice.GATE)
            {
                //Apre il Buffer GATE
                if (!File.Exists("default.gte"))
                    return;
                // A missing template makes the method return silently, leaving the model
                // unchanged.
                Buff = File.ReadAllBytes("default.gte");
            }
            else
            {
                //Apre il Buffer IMX
                if (!File.Exists("default.imx"))
                    return;
                // default.imx is used for every device type other than GATE.
                Buff = File.ReadAllBytes("default.imx");
            }

            //Importa il buffer
            ClsApplication.Centrale.ReadProgrammingFromFile(Buff);
            // La nuova programmazione non ha ancora un file: il prossimo Salva chiede il nome.
            ClsApplication.ApplicationFile = "";
            // The title shows empty brackets for a programming with no file.
            this.Title = "Omnia " + Assembly.GetEntryAssembly().GetName().Version.ToString() + " []";

            //Aggiorna UI
            AggiornaUISelezionata();
        }

        //Download dei dati dalla centrale
        private void ProgrammazioneDownload_Click(object sender, RoutedEventArgs e)
        {
            // Forwards with the menu item as sender, so toolbar and menu follow the same path.
            MnLeggiProgrammazione_Click(MnLeggiProgrammazione, e);
        }

        //Upload dei dati sulla centrale
        private void ProgrammazioneUpload_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to the upload menu handler with its menu item as sender.
            MnScriviProgrammazione_Click(MnScriviProgrammazione, e);
        }

        //Menu Periferiche: Download Programmazione
        private void MnLeggiProgrammazione_Click(object sender, RoutedEventArgs e)
        {
            //disabilita la connessione automatica
            CheckConnectionEnable = false;

            //Controlla se è impostata una connessione
            if (ClsApplication.TipoConnessione.Set == true)
            {
                // Polling is disabled even if no connection is Set or the read is refused; the
                // programming handlers set it again. Radio reads start at stream 0 and address the
                // control panel.
                if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK)
                {
                    ClsApplication.ShowProgress("Download programmazione", "0%");
                    //testo radio
                    LbStatoConnessione.Content = "WLINK";
                    LbStatoConnessione.Background = (Brush)this.FindResource("PrimaryBrush");

                    //Lettura programmazione via USBpod
                    ClsApplication.Centrale.usbPod.numTxStream = 0;

                    // Read request uses the radio system id from the connection settings; progress
                    // and completion arrive through the pod events.
                    ClsApplication.Centrale.usbPod.LetturaProgrammazioneWlink(ClsApplication.TipoConnessione.IdSistemaWlink
                        , ClsUsbPod.UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, ClsUsbPod.UsbPodDeviceType.CENTRAL_UNIT);
                }
                else //Cloud o Ip
                    if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.TCP_IP ||
                        ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD)
                {
                    //se il tempo di invio programmazione è inferiore a 30 ritorna
                    if (InvioProgrammazioneTimeStamp != DateTime.MinValue)
                    {
                        // The 30-second block: an upload 12 seconds ago gives delta 12 and sec =
                        // 18, so the message says to retry in 18 seconds.
                        TimeSpan delta = DateTime.Now - InvioProgrammazioneTimeStamp;
                        if (delta.TotalSeconds < 30)
                        {
                            int sec = (int)(30 - delta.TotalSeconds);
                            ClsApplication.ShowTimedError("La scheda di rete della centrale si sta riavviando, riprovare in " + sec.ToString() + " secondi", 8, true);
                            return;
                        }
                    }
                    //reset timestamp
                    InvioProgrammazioneTimeStamp = DateTime.MinValue;

                    // Past the block the timestamp is cleared so further reads are not checked
                    // again.
                    ClsApplication.ShowProgress("Download programmazione", "0%");

                    //Lettura programmazione via ETH o CLOUD
                    byte[] Buff = { 0x01 };
                    // Network read: command 0x02 with a one-byte payload of 0x01; the reply raises
                    // ProgrammingRequestEvent.
                    ClsApplication.Centrale.AddCommand(0x02, Buff);
                }
                else //WiredUsbPOD
                    if ((ClsApplication.EnumTipoConnessione)ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.WIRED)
                {
                    //invia il codice per abilitare la lettura
                    ClsApplication.Centrale.usbPod.InviaCodice(ClsApplication.TipoConnessione.CodiceUtente);
                }
            }
        }

        //Menu Perferiche: Upload Programmazione
        private void MnScriviProgrammazione_Click(object sender, RoutedEventArgs e)
        {
            //Controlla dati corretti
            if (CheckDatiCorretti() == false)
                return;

            //disabilita la connessione automatica
            CheckConnectionEnable = false;

            //Controlla se è impostata una connessione
            if (ClsApplication.TipoConnessione.Set == true)
            {
                // Radio upload: ParseProgrammingToUSBPod fills the pod's terminal and siren lists
                // before ScritturaProgrammazioneWlink sends prog.GetData().
                if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK)
                {
                    ClsApplication.ShowProgress("Upload programmazione", "0%");
                    //testo radio
                    LbStatoConnessione.Content = "WLINK";
                    LbStatoConnessione.Background = (Brush)this.FindResource("PrimaryBrush");

                    //Scrittura programmazione via USBpod
                    ParseProgrammingToUSBPod();

                    ClsApplication.Centrale.usbPod.numTxStream = 0;

                    // Write is addressed to the control panel with the configured radio system id.
                    ClsApplication.Centrale.usbPod.ScritturaProgrammazioneWlink(ClsApplication.TipoConnessione.IdSistemaWlink
                        , ClsUsbPod.UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, ClsApplication.Centrale.prog.GetData(), ClsUsbPod.UsbPodDeviceType.CENTRAL_UNIT);
                }
                else //Cloud o Ip
                    if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.TCP_IP ||
                        ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD)
                {
                    //verifica se è stata fatta chiedista di nuova sincronizzazione
                    Boolean NuovaSincro = false;
                    // All 32 crypto entries are scanned; each pending one has its SynchroWord
                    // zeroed before sending.
                    for (int i = 0; i < 32; i++)
                    {
                        if (ClsApplication.Centrale.cryptoSynchro[i].newSynchro == true)
                        {
                            ClsApplication.Centrale.cryptoSynchro[i].SynchroWord = 0; //azzero sincro prima dell'invio programmazione
                            NuovaSincro = true;
                        }
                    }

                    // With pending resyncs only those are sent; SendProgramming makes
                    // Centrale_CryptoSynchroWriteEvent queue the upload afterwards.
                    if (NuovaSincro == true)
                    {
                        //se richiesta nuova sincro invio solo quella, imposto flag che manda la programmazione all'evento scritture terminate
                        SendProgramming = true;
                        ClsApplication.ShowProgress("Invio sincronizzazione CryptoTwin", "");
                        ClsApplication.Centrale.AddCommand(0x35, null);
                    }
                    else
                        if (ClsApplication.SendProgrammingNoRestart == false)
                    {
                        // First upload uses 0x03 and starts the 30-second block on network reads.
                        InvioProgrammazioneTimeStamp = DateTime.Now;
                        ClsApplication.ShowProgress("Upload programmazione", "0%");
                        ClsApplication.Centrale.AddCommand(0x03, null);
                    }
                    else
                        {
                        // Later uploads use 0x46 and leave reads unblocked.
                        InvioProgrammazioneTimeStamp = DateTime.MinValue;
                        ClsApplication.ShowProgress("Upload programmazione", "0%");
                        ClsApplication.Centrale.AddCommand(0x46, null);
                    }
                }
            }
        }

        //Carica parametri programmazione in usb pod
        private void ParseProgrammingToUSBPod()
        {
            // Radio detector programming and state are copied to the pod before the upload.
            ClsApplication.Centrale.usbPod.UsbPodData.WlinkDetectorProg = ClsApplication.Centrale.prog.PrgWlinkDetectors;
            ClsApplication.Centrale.usbPod.UsbPodData.WlinkDetectorState = ClsApplication.Centrale.prog.StateWlinkDetectors;

            // A new terminal list is built on every call, one entry per installed terminal.
            ClsApplication.Centrale.usbPod.UsbPodData.TerminalProgr = new List<object>();
            for (int i = 0; i < ClsApplication.Centrale.head.InstalledTerminals; i++)
            {
                // Bit i selects terminal i: terminal 0 uses mask 1, terminal 3 mask 8. A
                // TerminalTypes bit means Vision, else a TerminalStarlight bit means Starlight,
                // else a one-byte zero placeholder keeps list positions aligned.
                UInt32 TermMask = (UInt32)Math.Pow(2, i);
                byte[] BufferTm = new byte[1] { 0 };
                if ((ClsApplication.Centrale.head.TerminalTypes & TermMask) != 0)
                    BufferTm = ClsApplication.Centrale.prog.GetVisionProgramming(i);
                else if ((ClsApplication.Centrale.head.TerminalStarlight & TermMask) != 0)
                    BufferTm = ClsApplication.Centrale.prog.GetStarlightProgramming(i);
                ClsApplication.Centrale.usbPod.UsbPodData.TerminalProgr.Add(BufferTm);
            }

            // A new siren list is built with one entry per siren in NumSirene.
            ClsApplication.Centrale.usbPod.UsbPodData.SirenProgr = new List<object>();
            for (int i = 0; i < ClsApplication.Centrale.head.NumSirene; i++)
            {
                // The 32-byte array is replaced in both branches: type 0 takes the standard
                // layout, any other type the ID variant.
                byte[] BufferSr = new byte[32];
                    if (ClsApplication.Centrale.head.TipoSirene[i] == 0)
                    BufferSr = ClsApplication.Centrale.prog.GetSirenProgramming(i);
                else
                    BufferSr = ClsApplication.Centrale.prog.GetSirenProgrammingID(i);
                // Sirens are added in index order, matching the receiving handlers' positional
                // index.
                ClsApplication.Centrale.usbPod.UsbPodData.SirenProgr.Add(BufferSr);
            }
        }


        #endregion

        #region Menu Impostazioni

        //Apre Impostazioni
        private void MnSetImpostazioni_Click(object sender, RoutedEventArgs e)
        {
            // Settings are modal; the theme and open page refresh only after the dialog closes.
            FrmSettings frmSet = new FrmSettings();
            frmSet.ShowDialog();

            //Aggiorna impostazioni tema
            ImpostaTema();

            // Reloads the open page in case the theme change affects its content.
            AggiornaUISelezionata();
        }

        //Imposta il tema
        private void ImpostaTema()
        {
            //Aggiorna Resource
            if ((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme == TorvaVo.Cls.ClsApplication.EnumThemeMode.LIGHT)
                HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ApplicationTheme.Light;
            else
                HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ApplicationTheme.Dark;
        }

        #endregion

        //---FUNZIONI APERTURA MENU---------

        //Apre scelta sistema connessione periferiche WLINK - USBPOD
        private void MnProgrammazioneCompleta_Click(object sender, RoutedEventArgs e)
        {
            // Peripheral-library settings are prepared before the dialog is built from the channel
            // list.
            InitConfigPeriferiche();
            // Rs detector events are attached only while the dialog is open and detached after
            // ShowDialog returns.
            InitRsDeviceInterface();

            // The dialog gets one entry per channel built from the model.
            FrmSceltaPeriferica Frm = new FrmSceltaPeriferica(GetListInfoCanale());
            Frm.AggiornamentoDati += FrmP_AggiornamentoDati;
            Frm.ShowDialog();
            // The update handler is detached once the modal dialog closes.
            Frm.AggiornamentoDati -= FrmP_AggiornamentoDati;

            // Detaches the Rs events so they do not fire outside the dialog.
            FreeRsDeviceInterface();
        }

        private void InitConfigPeriferiche()
        {
            // Theme, radio site code, extender limit and Iplus count are copied into the
            // peripheral library's ClsApplication.
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);
            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            // The site code is copied both as PrgWlinkSiteCode and as the library's connection
            // system id.
            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;
            TorvaVo.Cls.ClsApplication.NumIplus = ClsApplication.Centrale.head.NumIplus;
        }

        private List<TorvaVo.Cls.ClsInfoCanale> GetListInfoCanale()
        {
            List<TorvaVo.Cls.ClsInfoCanale> list = new List<TorvaVo.Cls.ClsInfoCanale>();

            // One entry per channel from 0 to MaxCanali − 1, with device type, address, name and
            // radio programming state.
            for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
            {
                TorvaVo.Cls.ClsInfoCanale cnl = new TorvaVo.Cls.ClsInfoCanale();
                cnl.Index = i;
                cnl.DeviceType = ClsApplication.Centrale.prog.PrgCanaleDispositivo[i];
                cnl.Address = ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i];
                cnl.Name = ClsApplication.GetChannelName(i);
                // StateWlinkDetectors is indexed by channel, so it must hold at least MaxCanali
                // entries.
                cnl.ProgrammingState = ClsApplication.Centrale.prog.StateWlinkDetectors[i];
                list.Add(cnl);
            }
            return list;
        }

        private void FrmP_AggiornamentoDati(object sender, EventArgs e)
        {
            // The whole update runs on the dispatcher because the dialog may raise it from another
            // thread.
            Application.Current.Dispatcher.Invoke(delegate
            {
                // sender carries the edited channel; a null one only refreshes the page.
                TorvaVo.Cls.ClsInfoCanale cnl = (TorvaVo.Cls.ClsInfoCanale)sender;
                if (cnl != null)
                {
                    // Device type and address are written back by the channel's Index.
                    ClsApplication.Centrale.prog.PrgCanaleDispositivo[cnl.Index] = cnl.DeviceType;
                    ClsApplication.Centrale.prog.PrgCanaleIndirizzo[cnl.Index] = cnl.Address;
                }

                //aggiorna visualizzazione
                AggiornaUISelezionata();
            });
        }

        //Apre scelta programmazione periferiche WLINK - USBPOD
        private void MnProgrammazioneVariePeriferiche_Click(object sender, RoutedEventArgs e)
        {
            // The dialog shows all peripheral kinds and gets terminal, siren and user code lists.
            TorvaVo.FrmSceltaPerifericaVarie Frm = new TorvaVo.FrmSceltaPerifericaVarie(TorvaVo.FrmSceltaPerifericaVarie.TipoPerifericaScelta.ALL);
            Frm.Terminali = GetListTerminaliWlink();
            Frm.Sirene = GetListSireneWlink();
            Frm.Codici = GetListCodiciUtente();
            // Each confirmed device is written back into the model by FrmV_AggiornamentoDati.
            Frm.AggiornamentoDati += FrmV_AggiornamentoDati;
            Frm.ShowDialog();
        }

        private List<TorvaVo.Cls.ClsInfoPeriferica> GetListCodiciUtente()
        {
            List<TorvaVo.Cls.ClsInfoPeriferica> list = new List<TorvaVo.Cls.ClsInfoPeriferica>();
            // One entry per user code, from 0 to MaxUtenti − 1.
            for (int i = 0; i < ClsApplication.Centrale.MaxUtenti; i++)
            {
                TorvaVo.Cls.ClsInfoPeriferica p = new TorvaVo.Cls.ClsInfoPeriferica();
                p.index = i;
                p.TipoPeriferica = TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.UTENTE_WLINK;
                p.Nome = ClsApplication.GetCodiceName(i);
                // Only the code number is passed; the access level stays in the model.
                p.Codice = ClsApplication.Centrale.prog.PrgCodiceNumero[i];

                list.Add(p);
            }
            return list;
        }

        private List<TorvaVo.Cls.ClsInfoPeriferica> GetListSireneWlink()
        {
            List<TorvaVo.Cls.ClsInfoPeriferica> list = new List<TorvaVo.Cls.ClsInfoPeriferica>();
            // One entry per radio siren with address and type.
            for (int i = 0; i < ClsApplication.Centrale.MaxSireneWlink; i++)
            {
                TorvaVo.Cls.ClsInfoPeriferica p = new TorvaVo.Cls.ClsInfoPeriferica();
                p.index = i;
                p.TipoPeriferica = TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK;
                p.Nome = ClsApplication.GetWlinkSirenName(i);
                p.Address = ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[i];
                p.DeviceType = ClsApplication.Centrale.prog.PrgWlinkSireneTipo[i];
                list.Add(p);
            }
            return list;
        }

        private List<TorvaVo.Cls.ClsInfoPeriferica> GetListTerminaliWlink()
        {
            List<TorvaVo.Cls.ClsInfoPeriferica> list = new List<TorvaVo.Cls.ClsInfoPeriferica>();
            // One entry per radio terminal with address and type.
            for (int i = 0; i < ClsApplication.Centrale.MaxTerminaliWlink; i++)
            {
                TorvaVo.Cls.ClsInfoPeriferica p = new TorvaVo.Cls.ClsInfoPeriferica();
                p.index = i;
                p.TipoPeriferica = TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.TERMINALE_WLINK;
                p.Nome = ClsApplication.GetWlinkTerminalName(i);
                p.Address = ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[i];
                p.DeviceType = ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[i];
                list.Add(p);
            }
            return list;
        }

        private void FrmV_AggiornamentoDati(object sender, EventArgs e)
        {
            // sender must be a ClsInfoPeriferica or the cast throws; null shows the
            // synchronisation error.
            TorvaVo.Cls.ClsInfoPeriferica p = (TorvaVo.Cls.ClsInfoPeriferica)sender;
            if (p != null)
            {
                if (p.TipoPeriferica == TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK)
                {
                    // DeviceType is narrowed to byte for the siren type array.
                    ClsApplication.Centrale.prog.PrgWlinkSireneTipo[p.index] = (byte)p.DeviceType;
                    ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[p.index] = p.Address;
                }
                else if (p.TipoPeriferica == TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.TERMINALE_WLINK)
                {
                    // Terminal type and address are written back as for sirens.
                    ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[p.index] = (byte)p.DeviceType;
                    ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[p.index] = p.Address;
                }
                else if (p.TipoPeriferica == TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.UTENTE_WLINK)
                {
                    ClsApplication.Centrale.prog.PrgCodiceNumero[p.index] = p.Codice;
                    // The mask keeps the low three bytes and sets the top one to 0x20: 0xABCDEF12
                    // becomes 0x00CDEF12, then 0x20CDEF12.
                    ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[p.index] &= 0x00FFFFFF;//azzera sincro solo primi 3 byte accesso
                    ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[p.index] |= 0x20000000; //imposta lettura cryptotwin fine byte accesso
                                    ClsApplication.Centrale.cryptoSynchro[p.index].SynchroWord = p.SynchroValue;
                    // Marking newSynchro makes the next upload send the resync with 0x35 first.
                    ClsApplication.Centrale.cryptoSynchro[p.index].newSynchro = true;
                }
            }
            else
            {
                // A null sender is treated as a failed device synchronisation.
                ClsApplication.ShowMessage("Errore sincronizzazione dispositivo", false);
            }

            // The open page reloads in every case, including the error.
            AggiornaUISelezionata();
        }

        //interfaccia operazioni su rilevatori RsXx
        private void InitRsDeviceInterface()
        {
            // Static controller events are subscribed, so each must be removed in
            // FreeRsDeviceInterface to avoid duplicate handlers on the next dialog.
            TorvaVo.RsDeviceController.AskForDeviceType += RsDeviceController_AskForDeviceType;
            TorvaVo.RsDeviceController.ReadDeviceProgramming += RsDeviceController_ReadDeviceProgramming;
            TorvaVo.RsDeviceController.WriteDeviceProgramming += RsDeviceController_WriteDeviceProgramming;
            // Model replies for Rs detectors come back through these three events.
            ClsApplication.Centrale.RsDetectorProgrammingRequestEvent += Centrale_RsDetectorProgrammingRequestEvent;
            ClsApplication.Centrale.RsDetectorTypeRequestEvent += Centrale_RsDetectorTypeRequestEvent;
            ClsApplication.Centrale.RsDetectorProgrammingCommandEvent += Centrale_RsDetectorProgrammingCommandEvent;
        }

        /// <summary>
        /// Detaches exactly the handlers added by InitRsDeviceInterface.
        /// </summary>
        private void FreeRsDeviceInterface()
        {
            TorvaVo.RsDeviceController.AskForDeviceType -= RsDeviceController_AskForDeviceType;
            TorvaVo.RsDeviceController.ReadDeviceProgramming -= RsDeviceController_ReadDeviceProgramming;
            TorvaVo.RsDeviceController.WriteDeviceProgramming -= RsDeviceController_WriteDeviceProgramming;
            ClsApplication.Centrale.RsDetectorProgrammingRequestEvent -= Centrale_RsDetectorProgrammingRequestEvent;
            ClsApplication.Centrale.RsDetectorTypeRequestEvent -= Centrale_RsDetectorTypeRequestEvent;
            ClsApplication.Centrale.RsDetectorProgrammingCommandEvent -= Centrale_RsDetectorProgrammingCommandEvent;
        }

        //evento richiesta identificazione dispositivo rilevatore
        private void RsDeviceController_AskForDeviceType(object sender, EventArgs e)
        {
            // The controller's request data is forwarded unchanged with command 0x34.
            RsInterfaceArgs Args = (RsInterfaceArgs)e;

            ClsApplication.Centrale.AddCommand(0x34, Args.auxData);
        }

        //evento richiesta lettura rilevatore
        private void RsDeviceController_ReadDeviceProgramming(object sender, EventArgs e)
        {
            RsInterfaceArgs Args = (RsInterfaceArgs)e;

            // Read request forwarded with command 0x23 and the controller's data.
            ClsApplication.Centrale.AddCommand(0x23, Args.auxData);
        }

        //evento richiesta scrittura rilevatore
        private void RsDeviceController_WriteDeviceProgramming(object sender, EventArgs e)
        {
            RsInterfaceArgs Args = (RsInterfaceArgs)e;

            // Write request forwarded with command 0x24 and the controller's data.
            ClsApplication.Centrale.AddCommand(0x24, Args.auxData);
        }

        //verifica tipo dispositivo
        private void Centrale_RsDetectorTypeRequestEvent(object sender, EventArgs e)
        {
            // A reply without a buffer is ignored.
            BufferArgs args = (BufferArgs)e;
            if (args.Buff == null)
                return;

            // The device info buffer goes back to the controller.
            RsDeviceController.SetDeviceInfo(args.Buff);
        }

        //fine operazioni
        private void Centrale_RsDetectorProgrammingCommandEvent(object sender, EventArgs e)
        {
            // Signals the controller that the programming command finished.
            RsDeviceController.CompleteOperation();
        }

        //ricezione dati da rilevatore
        private void Centrale_RsDetectorProgrammingRequestEvent(object sender, EventArgs e)
        {
            // A reply without a buffer is ignored.
            BufferArgs args = (BufferArgs)e;
            if (args.Buff == null)
                return;

            // The received programming buffer goes back to the controller.
            RsDeviceController.SetProgrammingBufferToDevice(args.Buff);
        }

        //Menu Disconnetti WLINK
        private void DisconnettiDevice_Click(object sender, RoutedEventArgs e)
        {//eseguita solo in caso di connessione wlink impostata
            // Only for a Set radio connection; other types do nothing.
            if (ClsApplication.TipoConnessione.Set == true)
                if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK)
                {
                    //Disconnessione centrale radio WLINK via USBpod
                    ClsApplication.Centrale.usbPod.numTxStream = 0;

                    // Disconnect is addressed to the control panel with stream 0 and the
                    // configured system id.
                    ClsApplication.Centrale.usbPod.DisconnessioneCentraleWlink(ClsApplication.TipoConnessione.IdSistemaWlink
                        , ClsUsbPod.UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED);
                }
        }

        //Aziona scansione rilevatori speciali
        private void MnRicercaRilevatoriRs(object sender, RoutedEventArgs e)
        {
            // The search window is modeless; RequestUpdate reloads the open page.
            ImxGate.FormsUtils.FrmRicercaSensoriRs Frm = new FormsUtils.FrmRicercaSensoriRs();
            Frm.RequestUpdate += Frm_RequestUpdate;
            Frm.Show();
        }

        //Menu reset Crypto
        private void MnResetCrypto_Click(object sender, RoutedEventArgs e)
        {
            //Azzera la programmazione crittografica
            for (int i = 0; i < ClsApplication.Centrale.MaxUtenti; i++)
            {
                // All MaxUtenti entries are flagged with their word zeroed; after the resync
                // write, SendProgramming is false, so no upload follows.
                ClsApplication.Centrale.cryptoSynchro[i].newSynchro = true;
                ClsApplication.Centrale.cryptoSynchro[i].SynchroWord = 0; //azzero sincro prima dell'invio programmazione
            }

            //visualizza messaggio
            ClsApplication.ShowProgress("Invio sincronizzazione CryptoTwin", "");

            //richiede scrittura sincro
            ClsApplication.Centrale.AddCommand(0x35, null);
        }

        //menu ricerca periferiche
        private void MnRicercaPeriferiche_Click(object sender, RoutedEventArgs e)
        {
            //Esce se GATE
            if (ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) == ClsApplication.EnumTipoDevice.GATE)
                return;

            // A search is sent only for non-GATE devices; PeripheralSearchEvent later closes the
            // progress and queues a read.
            ClsApplication.ShowProgress("Ricerca periferiche in corso","");
            ClsApplication.Centrale.AddCommand(0x2F, null);
        }

        //Evento aggiornamento dalle schermate
        private void Frm_RequestUpdate(object sender, EventArgs e)
        {
            // Forwards refresh requests from the Rs search window.
            AggiornaUISelezionata();
        }

        //----------------------------
        //------Controlli Toolbar-----

        //Segnala Bug
        private void SegnalaBug_Click(object sender, RoutedEventArgs e)
        {
            // Modal bug report dialog.
            new FrmBug().ShowDialog();
        }

        /// <summary>
        /// internal, unlike the other handlers, so other types in the assembly can trigger a save.
        /// </summary>
        internal void SalvaProgramma_Click(object sender, RoutedEventArgs e)
        {
            MnSalva_Click(sender, e);
        }

        private void ApriProgramma_Click(object sender, RoutedEventArgs e)
        {
            // Toolbar open uses the same path as the menu.
            MnApri_Click(sender, e);
        }

        private void NuovoProgramma_Click(object sender, RoutedEventArgs e)
        {
            // Toolbar new uses the same path as the menu.
            MnNuovo_Click(sender, e);
        }

        private void BtAvviaTest_Click(object sender, RoutedEventArgs e)
        {
            // Only IP and cloud connections allow the test.
            if (ClsApplication.TipoConnessione.TipoConnessione != ClsApplication.EnumTipoConnessione.TCP_IP &&
                ClsApplication.TipoConnessione.TipoConnessione != ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD)
            {
                ClsApplication.ShowMessage("Il test è attivo solo per le connessioni IP e Cloud", true);
                return;
            }

            //disabilita polling
            CheckConnectionEnable = false;

            //disabilita il controllo errori radio, la connessione viene gestita dal form di test
            ClsApplication.Centrale.ErrorEvent -= Centrale_ErrorEvent;

            // While the modal test form runs, polling is paused and ErrorEvent is detached so test
            // errors skip this window's status and popups; both are restored after it closes.
            FormTest = new FrmTestMain();
            FormTest.ShowDialog();

            //riabilita il contorllo
            ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;

            // Polling is re-enabled after the test, whatever it was before.
            CheckConnectionEnable = true;
        }

        private void BWizardWlink_Click(object sender, RoutedEventArgs e)
        {
            // The wizard gets PnlContainer by reference and replaces the page and side menu.
            ImxGate.CtlVari.CtlWizardWlink ctlW = new ImxGate.CtlVari.CtlWizardWlink(ref PnlContainer);
            ctlW.CloseWizard += Ctl_CloseWizard;

            //svuoto la finestra principale e nascondo il menu
            SideMenu.Visibility = Visibility.Collapsed;
            // Margins use the menu bar and status bar heights with 10 on each side.
            PnlContainer.Margin = new Thickness(10, GridMenu.Height, 10, PnlStatus.Height);
            PnlContainer.Children.Clear();
            PnlContainer.Children.Add(ctlW);
            GC.Collect();
        }

        /// <summary>
        /// The wizard's close handler is detached before the general page is restored.
        /// </summary>
        private void Ctl_CloseWizard(object sender, EventArgs e)
        {
            ((ImxGate.CtlVari.CtlWizardWlink)sender).CloseWizard -= Ctl_CloseWizard;
            SideMenu.Visibility = Visibility.Visible;
            // The left margin now follows SideMenu.Width instead of the fixed 150 used elsewhere.
            PnlContainer.Margin = new Thickness(SideMenu.Width, GridMenu.Height, 10, PnlStatus.Height);

            //apre programmazione
            CtlPrgGenerale ctlP = new CtlPrgGenerale();
            ctlP.CentraleCambiata += General_CentraleCambiata; //usco una volta alla prima apertura
            MostraCtlProgrammazione(ctlP);
        }

        private void BtEventsMemory_Click(object sender, RoutedEventArgs e)
        {
            // Event memory works only over IP and cloud.
            if (ClsApplication.TipoConnessione.TipoConnessione != ClsApplication.EnumTipoConnessione.TCP_IP &&
                ClsApplication.TipoConnessione.TipoConnessione != ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD)
            {
                ClsApplication.ShowMessage("La memoria eventi è attiva solo per le connessioni IP e Cloud", true);
                return;
            }

            //apre la finestra
            MemoriaStorica.FrmEventi frmEventi = new MemoriaStorica.FrmEventi();
            // Event memory window is modal.
            frmEventi.ShowDialog();
        }

        private void BtHelper_Click(object sender, RoutedEventArgs e)
        {
            // Switches help mode on or off and resets the cursor to the arrow.
            ClsLiveHelp.HelpMode = !ClsLiveHelp.HelpMode;
            // The main window's cursor resets to the arrow on every toggle.
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void BtRobovoice_Click(object sender, RoutedEventArgs e)
        {
            // The external executable starts from the working directory with the current file path
            // in quotes; a failed start is swallowed.
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();

                process.StartInfo.FileName = "Robovoice3.exe";

                if (ClsApplication.ApplicationFile == "")
                    process.StartInfo.Arguments = "\"" + ClsApplication.ApplicationFile + "\"";
                else
                    process.StartInfo.Arguments = "\"" + ClsApplication.ApplicationFile + "\"";

                process.Start();

            }
            catch (Exception)
            {
            }
        }

        private void MnGuidaInLinea_Click(object sender, RoutedEventArgs e)
        {
            // Help opens as a modal dialog.
            FrmAiuto frmAiuto = new FrmAiuto();
            frmAiuto.ShowDialog();
        }
    }
}
