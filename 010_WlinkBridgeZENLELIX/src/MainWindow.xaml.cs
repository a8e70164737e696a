/*
 * Runs the main window of an editor for a Wlink programming held in ClsApplication.Centrale, which
 * is loaded from and saved to .wlb files and read from or written to a device through the usbPod
 * library. Menu and toolbar handlers load bytes into Centrale, check the visible panel and start
 * USB transfers. The usbPod events then report progress, completion and errors, and their handlers
 * update the status labels and reload the panel. PnlContainer holds one programming panel at a
 * time, chosen from the side menu, and both validation and reload look only at that first child.
 * Window_Loaded must run first: it picks the target system, loads a programming, shows the first
 * panel and subscribes to the library events before starting the library.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using WlinkBridgeZENLELIX.Cls;
using UsbPod;
using WlinkBridge;

using TorvaVo;


using TorvaVo.Cls;

using WlinkBridgeZENLELIX.CtlProgrammazione;
using WlinkBridgeZENLELIX.Properties;
using ClsApplication = WlinkBridgeZENLELIX.Cls.ClsApplication;
using ImxGate;

namespace WlinkBridgeZENLELIX
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Application settings object; Window_Loaded reads the update-notes flag and the theme
        /// from it.
        /// </summary>
        private Settings set = new Settings();
        /// <summary>
        /// Copy of the bytes last loaded from or saved to a file; each load or save replaces it
        /// with a new array rather than writing into the old one.
        /// </summary>
        private byte[] srcBuffer;
        private byte[] tmp;


        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters. Settings and theme come first, then the target system id, then the
        /// programming. The first panel follows, and it must exist before any validation or reload
        /// reads PnlContainer.Children[0]. The usbPod events and the library start come last.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is cleared and saved right after Upgrade, so the patch notes window opens
            // on this start and not on later ones while the saved flag stays false.
            if (set.ShowUpdateNotes)
            {
                set.Upgrade();
                set.ShowUpdateNotes = false;
                set.Save();
                FrmPatchNotes frm = new FrmPatchNotes();
                frm.Show();
            }
            //Carica l'ultima impostazione del tema
            ClsApplication.Theme = set.Theme;
            ImpostaTema();

            // This is a case-insensitive substring test on the base directory path: any path
            // containing "debug" in any case takes the first system id. Both branches choose
            // RADIO_WLINK, and a loaded programming below replaces the id in either case.
            if (AppContext.BaseDirectory.ToUpper().Contains("DEBUG"))
            {
                ClsApplication.TipoConnessione.IdSistemaWlink = Convert.ToUInt16("3348");
                ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.RADIO_WLINK;
            }
            else
            {
                ClsApplication.TipoConnessione.IdSistemaWlink = Convert.ToUInt16("6795");
                ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.RADIO_WLINK;
            }

            // Only this title carries the entry assembly version; the titles set later by open and
            // save-as show just the file name.
            Version appVersion = Assembly.GetEntryAssembly().GetName().Version;
            Title = "Wlink Bridge " + appVersion.ToString() + " [" + ClsApplication.ApplicationFile + "]";
            // An empty ApplicationFile means no file was given, so default.wlb is tried instead. A
            // named file that cannot be read makes ReadAllBytes throw out of Window_Loaded.
            if (ClsApplication.ApplicationFile != "")
            {
                byte[] FileData = File.ReadAllBytes(ClsApplication.ApplicationFile);

                srcBuffer = new byte[FileData.Length];
                for (int i = 0; i < FileData.Length; i++)
                {
                    srcBuffer[i] = FileData[i];
                }
                ClsApplication.Centrale.ReadProgrammingFromFile(FileData);
                // The radio id stored in the loaded header becomes the target of later device
                // reads and writes, and Set marks the connection as configured so the download and
                // upload menus act.
                ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.head.RadioId;


                ClsApplication.TipoConnessione.Set = true;
            }
            else//Carica default.wlb
            {
                if (File.Exists("default.wlb"))
                {
                    byte[] FileData = File.ReadAllBytes("default.wlb");

                    // The default is held in exactly 1129 bytes: a shorter file is padded with
                    // zeros and a longer one is cut. ReadProgrammingFromFile therefore always gets
                    // that length here, while the open path passes the file as read.
                    srcBuffer = new byte[1129];
                    for (int i = 0; (i < FileData.Length) && (i < 1129); i++)
                    {
                        srcBuffer[i] = FileData[i];
                    }
                    ClsApplication.Centrale.ReadProgrammingFromFile(srcBuffer);
                }


                // This runs even without default.wlb, taking the radio id from whatever header
                // Centrale already holds.
                ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.head.RadioId;
                ClsApplication.TipoConnessione.Set = true;

            }
            // Showing the general panel now gives PnlContainer the single child that
            // CheckDatiCorretti and AggiornaUISelezionata index.
            CtlPrgGenerale ctl = new CtlPrgGenerale();
            MostraCtlProgrammazione(ctl);

            

            //Mi predispongo per ricevere eventi:
            ClsApplication.Centrale.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.Centrale.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.Centrale.usbPod.UsbPodHeaderCp += UsbPod_UsbPodHeaderCp;
            ClsApplication.Centrale.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp += UsbPod_UsbPodCompletedCp;
            ClsApplication.Centrale.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
            ClsApplication.Centrale.usbPod.UsbPodError += UsbPod_UsbPodError;
            ClsApplication.Centrale.usbPod.UsbPodCompletedResetCryptoSynchro += UsbPod_UsbPodCompletedResetCryptoSynchro;

            //avvia la libreria USBpod (fermata alla chiusura della finestra)
            ClsApplication.Centrale.usbPod.StartUsbPodLibrary();
            Closed += (s, e) => ClsApplication.Centrale.usbPod.StopUsbPodLibrary();

            // Must follow the programming load, because it copies values from Centrale's header
            // and programming into TorvaVo's own ClsApplication.
            InitConfigPeriferiche();

        }
        /// <summary>
        /// Reads the chosen .wlb whole, makes it the current file, passes the bytes to Centrale as
        /// read, then reloads the visible panel. A cancelled dialog leaves filetmp empty and
        /// changes nothing.
        /// </summary>
        private void MnApri_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog curf = new OpenFileDialog();

            curf.DefaultExt = ".wlb";
            curf.Filter = "File Wlink Bridge|*.wlb";
            curf.Multiselect = false;

            string filetmp = "";
            if ((bool)curf.ShowDialog())

            {

                filetmp = curf.FileName;

            }
            if (filetmp.Length > 0)
            {
                byte[] FileData = File.ReadAllBytes(filetmp);
                // "Salva" writes back to ApplicationFile, so the opened file becomes it.
                ClsApplication.ApplicationFile = filetmp;
                this.Title = "Wlink Bridge [" + ClsApplication.ApplicationFile + "]";

                srcBuffer = new byte[FileData.Length];

                for (int i = 0; i < FileData.Length; i++)
                {
                    srcBuffer[i] = FileData[i];
                }

                ClsApplication.Centrale.ReadProgrammingFromFile(FileData);

                AggiornaUISelezionata();

            }

        }
        /// <summary>
        /// Refuses to save while the visible panel reports bad data. When the current file exists
        /// on disk, it stamps the header, serialises Centrale and overwrites that file; otherwise
        /// it falls through to save-as.
        /// </summary>
        private void MnSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckDatiCorretti())
            {
                e.Handled = false;
                return;
            }
            string filename = ClsApplication.ApplicationFile;
            if (File.Exists(filename))
            {
                // Packs the current date into one integer: day in bits 0–7, month in bits 8–15,
                // and years since 2000 from bit 16 up. Shift binds tighter than |, so each part is
                // shifted before the parts are joined.
                int timestamp = DateTime.Today.Day | DateTime.Today.Month << 8 | (DateTime.Today.Year - 2000) << 16;
                ClsApplication.Centrale.head.TimeStamp = (uint)timestamp;
                // The serialised bytes are kept in ClsApplication.ProgrammingBuffer and then
                // copied into srcBuffer after the write.
                ClsApplication.ProgrammingBuffer = ClsApplication.Centrale.WriteProgrammingToFile();


                File.WriteAllBytes(filename, ClsApplication.ProgrammingBuffer);

                srcBuffer = new byte[ClsApplication.ProgrammingBuffer.Length];

                for (int i = 0; i < ClsApplication.ProgrammingBuffer.Length; i++)
                {
                    srcBuffer[i] = ClsApplication.ProgrammingBuffer[i];
                }

            }
            else
            {
                // A programming with no file yet asks for a name, and that save shows its check.
                MnSalvaConNome_Click(null, null);
                return;
            }

            // The check mark shows only after a save to an existing file; the save-as branch above
            // has already returned and shows its own.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    ClsApplication.ShowTimedCheck(1.5f);
                }
            );


        }
        /// <summary>
        /// Saves under a name chosen in a dialog, then makes that name the current file so later
        /// plain saves write there. Unlike MnSalva, it leaves the header timestamp as it is.
        /// </summary>
        private void MnSalvaConNome_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckDatiCorretti())
            {
                e.Handled = false;
                return;
            }
            SaveFileDialog curf = new SaveFileDialog();

            curf.DefaultExt = ".wlb";
            curf.Filter = "File Wlink Bridge|*.wlb";
            if ((bool)curf.ShowDialog())
            {
                ClsApplication.ProgrammingBuffer = ClsApplication.Centrale.WriteProgrammingToFile();
                File.WriteAllBytes(curf.FileName, ClsApplication.ProgrammingBuffer);

                System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    ClsApplication.ShowTimedCheck(1.5f);
                }
                );

                srcBuffer = new byte[ClsApplication.ProgrammingBuffer.Length];

                for (int i = 0; i < ClsApplication.ProgrammingBuffer.Length; i++)
                {
                    srcBuffer[i] = ClsApplication.ProgrammingBuffer[i];
                }

                ClsApplication.ApplicationFile = curf.FileName;
                this.Title = "Wlink Bridge [" + ClsApplication.ApplicationFile + "]";

            }
        }
        /// <summary>
        /// Only a confirmed dialog marks the connection as set; a cancelled one leaves Set
        /// unchanged.
        /// </summary>
        private void MnSetConnessione_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniConnessione frm = new FrmImpostazioniConnessione();

            if (frm.ShowDialog().Value)
            {
                ClsApplication.TipoConnessione.Set = true;
            }

        }
        /// <summary>
        /// Resets the editor to the contents of default.wlb; when that file is missing, the menu
        /// does nothing.
        /// </summary>
        private void MnNuovo_Click(object sender, RoutedEventArgs e)
        {
            if (!File.Exists("default.wlb"))
                return;
            byte[] FileData = File.ReadAllBytes("default.wlb");

            // Held as 1129 bytes, as at start-up.
            srcBuffer = new byte[1129];
            for (int i = 0; (i < FileData.Length) && (i < 1129); i++)
            {
                srcBuffer[i] = FileData[i];
            }
            ClsApplication.Centrale.ReadProgrammingFromFile(srcBuffer);
            // La nuova programmazione non ha ancora un file: il prossimo Salva chiede il nome.
            ClsApplication.ApplicationFile = "";

            AggiornaUISelezionata();

        }

        /// <summary>
        /// Toolbar buttons forward to the menu handlers, passing the menu item as sender.
        /// </summary>
        private void ProgrammazioneDownload_Click(object sender, RoutedEventArgs e)
        {
            MnLeggiProgrammazione_Click(MnLeggiProgrammazione, e);
        }

        private void ProgrammazioneUpload_Click(object sender, RoutedEventArgs e)
        {
            MnScriviProgrammazione_Click(MnScriviProgrammazione, e);
        }
        /// <summary>
        /// Starts reading the programming from the device given by the current system id, device
        /// address and device type. Only a configured RADIO_WLINK connection acts; otherwise
        /// nothing happens. The data arrive later through UsbPod_UsbPodCompletedCp, which parses
        /// them when the last command was the read.
        /// </summary>
        private void MnLeggiProgrammazione_Click(object sender, RoutedEventArgs e)
        {
            if (ClsApplication.TipoConnessione.Set)
            {
                if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK)
                {
                    ClsApplication.ShowProgress("Download programmazione", "0%");

                    LbStatoConnessione.Content = "WLINK";
                    ClsApplication.Centrale.usbPod.LetturaProgrammazioneWlink(ClsApplication.TipoConnessione.IdSistemaWlink, ClsApplication.DeviceAdressed, ClsApplication.DeviceType);
                }
            }
        }
        /// <summary>
        /// Checks the visible panel first, then sends the bytes from Centrale.prog.GetData() to the
        /// addressed device. The end of the transfer is reported through UsbPod_UsbPodCompletedCp.
        /// </summary>
        private void MnScriviProgrammazione_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckDatiCorretti())
            {
                return;
            }

            if (ClsApplication.TipoConnessione.Set)
            {
                if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK)
                {
                    ClsApplication.ShowProgress("Upload programmazione", "0%");

                    LbStatoConnessione.Content = "WLINK";
                    LbStatoConnessione.Background = (Brush)this.FindResource("PrimaryBrush");
                    // Every send command issued from this window zeroes numTxStream on the library
                    // first.
                    ClsApplication.Centrale.usbPod.numTxStream = 0;
                    ClsApplication.Centrale.usbPod.ScritturaProgrammazioneWlink(ClsApplication.TipoConnessione.IdSistemaWlink, ClsApplication.DeviceAdressed, ClsApplication.Centrale.prog.GetData(), ClsApplication.DeviceType);


                }

            }
        }
        /// <summary>
        /// After the settings dialog closes, the theme is reapplied from ClsApplication.Theme and
        /// the visible panel is reloaded, so changes show at once.
        /// </summary>
        private void MnSetImpostazioni_Click(object sender, RoutedEventArgs e)
        {
            FrmSettings frm = new FrmSettings();
            frm.ShowDialog();
            ImpostaTema();
            AggiornaUISelezionata();
        }

        /// <summary>
        /// Theme 0 selects the light HandyControl theme; any other value selects the dark one.
        /// </summary>
        private void ImpostaTema()
        {

            if (ClsApplication.Theme == 0)
            {
                HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ApplicationTheme.Light;

            }
            else
            {
                HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ApplicationTheme.Dark;

            }
        }

        /// <summary>
        /// The data event is attached only while the modal dialog is open and is detached once
        /// ShowDialog returns.
        /// </summary>
        private void MnProgrammazioneCompleta_Click(object sender, RoutedEventArgs e)
        {
            FrmSceltaPeriferica frmP = new FrmSceltaPeriferica();
            frmP.AggiornamentoDati += FrmP_AggiornamentoDati;
            frmP.ShowDialog();
            frmP.AggiornamentoDati -= FrmP_AggiornamentoDati;
        }

        /// <summary>
        /// Unlike the full-programming dialog, this handler stays attached after the dialog closes.
        /// </summary>
        private void MnProgrammazioneVariePeriferiche_Click(object sender, RoutedEventArgs e)
        {
            FrmSceltaPerifericaVarie frmV = new FrmSceltaPerifericaVarie(FrmSceltaPerifericaVarie.TipoPerifericaScelta.SIREN);
            // The siren windows write back into the slots of this list, as from the siren page.
            frmV.Sirene = CtlPrgSireneWlink.GetListSireneWlink();
            frmV.AggiornamentoDati += FrmV_AggiornamentoDati;
            frmV.ShowDialog();
        }

        /// <summary>
        /// Marks every cryptoSynchro slot below MaxTelecomandi as a new synchronisation with a zero
        /// word. It then sends the reset command with a 160-byte buffer of zeros. Completion is
        /// reported through UsbPod_UsbPodCompletedResetCryptoSynchro.
        /// </summary>
        private void MnResetCrypto_Click(object sender, RoutedEventArgs e)
        {
            //Termino la sincronizzazione
            for (int i = 0; i < ClsApplication.Centrale.MaxTelecomandi; i++)
            {
                ClsApplication.Centrale.cryptoSynchro[i].newSynchro = true;
                ClsApplication.Centrale.cryptoSynchro[i].SynchroWord = 0x0;
            }

            byte[] ncp;
            ncp = new byte[160];
            for (int i = 0; i < ncp.Length; i++)
            {
                ncp[i] = 0x0;
            }

            ClsApplication.ShowProgress("Invio sincronizzazione CryptoTwin","");

            ClsApplication.Centrale.usbPod.numTxStream = 0;

            //Invia il comando di trasmissione
            ClsApplication.Centrale.usbPod.ResetCryptoSynchroWlink(ClsApplication.TipoConnessione.IdSistemaWlink, ClsApplication.DeviceAdressed, ClsApplication.DeviceType, ncp);
        }

        /// <summary>
        /// Sends the disconnect only when a RADIO_WLINK connection has been set.
        /// </summary>
        private void DisconnettiDevice_Click(object sender, RoutedEventArgs e)
        {
            if (ClsApplication.TipoConnessione.Set)
            {
                if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK)
                {
                    ClsApplication.Centrale.usbPod.numTxStream = 0;
                    ClsApplication.Centrale.usbPod.DisconnessioneCentraleWlink(ClsApplication.TipoConnessione.IdSistemaWlink, ClsApplication.DeviceAdressed);
                }
            }
        }

        private void SegnalaBug_Click(object sender, RoutedEventArgs e)
        {
            FrmBug frm = new FrmBug();
            frm.ShowDialog();
        }

        /// <summary>
        /// Toolbar buttons reuse the menu handlers with the same arguments.
        /// </summary>
        private void SalvaProgramma_Click(object sender, RoutedEventArgs e)
        {
            MnSalva_Click(sender, e);
        }

        private void ApriProgramma_Click(object sender, RoutedEventArgs e)
        {
            MnApri_Click(sender, e);
        }

        private void NuovoProgramma_Click(object sender, RoutedEventArgs e)
        {
            MnNuovo_Click(sender, e);
        }

        /// <summary>
        /// Toggles ClsLiveHelp.HelpMode and sets the application's main window cursor to match it:
        /// help while the mode is on, arrow when it is off.
        /// </summary>
        private void BtHelper_Click(object sender, RoutedEventArgs e)
        {
            ClsLiveHelp.HelpMode = !ClsLiveHelp.HelpMode;
            if (ClsLiveHelp.HelpMode)
                System.Windows.Application.Current.MainWindow.Cursor = Cursors.Help;
            else
                System.Windows.Application.Current.MainWindow.Cursor = Cursors.Arrow;
        }

        #region SideMenu handling
        private void SideMenu_SelectionChanged(object sender, HandyControl.Data.FunctionEventArgs<object> e)
        {
            
        }

        /// <summary>
        /// Each side-menu handler checks the visible panel before replacing it. On failure, the
        /// current panel stays and the new one is not built; a fresh control is created on every
        /// selection.
        /// </summary>
        private void SdMenu_Generale_Selected(object sender, RoutedEventArgs e)
        {
            if (CheckDatiCorretti())
            {
            }
            else
            {
                e.Handled = false;
                return;
            }

            CtlPrgGenerale ctl = new CtlPrgGenerale();
            MostraCtlProgrammazione(ctl);
        }

        private void SdMenu_Canali_Selected(object sender, RoutedEventArgs e)
        {
            if (CheckDatiCorretti())
            {
            }
            else
            {
                e.Handled = false;
                return;
            }
            CtlPrgCanali ctl = new CtlPrgCanali();
            MostraCtlProgrammazione(ctl);
        }

        private void SdMenu_Crypto_Selected(object sender, RoutedEventArgs e)
        {
            if (CheckDatiCorretti())
            {
            }
            else
            {
                e.Handled = false;
                return;
            }
            CtlPrgCrypto ctl = new CtlPrgCrypto();
            MostraCtlProgrammazione(ctl);
        }

        private void SdMenu_Varie_Selected(object sender, RoutedEventArgs e)
        {
            if (CheckDatiCorretti())
            {
            }
            else
            {
                e.Handled = false;
                return;
            }
            CtlPrgVarie ctl = new CtlPrgVarie();
            MostraCtlProgrammazione(ctl);
        }

        private void SdMenu_SireneWlink_Selected(object sender, RoutedEventArgs e)
        {
            if (CheckDatiCorretti())
            {
            }
            else
            {
                e.Handled = false;
                return;
            }
            CtlPrgSireneWlink ctl = new CtlPrgSireneWlink();
            MostraCtlProgrammazione(ctl);
        }

        private void SdMenu_WlinkPath_Selected(object sender, RoutedEventArgs e)
        {

            if (CheckDatiCorretti())
            {
            }
            else
            {
                e.Handled = false;
                return;
            }

            CtlPrgPercorsiInoltro ctl = new CtlPrgPercorsiInoltro();
            MostraCtlProgrammazione(ctl);


        }
        #endregion
        #region Funzioni custom
        /// <summary>
        /// Reads head.IdDispositivo and prog.WlinkSiteCode, so Centrale must already hold a
        /// programming. The integer theme is cast to TorvaVo's own theme enum.
        /// </summary>
        private void InitConfigPeriferiche()
        {
            TorvaVo.Cls.ClsApplication.IdDispositivo = ClsApplication.Centrale.head.IdDispositivo;
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);
            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.WlinkSiteCode;
        }

        /// <summary>
        /// Asks the visible panel whether its data are valid. Only CtlPrgVarie, CtlPrgCrypto and
        /// CtlPrgGenerale have a check, and any other panel counts as valid. The types are compared
        /// exactly, and Children[0] needs a panel to be present, which Window_Loaded provides.
        /// </summary>
        private bool CheckDatiCorretti()
        {
            UIElement ctl = PnlContainer.Children[0];
            Type t = ctl.GetType();
            if (t == typeof(CtlPrgVarie))
            {
                return ((CtlPrgVarie)ctl).DatiCorretti();
            }
            if (t == typeof(CtlPrgCrypto))
            {
                return ((CtlPrgCrypto)ctl).DatiCorretti();
            }
            if (t == typeof(CtlPrgGenerale))
            {
                return ((CtlPrgGenerale)ctl).DatiCorretti();
            }

            return true;
        }
        /// <summary>
        /// Points the connection at the radio id of the programming now in Centrale and marks it
        /// set, then asks the visible panel to reload. The reload goes through the dispatcher, so
        /// this can be called from the usbPod event handlers as well as from UI handlers.
        /// </summary>
        private void AggiornaUISelezionata()
        {
            ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.head.RadioId;
            ClsApplication.TipoConnessione.Set = true;
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {

                UIElement ctl = PnlContainer.Children[0];
                Type t = ctl.GetType();
                if (t == typeof(CtlPrgGenerale))
                {
                    ((CtlPrgGenerale)ctl).ReloadData();
                }
                if (t == typeof(CtlPrgCanali))
                {
                    ((CtlPrgCanali)ctl).ReloadData();
                }
                if (t == typeof(CtlPrgSireneWlink))
                {
                    ((CtlPrgSireneWlink)ctl).ReloadData();
                }
                if (t == typeof(CtlPrgPercorsiInoltro))
                {
                    ((CtlPrgPercorsiInoltro)ctl).ReloadData();
                }

                if (t == typeof(CtlPrgCrypto))
                {
                    ((CtlPrgCrypto)ctl).ReloadData();
                }
                if (t == typeof(CtlPrgVarie))
                {
                    ((CtlPrgVarie)ctl).ReloadData();
                }

            });
        }

        private void AggiornaUIGeneral()
        {
            UIElement ctl = PnlContainer.Children[0];
            Type t = ctl.GetType();

        }
        /// <summary>
        /// Clears PnlContainer before adding, which keeps it at exactly one child, as the
        /// Children[0] lookups expect. The side menu is made visible here, and the argument must be
        /// a UIElement or the cast throws.
        /// </summary>
        private void MostraCtlProgrammazione(Object Ctl)
        {

            SideMenu.Visibility = Visibility.Visible;

            this.PnlContainer.Children.Clear();

            this.PnlContainer.Children.Add((UIElement)Ctl);

            // Forces a collection right after the previous panel is dropped from the container.
            GC.Collect();

        }

        #endregion
        /// <summary>
        /// The dialog passes the changed channel as sender, and its Index chooses the slot in the
        /// CanaleDispositivo and CanaleIndirizzo tables. A sender of another type makes the cast
        /// throw, while a null sender only skips the store before the reload.
        /// </summary>
        private void FrmP_AggiornamentoDati(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                ClsInfoCanale tmpCanale = (ClsInfoCanale)sender;
                if (tmpCanale != null)
                {
                    ClsApplication.Centrale.prog.CanaleDispositivo[tmpCanale.Index] = tmpCanale.DeviceType;
                    ClsApplication.Centrale.prog.CanaleIndirizzo[tmpCanale.Index] = tmpCanale.Address;
                }
                AggiornaUISelezionata();
            });
        }

        /// <summary>
        /// The siren tables are written directly, without the dispatcher; only the reload at the
        /// end goes through it.
        /// </summary>
        private void FrmV_AggiornamentoDati(object sender, EventArgs e)
        {
            ClsInfoPeriferica tmpVarie = (ClsInfoPeriferica)sender;
            if (tmpVarie != null)
            {
                // Only siren entries (those of the list the dialog was given) are stored in the
                // siren tables, and index must lie within them. A null sender shows an error, but
                // the panel is reloaded anyway.
                if (tmpVarie.TipoPeriferica == ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK)
                {
                    ClsApplication.Centrale.prog.WlinkSireneTipo[tmpVarie.index] = (byte)tmpVarie.DeviceType;
                    ClsApplication.Centrale.prog.WlinkSireneIndirizzo[tmpVarie.index] = tmpVarie.Address;
                }

            }
            else
            {
                ClsApplication.ShowMessage("Errore sincronizzazione dispositivo", false);
            }
            AggiornaUISelezionata();
        }
        #region Gestione UsbPod
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Connection events only change the status label, through the dispatcher.
        /// </summary>
        private void UsbPod_UsbPodDisconnected(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                LbStatoComando.Content = "USBPod non trovato";
            }
            );
        }

        private void UsbPod_UsbPodConnected(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                LbStatoComando.Content = "USBPod connesso";
            }
            );

        }

        private void UsbPod_UsbPodHeaderCp(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The library passes the percentage as sender, and a null sender is ignored. The value is
        /// converted to float and then truncated by the int cast, so 99.7 shows as 99%.
        /// </summary>
        private void UsbPod_UsbPodProgress(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            float progress = Convert.ToSingle(sender);

            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                ClsApplication.UpdateProgress("Trasferimento dati UsbPod: " + ((int)progress).ToString() + "%");
                LbStatoComando.Content = "Progress UsbPod: " + ((int)progress).ToString() + "%";
            }
            );
        }

        /// <summary>
        /// A transfer fails when Error is nonzero, or when a read (command 0xA1) ends with no
        /// received buffer. On failure, progress hides, the label shows the danger brush and
        /// nothing is reloaded. On success, the label resets, a read parses the buffer into
        /// Centrale.prog, and the panel reloads after both reads and writes.
        /// </summary>
        private void UsbPod_UsbPodCompletedCp(object sender, EventArgs e)
        {
            if ((ClsApplication.Centrale.usbPod.UsbPodData.BufferReceived == null && ClsApplication.Centrale.usbPod.UsbPodData.LastCommand == 0xA1) || ClsApplication.Centrale.usbPod.UsbPodData.Error != 0)
            {
                System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    ClsApplication.HideProgress();
                    LbStatoConnessione.Content = "Download error";
                    LbStatoConnessione.Background = (Brush)this.FindResource("DangerBrush");
                }
                );
                return;
            }

            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                ClsApplication.HideProgress();
                LbStatoConnessione.Content = "-";
                LbStatoConnessione.Background = (Brush)this.FindResource("BorderBrush");
            }
            );

            if (ClsApplication.Centrale.usbPod.UsbPodData.LastCommand == 0xA1)//read
            {
                // A buffer that ReadData rejects with an exception is dropped without notice: no
                // check mark shows, but the panel still reloads from whatever prog holds.
                try
                {
                    int length = 0;
                    ClsApplication.Centrale.prog.ReadData(ClsApplication.Centrale.usbPod.UsbPodData.BufferReceived, ref length);

                    System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        ClsApplication.ShowTimedCheck(1.5f);
                    }
                );


                }
                catch (Exception)
                {
                }
            }
            AggiornaUISelezionata();
        }
        /// <summary>
        /// Hides progress and shows the check mark when the reset command completes, without
        /// looking at UsbPodData.Error.
        /// </summary>
        private void UsbPod_UsbPodCompletedResetCryptoSynchro(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                ClsApplication.ShowTimedCheck(1.5f);
            }
                );


        }

        /// <summary>
        /// Shows the error state only when no buffer arrived or Error is nonzero, then restarts the
        /// library. Any exception from either step is caught here, so this handler does not throw
        /// back into the library.
        /// </summary>
        private void UsbPod_UsbPodError(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    if ((ClsApplication.Centrale.usbPod.UsbPodData.BufferReceived == null) || ClsApplication.Centrale.usbPod.UsbPodData.Error != 0)
                    {
                        ClsApplication.HideProgress();
                        LbStatoConnessione.Content = "USBPod Error";
                        LbStatoConnessione.Background = (Brush)this.FindResource("DangerBrush");
                    }
                }
                );
                ClsApplication.Centrale.usbPod.StartUsbPodLibrary();
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
