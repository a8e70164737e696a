/*
 * Runs the main editing window. On load it creates the temp data folder, opens the SQL store and
 * fills the shared ClsTesti lists, using either a fresh database copy, a database plus a
 * programming file, or an archive unpacked from the start file. The lists are then shown one at a
 * time in GridFrasi through the side menu. A 500 ms timer keeps the removable-drive combo current.
 * Generating audio writes one .csw file per text into the temp folder and then runs the save,
 * which writes every table back, closes the connection and packs the temp folder into a .csiaud
 * package; copying sends the temp folder's files to the chosen drive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;

namespace RoboVoice3
{


	/// <summary>
	/// Logica di interazione per MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
    {

        /// <summary>
        /// Last drive snapshot. The timer replaces the whole list when the drive count changes, and
        /// the combo is bound straight to it.
        /// </summary>
        public List<UsbDriveInfo> usbDrives = new List<UsbDriveInfo>();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so any UI work it triggers
        /// goes through the dispatcher in SetComboExternalDrive.
        /// </summary>
        System.Timers.Timer TmrCheckDrives = new System.Timers.Timer(500);

        private List<ClsTesto> Voci = new List<ClsTesto>();

        public MainWindow() {
			InitializeComponent();
		}

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // The first scan runs before the timer is attached, so the combo is filled once at
            // startup without waiting for a tick.
            usbDrives = GetUsbDrives();
            SetComboExternalDrive();

            TmrCheckDrives.Elapsed += TmrCheckDrives_Elapsed;
            TmrCheckDrives.Enabled = true;

            // The folder must exist before the database copy, the unzip, the .csw writes and the
            // packaging, all of which use it.
            if (!Directory.Exists(ClsApplication.TempDataFolderPath))
                Directory.CreateDirectory(ClsApplication.TempDataFolderPath);

            ClsApplication.pImx = new iMX.Core();

            // Start file type 2 keeps the database in the temp folder and also reads the start
            // file itself. The final two calls run only after the database values are loaded.
            if (ClsApplication.StartFileType == 2)
            {
                TxtPath.Text = new FileInfo(ClsApplication.StartFilePath).Name;
                ClsApplication.CopyDbToTemp();
                ClsApplication.InitSql(ClsApplication.TempDataFolderPath);
                await InitRobovoiceValues();
                await ClsApplication.CaricaProgrammazioneCentrale(ClsApplication.StartFilePath);
                await ClsApplication.ParseImxProgrammingToLists();
            }
            else if (ClsApplication.StartFileType == 1)
            {
                TxtPath.Text = new FileInfo(ClsApplication.StartFilePath).Name;
                // The start file is unpacked into the temp folder. DbPath is pointed there before
                // InitSql is called without a folder argument.
                await ClsZipHandler.DecompressAsync(ClsApplication.StartFilePath, ClsApplication.TempDataFolderPath);

                ClsApplication.DbPath = ClsApplication.TempDataFolderPath;
                ClsApplication.InitSql();
                await InitRobovoiceValues();
                await ClsApplication.AdattaDatabaseToTipoCentrale();
            }
            else
            {
                // With no start file, a fresh database copy in the temp folder is the only source
                // of values.
                ClsApplication.CopyDbToTemp();
                ClsApplication.InitSql(ClsApplication.TempDataFolderPath);
                await InitRobovoiceValues();
            }

            // The IO item is selected in code and its handler is called directly, so the grid
            // shows ClsTesti.Linee at once. The handler never reads its arguments, so null is
            // accepted.
            SdMenu_IO.IsSelected = true;
            SdMenu_IO_Selected(null, null);

            ComboLingua.ItemsSource = await ClsVoice.GetElencoVoci();
            ComboLingua.SelectedIndex = 0;
            ClsVoice.VoiceName = ComboLingua.Text;

            // The loading overlay is swapped for the editor only after every await above has
            // finished.
            GridLoading.Visibility = Visibility.Hidden;
            GridEditor.Visibility = Visibility.Visible;

		}

        private void Window_Closing(object sender, EventArgs e)
        {
            // Stopping the timer prevents further drive polls while the window closes.
            TmrCheckDrives.Enabled = false;
        }
        private void TmrCheckDrives_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            List<UsbDriveInfo> drives = GetUsbDrives();
            // Only the counts are compared. If one drive is swapped for another between two 500 ms
            // ticks, the count stays the same and the combo keeps the old list.
            if (drives.Count != usbDrives.Count)
            {
                usbDrives = drives;
                SetComboExternalDrive();
            }
        }
        private void SetComboExternalDrive()
        {
            // Invoke runs the update synchronously on the UI thread, which is needed when this is
            // reached from the timer thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CmbDrives.ItemsSource = usbDrives;
                // Refresh makes the combo re-read its items even when ItemsSource receives the
                // same list instance as before.
                CmbDrives.Items.Refresh();
                // An empty list clears the selection. Otherwise the first drive is preselected for
                // BtCopyToDrive_Click.
                if (usbDrives.Count == 0)
                    CmbDrives.SelectedIndex = -1;
                else
                    CmbDrives.SelectedIndex = 0;
            }));
        }
        public List<UsbDriveInfo> GetUsbDrives()
        {
            List<UsbDriveInfo> _drives = new List<UsbDriveInfo>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // IsReady is checked first because DriveInfo throws when VolumeLabel or the size
                // properties are read on a drive that is not ready, such as an empty card reader.
                if (drive.DriveType == DriveType.Removable && drive.IsReady)
                {
                    _drives.Add(new UsbDriveInfo
                    {
                        DriveLetter = drive.Name,
                        VolumeLabel = drive.VolumeLabel,
                        TotalSize = drive.TotalSize,
                        AvailableFreeSpace = drive.AvailableFreeSpace,
                    });

                }
            }
            return _drives;
        }
        private void BtOpenFolder_Click(object sender, RoutedEventArgs e)
        {
		
		}
        /// <summary>
        /// The config is loaded before the tables. The system strings and the vocabulary are always
        /// loaded for "Italiano", whatever voice is chosen in ComboLingua.
        /// </summary>
        private async Task InitRobovoiceValues()
        {
            await ClsApplication.CaricaConfigDatabase();

            await ClsApplication.CaricaCanaliDaDatabase();
            await ClsApplication.CaricaGruppiDaDatabase();
            await ClsApplication.CaricaLineeDaDatabase();
            await ClsApplication.CaricaSireneDaDatabase();
            await ClsApplication.CaricaSireneWlinkDaDatabase();
            await ClsApplication.CaricaUtentiDaDatabase();
            await ClsApplication.CaricaEspansioniDaDatabase();
            await ClsApplication.CaricaSistemaDaDatabase("Italiano");
            await ClsApplication.CaricaVocaboliDaDatabase("Italiano");
        }
        #region Funzioni Menu
        /// <summary>
        /// Every menu handler binds GridFrasi to one ClsTesti list and refreshes it. Only Sistema
        /// shows the description column instead of the number column.
        /// </summary>
        private void SdMenu_IO_Selected(object sender, RoutedEventArgs e)
        {
            ShowColumnDescrizione(false);
            GridFrasi.ItemsSource = ClsTesti.Linee;
            GridFrasi.Items.Refresh();
        }

        private void SdMenu_Channels_Selected(object sender, RoutedEventArgs e)
        {
            ShowColumnDescrizione(false);
            GridFrasi.ItemsSource = ClsTesti.Canali;
            GridFrasi.Items.Refresh();

        }
        private void SdMenu_Utenti_Selected(object sender, RoutedEventArgs e)
        {
            ShowColumnDescrizione(false);
            GridFrasi.ItemsSource = ClsTesti.Utenti;
            GridFrasi.Items.Refresh();

        }

        private void SdMenu_Gruppi_Selected(object sender, RoutedEventArgs e)
        {
            ShowColumnDescrizione(false);
            GridFrasi.ItemsSource = ClsTesti.Gruppi;
            GridFrasi.Items.Refresh();

        }

        private void SdMenu_Sistema_Selected(object sender, RoutedEventArgs e)
        {
            ShowColumnDescrizione(true);
            GridFrasi.ItemsSource = ClsTesti.Sistema;
            GridFrasi.Items.Refresh();

        }

        private void SdMenu_Vocaboli_Selected(object sender, RoutedEventArgs e)
        {
            ShowColumnDescrizione(false);
            GridFrasi.ItemsSource = ClsTesti.Vocaboli;
            GridFrasi.Items.Refresh();

        }

        private void SdMenu_Espansioni_Selected(object sender, RoutedEventArgs e)
        {
            ShowColumnDescrizione(false);
            GridFrasi.ItemsSource = ClsTesti.Espansioni;
            GridFrasi.Items.Refresh();

        }

        private void SdMenu_SireneWlink_Selected(object sender, RoutedEventArgs e)
        {
            ShowColumnDescrizione(false);
            GridFrasi.ItemsSource = ClsTesti.SireneWlink;
            GridFrasi.Items.Refresh();

        }

        private void SdMenu_Sirene_Selected(object sender, RoutedEventArgs e)
        {
            ShowColumnDescrizione(false);
            GridFrasi.ItemsSource = ClsTesti.Sirene;
            GridFrasi.Items.Refresh();

        }
        #endregion

        #region Funzioni audio
        /// <summary>
        /// The two columns are always opposite: one visible, the other collapsed.
        /// </summary>
        private void ShowColumnDescrizione(bool show)
        {
            if (show)
            {
                colDescrizione.Visibility = Visibility.Visible;
                ColNumber.Visibility = Visibility.Collapsed;
            }
            else
            {
                colDescrizione.Visibility = Visibility.Collapsed;
                ColNumber.Visibility = Visibility.Visible;
            }
        }
        private void ComboLingua_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClsVoice.VoiceName = ComboLingua.SelectedItem.ToString();

        }
        /// <summary>
        /// The same pattern runs once per category. The label shows the current text, and the
        /// target file is the temp folder plus NomeFile plus ".csw". For example, NomeFile "L01"
        /// becomes L01.csw in the temp folder, overwritten if it exists. An entry with no
        /// TestoProg, or whose synthesis returns null, writes no file.
        /// </summary>
        private async void BtGenerateAudio_Click(object sender, RoutedEventArgs e)
        {
            GridEditor.Visibility = Visibility.Hidden;
            GridGenerateAudio.Visibility = Visibility.Visible;

            // The same variable is reused for every entry in every category.
            string fName = "";

            //Canali
            foreach (ClsTesto lstVoce in ClsTesti.Canali)
            {
                LbAudioText.Content = lstVoce.Testo;
                fName = Path.Combine(ClsApplication.TempDataFolderPath, lstVoce.NomeFile + ".csw");
                if (lstVoce.TestoProg != null)
                {
                    byte[]? res = await ClsVoice.GenerateAudioFromStringAsync(lstVoce.TestoProg);
                    if (res != null)
                        await File.WriteAllBytesAsync(fName, res);
                }
            }

            //Linee
            foreach (ClsTesto lstVoce in ClsTesti.Linee)
            {
                LbAudioText.Content = lstVoce.Testo;
                fName = Path.Combine(ClsApplication.TempDataFolderPath, lstVoce.NomeFile + ".csw");
                if (lstVoce.TestoProg != null)
                {
                    byte[]? res = await ClsVoice.GenerateAudioFromStringAsync(lstVoce.TestoProg);
                    if (res != null)
                        await File.WriteAllBytesAsync(fName, res);
                }
            }

            //Utenti
            foreach (ClsTesto lstVoce in ClsTesti.Utenti)
            {
                LbAudioText.Content = lstVoce.Testo;
                fName = Path.Combine(ClsApplication.TempDataFolderPath, lstVoce.NomeFile + ".csw");
                if (lstVoce.TestoProg != null)
                {
                    byte[]? res = await ClsVoice.GenerateAudioFromStringAsync(lstVoce.TestoProg);
                    if (res != null)
                        await File.WriteAllBytesAsync(fName, res);
                }
            }

            //Gruppi
            foreach (ClsTesto lstVoce in ClsTesti.Gruppi)
            {
                LbAudioText.Content = lstVoce.Testo;
                fName = Path.Combine(ClsApplication.TempDataFolderPath, lstVoce.NomeFile + ".csw");
                if (lstVoce.TestoProg != null)
                {
                    byte[]? res = await ClsVoice.GenerateAudioFromStringAsync(lstVoce.TestoProg);
                    if (res != null)
                        await File.WriteAllBytesAsync(fName, res);
                }
            }

            //Sirene
            foreach (ClsTesto lstVoce in ClsTesti.Sirene)
            {
                LbAudioText.Content = lstVoce.Testo;
                fName = Path.Combine(ClsApplication.TempDataFolderPath, lstVoce.NomeFile + ".csw");
                if (lstVoce.TestoProg != null)
                {
                    byte[]? res = await ClsVoice.GenerateAudioFromStringAsync(lstVoce.TestoProg);
                    if (res != null)
                        await File.WriteAllBytesAsync(fName, res);
                }
            }

            //SireneWlink
            foreach (ClsTesto lstVoce in ClsTesti.SireneWlink)
            {
                LbAudioText.Content = lstVoce.Testo;
                fName = Path.Combine(ClsApplication.TempDataFolderPath, lstVoce.NomeFile + ".csw");
                if (lstVoce.TestoProg != null)
                {
                    byte[]? res = await ClsVoice.GenerateAudioFromStringAsync(lstVoce.TestoProg);
                    if (res != null)
                        await File.WriteAllBytesAsync(fName, res);
                }
            }

            //Espansioni
            foreach (ClsTesto lstVoce in ClsTesti.Espansioni)
            {
                LbAudioText.Content = lstVoce.Testo;
                fName = Path.Combine(ClsApplication.TempDataFolderPath, lstVoce.NomeFile + ".csw");
                if (lstVoce.TestoProg != null)
                {
                    byte[]? res = await ClsVoice.GenerateAudioFromStringAsync(lstVoce.TestoProg);
                    if (res != null)
                        await File.WriteAllBytesAsync(fName, res);
                }
            }

            //Vocaboli
            foreach (ClsTesto lstVoce in ClsTesti.Vocaboli)
            {
                // Vocaboli entries show TestoProg on the label instead of Testo.
                LbAudioText.Content = lstVoce.TestoProg;
                fName = Path.Combine(ClsApplication.TempDataFolderPath, lstVoce.NomeFile + ".csw");
                if (lstVoce.TestoProg != null)
                {
                    byte[]? res = await ClsVoice.GenerateAudioFromStringAsync(lstVoce.TestoProg);
                    if (res != null)
                        await File.WriteAllBytesAsync(fName, res);
                }
            }

            //Sistema
            foreach (ClsTesto lstVoce in ClsTesti.Sistema)
            {
                // Sistema entries are read and checked from Testo rather than TestoProg, unlike
                // every other category.
                LbAudioText.Content = lstVoce.Testo;
                fName = Path.Combine(ClsApplication.TempDataFolderPath, lstVoce.NomeFile + ".csw");
                if (lstVoce.Testo != null)
                {
                    byte[]? res = await ClsVoice.GenerateAudioFromStringAsync(lstVoce.Testo);
                    if (res != null)
                        await File.WriteAllBytesAsync(fName, res);
                }
            }

            // The save runs directly after generation, so the new .csw files in the temp folder go
            // into the package it builds.
            GridEditor.Visibility = Visibility.Visible;
            GridGenerateAudio.Visibility = Visibility.Hidden;

            BtSaveArchive_Click(null, null);
        }
        private async void BtCopyToDrive_Click(object sender, RoutedEventArgs e)
        {
            string ExtDrivePath;

            // The timer is paused so a drive change cannot reset CmbDrives or its selection during
            // the copy.
            TmrCheckDrives.Enabled = false;

            GridEditor.Visibility = Visibility.Hidden;
            GridGenerateAudio.Visibility = Visibility.Visible;
            LbAudioGenerate.Content = "Copia dei file in corso...";
            try { 
                // With no drive selected the cast gives null and reading DriveLetter throws. The
                // catch then ends the copy and the window returns to the editor.
                ExtDrivePath = ((UsbDriveInfo)CmbDrives.SelectedValue).DriveLetter;
                Directory.CreateDirectory(Path.Combine(ExtDrivePath, "Audio"));
                // The copy runs on a worker thread, and each file name is sent to the label
                // through the dispatcher. Only top-level files of the temp folder are copied, into
                // Audio on the drive, and existing files are overwritten.
                await Task.Run(() =>
                {
                    foreach (string fName in Directory.GetFiles(ClsApplication.TempDataFolderPath))
                    {
                        FileInfo fi = new FileInfo(fName);
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            LbAudioText.Content = fi.Name;
                        }));
                        File.Copy(fi.FullName, Path.Combine(ExtDrivePath, "Audio", fi.Name), true);
                    }
                });
            }
            catch (Exception)
            {
            }

            // These steps run after success or failure alike, restoring polling and the editor.
            TmrCheckDrives.Enabled = true;
            GridGenerateAudio.Visibility = Visibility.Hidden;
            GridEditor.Visibility = Visibility.Visible;
        }

        private async void BtPlayAudio_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while a phrase is still being spoken.
            if (ClsVoice.IsBusy) return;
            
            // Casting a null SelectedItem yields null, so the check below catches an empty
            // selection.
            ClsTesto? testo = (ClsTesto)GridFrasi.SelectedItem;
            if (testo == null)
            {
                MessageBox.Show("Seleziona una frase");
                return;
            }
            // Playback always uses TestoProg, even for Sistema entries, whose generated files come
            // from Testo.
            await ClsVoice.SpeakAudioFromStringAsync(testo.TestoProg);
        }

        #endregion

        /// <summary>
        /// The tables are written before the config, and the package is built only after all writes
        /// have finished. Any failure skips the rest and shows its message.
        /// </summary>
        private async void BtSaveArchive_Click(object sender, RoutedEventArgs e)
        {
            // The progress overlay is reused here, and its label names each table as it is
            // written.
            GridEditor.Visibility = Visibility.Hidden;
            GridGenerateAudio.Visibility = Visibility.Visible;
            try
            {
                LbAudioText.Content = "Salvataggio canali";
                await ClsApplication.AggiornaCanaliDatabase();
                LbAudioText.Content = "Salvataggio linee";
                await ClsApplication.AggiornaLineeDatabase();
                LbAudioText.Content = "Salvataggio gruppi";
                await ClsApplication.AggiornaGruppiDatabase();
                LbAudioText.Content = "Salvataggio utenti";
                await ClsApplication.AggiornaUtentiDatabase();
                LbAudioText.Content = "Salvataggio sirene";
                await ClsApplication.AggiornaSireneDatabase();
                LbAudioText.Content = "Salvataggio sirene Wlink";
                await ClsApplication.AggiornaSireneWlinkDatabase();
                LbAudioText.Content = "Salvataggio espansioni";
                await ClsApplication.AggiornaEspansioniDatabase();
                LbAudioText.Content = "Salvataggio vocaboli";
                await ClsApplication.AggiornaVocaboliDatabase("Italiano");
                LbAudioText.Content = "Salvataggio stringhe sistema";
                await ClsApplication.AggiornaSistemaDatabase();
                await ClsApplication.SalvaConfigCentrale();

                // The loop keeps calling CloseConnection on a worker thread until the state reads
                // Closed. Packaging starts only after that.
                await Task.Run(() =>
                {
                    while (ClsApplication.sql.State != System.Data.ConnectionState.Closed)
                    {
                        ClsApplication.sql.CloseConnection();
                    }
                });

                LbAudioText.Content = "Generazione pacchetto .CSIAUD";
                // CompressFolderAsync returns the path of the package it created, and the copy
                // below uses that path.
                string pathPackage = await ClsZipHandler.CompressFolderAsync(ClsApplication.TempDataFolderPath, "New.csiaud");
                // With no start file the package stays New.csiaud beside the temp folder.
                if (ClsApplication.StartFilePath != "")
                {
                    FileInfo fi = new FileInfo(ClsApplication.StartFilePath);
                    // The extension is replaced by ".CSIAUD" and the result is copied next to the
                    // start file, overwriting any existing file. For example, "Plant.db" becomes
                    // "Plant.CSIAUD". Replace acts on every occurrence of the extension text, so
                    // "a.x.x" would become "a.CSIAUD.CSIAUD".
                    string newName = fi.Name.Replace(fi.Extension, ".CSIAUD");
                    File.Copy(pathPackage, Path.Combine(fi.Directory.FullName, newName), true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // The editor comes back after success or after the error message has been shown.
            GridEditor.Visibility = Visibility.Visible;
            GridGenerateAudio.Visibility = Visibility.Hidden;
        }
    }
}
