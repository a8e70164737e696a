/*
 * Shows the contents of a configured root folder as a panel of clickable tiles, lets the user move
 * between subfolders, open recognised files in external programs, and move, rename, create or
 * delete entries. Window_Loaded restores settings, language and theme, then starts the first load
 * or opens the settings dialog if no root is set. Each folder load runs on a background thread: it
 * sets CurrentDirectoryLevelPath, points the shared FileSystemWatcher at that folder, and adds
 * tiles to FlexPanel through the dispatcher. Watcher events, tile actions and settings changes all
 * reload through AvviaCaricamentoCartella, and a single in-progress flag drops overlapping loads.
 * VIEW_MINI_PANELS decides whether the tiles are CtlFileProgramma or CtlFileProgrammaMini, and
 * every loop over FlexPanel.Children casts to the type that this flag selects.
 */
using HandyControl.Data;
using HandyControl.Themes;
using Microsoft.Win32;
using RallaDex.Cls;
using RallaDex.Ctl;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RallaDex
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Settings instance created in Window_Loaded, read there for startup values and written
        /// back in Window_Closing.
        /// </summary>
        Properties.Settings set;

        /// <summary>
        /// Folder currently on screen. Loads, drops, new files and new folders all use it as their
        /// target, and watcher events reload it.
        /// </summary>
        private string CurrentDirectoryLevelPath = "";

        /// <summary>
        /// Created on the first load and re-pointed at each new folder afterwards, so a single
        /// watcher exists for the window's lifetime.
        /// </summary>
        FileSystemWatcher FsWatcher;

        /// <summary>
        /// Worker thread of the most recent folder load. It is checked before a new load starts.
        /// </summary>
        private Thread ThrCaricaCartelle;

        /// <summary>
        /// Set when a load starts and cleared when it ends or fails, so requests that arrive during
        /// a load are ignored rather than queued.
        /// </summary>
        private bool CaricamentoInCorso = false;

        /// <summary>
        /// When true, tiles are built as CtlFileProgrammaMini with the CtlMini_ handlers, otherwise
        /// as CtlFileProgramma with the Ctl_ handlers. The panel must never hold a mix of the two,
        /// because the loops cast every child to one type.
        /// </summary>
        private bool VIEW_MINI_PANELS = false;

        /// <summary>
        /// Runs the update check started at the end of Window_Loaded and reports the result through
        /// its two events.
        /// </summary>
        ClsUpgradeManager upgradeManager = new ClsUpgradeManager();

        public MainWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Startup sequence: settings, window placement, language, theme, then either the first
        /// folder load or the settings dialog, and last the update check.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window title is built from the entry assembly's version number.
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            this.Title = $"Omnia {version.ToString()}";

            set = new Properties.Settings();

            //Aggiorno le impostazioni dell´applicazione
            if (set.NeedsUpgrade)
            {
                // Upgrade copies the user settings stored by a previous version. The flag is then
                // saved as false so this copy happens only once per version.
                set.Upgrade();
                set.NeedsUpgrade = false;
                set.Save();
            }

            // Uses the virtual screen width so the check covers every monitor side by side.
            // Example: width 1920, saved width 800 and saved X 1500 gives 1500 > 1120, so Left
            // becomes 1120 and the right edge stays on screen.
            int screenW = (int)SystemParameters.VirtualScreenWidth;

            this.Left = set.AppLocation.X;
            this.Top = set.AppLocation.Y;
            this.Width = set.AppSize.Width;
            this.Height = set.AppSize.Height;

            if (set.AppLocation.X > screenW - set.AppSize.Width)
            {
                Left = screenW - Width;
            }

            // Copies the saved root folder, language and theme into ClsApplication, where the rest
            // of this class reads them.
            ClsApplication.FileRootFolder = set.FileRootDirectory;
            ClsApplication.Language = set.Lingua;
            ClsApplication.Theme = set.Tema;


            //Lingua

            //InitLanguage
            Lang.InitLanguage();
            // The handler is attached before CambiaLingua so that the initial language change
            // already reaches Lang_LinguaModificata.
            Lang.LinguaModificata += Lang_LinguaModificata;
            Lang.CambiaLingua((MyEnum.EnumLingua)ClsApplication.Language);


            ImpostaTema();

            ShowActivityIndicator(false);

            // With no saved root, the settings dialog opens modally instead. Its
            // ImpostazioniModificate handler starts the first load once a root is chosen.
            if (ClsApplication.FileRootFolder != "")
            {
                AvviaCaricamentoCartella(ClsApplication.FileRootFolder);
            }
            else
            {
                FrmSettings frmSet = new FrmSettings();
                frmSet.ImpostazioniModificate += FrmSet_ImpostazioniModificate;
                frmSet.ShowDialog();
            }


            // Both handlers are attached before GetVersionInfo so the result of the check is not
            // missed. The error handler does nothing.
            upgradeManager.UpgradeInfoObtained += UpgradeManager_UpgradeInfoObtained;
            upgradeManager.UpgradeInfoError += UpgradeManager_UpgradeInfoError;
            upgradeManager.GetVersionInfo();
        }

        private void UpgradeManager_UpgradeInfoError(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When a newer version is reported, the update dialog opens with the shared manager passed
        /// by reference.
        /// </summary>
        private void UpgradeManager_UpgradeInfoObtained(object sender, EventArgs e)
        {
            if (upgradeManager.NewVersionAvailable())
            {
                FrmAggiornamenti frmAggiornamenti = new FrmAggiornamenti(ref upgradeManager);
                frmAggiornamenti.ShowDialog();

                // A true dialog result closes the main window, which also runs Window_Closing and
                // saves the placement.
                if (frmAggiornamenti.DialogResult == true)
                {
                    this.Close();
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While minimised, Left/Top/Width/Height do not describe the normal window, so
            // RestoreBounds is saved instead. The next start then reopens at the last normal
            // position and size.
            Rect bounds = this.WindowState == WindowState.Minimized ? this.RestoreBounds : new Rect(this.Left, this.Top, this.Width, this.Height);
            set.AppLocation = new System.Drawing.Point((int)bounds.Left, (int)bounds.Top);
            set.AppSize = new System.Drawing.Size((int)bounds.Width, (int)bounds.Height);
            set.Save();
        }


        //TEMA E LINGUA
        private void ImpostaTema()
        {
            // Theme value 0 selects the light theme, and any other value selects the dark one.
            if (ClsApplication.Theme == 0)
                ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
            else
                ThemeManager.Current.ApplicationTheme = ApplicationTheme.Dark;
        }


        //LINGUA
        private void Lang_LinguaModificata(object sender, EventArgs e)
        {
            // Runs after every language change, including the first one made in Window_Loaded.
            Console.WriteLine(Lang.LinguaCorrente);
            ImpostaMessaggi();
        }

        private void ImpostaMessaggi()
        {

        }

        private void ShowActivityIndicator(bool visible)
        {
            // Goes through the dispatcher so the load thread can call it. On the UI thread the
            // call runs directly.
            Application.Current.Dispatcher.Invoke(() => { LoadingIndicator.IsActive = visible; });
        }


        //CARICAMENTO STRUTTURE
        private void AvviaCaricamentoCartella(string Path)
        {
            // Two guards: the flag covers the time before the thread starts, and the thread state
            // covers a load still running. In either case the request is dropped, not delayed.
            if (CaricamentoInCorso == true) { return; }
            if (ThrCaricaCartelle != null) { if (ThrCaricaCartelle.ThreadState == System.Threading.ThreadState.Running) { return; } }
            ShowActivityIndicator(true);
            CaricamentoInCorso = true;
            // The folder path is passed as the thread's start parameter. IsBackground keeps the
            // thread from holding the process open at exit, and the thread uses an STA apartment.
            ThrCaricaCartelle = new Thread(CaricaStrutturaCartelle);
            ThrCaricaCartelle.IsBackground = true;
            ThrCaricaCartelle.SetApartmentState(ApartmentState.STA);
            ThrCaricaCartelle.Start(Path);
        }

        private void CancellaCtlFileProgramma()
        {
            // Detaches the handlers from every tile before clearing the panel. It runs through the
            // dispatcher so the load thread can call it.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (VIEW_MINI_PANELS == true)
                {
                    // The cast type follows VIEW_MINI_PANELS, so this must run while the flag
                    // still matches the tiles that are on screen.
                    foreach (CtlFileProgrammaMini ctl in FlexPanel.Children)
                    {
                        ctl.CtlAzione -= CtlMini_CtlAzione;
                        ctl.CtlSelezione -= CtlMini_CtlSelezione;
                        ctl.CtlSpostaFile -= CtlMini_CtlSpostaFile;
                    }
                }
                else
                {
                    foreach (CtlFileProgramma ctl in FlexPanel.Children)
                    {
                        ctl.CtlAzione -= Ctl_CtlAzione;
                        ctl.CtlSelezione -= Ctl_CtlSelezione;
                        ctl.CtlSpostaFile -= Ctl_CtlSpostaFile;
                    }
                }

                FlexPanel.Children.Clear();
                GC.Collect();
            }));
        }

        /// <summary>
        /// Background body of a folder load. Tile order is the back entry first, then subfolders,
        /// then recognised files. Each entry is added in its own synchronous dispatcher call, so
        /// tiles appear one by one.
        /// </summary>
        private void CaricaStrutturaCartelle(object Param)
        {
            try
            {
                string rootFolder = (string)Param;

                // Recorded before anything is listed, so the watcher and every later action target
                // this folder even if listing fails part way.
                CurrentDirectoryLevelPath = rootFolder;
                SetFileWatcher(CurrentDirectoryLevelPath);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Old tiles are removed, and the path label updated, before new ones are
                    // added.
                    if (FlexPanel.Children.Count > 0)
                    {
                        CancellaCtlFileProgramma();
                    }
                    //Aggiorno il percorso
                    LbPercorsoCorrente.Content = rootFolder;
                }));

                //Aggiungo la cartella Indietro solo se non ho raggiunto la root folder
                if (rootFolder != ClsApplication.FileRootFolder)
                {
                    // The back entry is omitted only when the path equals the configured root
                    // string exactly.
                    DirectoryInfo rootInfo = new DirectoryInfo(rootFolder);

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (VIEW_MINI_PANELS == true)
                        {
                            // The back entry uses Tipo -1 and the parent's full path, so its
                            // action navigates up. Its label text comes from Lang.Messaggio.
                            CtlFileProgrammaMini SubDir = new CtlFileProgrammaMini(Lang.Messaggio(10), -1, rootInfo.Parent.FullName);
                            SubDir.CtlSelezione += new EventHandler(CtlMini_CtlSelezione);
                            SubDir.CtlAzione += new EventHandler(CtlMini_CtlAzione);
                            SubDir.CtlSpostaFile += new EventHandler(CtlMini_CtlSpostaFile);
                            FlexPanel.Children.Add(SubDir);
                        }
                        else
                        {
                            CtlFileProgramma SubDir = new CtlFileProgramma(Lang.Messaggio(10), -1, rootInfo.Parent.FullName);
                            SubDir.CtlSelezione += new EventHandler(Ctl_CtlSelezione);
                            SubDir.CtlAzione += new EventHandler(Ctl_CtlAzione);
                            SubDir.CtlSpostaFile += new EventHandler(Ctl_CtlSpostaFile);
                            FlexPanel.Children.Add(SubDir);
                        }
                    }));
                }

                // Elenco delle sottocartelle
                DirectoryInfo rootInfo1 = new DirectoryInfo(rootFolder);
                // Subfolders become Tipo 0 tiles that navigate into the folder when their action
                // fires. They also accept moved items through CtlSpostaFile.
                DirectoryInfo[] subDirs = rootInfo1.GetDirectories();
                foreach (var dir in subDirs)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (VIEW_MINI_PANELS == true)
                        {
                            CtlFileProgrammaMini SubDir = new CtlFileProgrammaMini(dir.Name, 0, dir.FullName);
                            SubDir.CtlSelezione += new EventHandler(CtlMini_CtlSelezione);
                            SubDir.CtlAzione += new EventHandler(CtlMini_CtlAzione);
                            SubDir.CtlSpostaFile += new EventHandler(CtlMini_CtlSpostaFile);
                            FlexPanel.Children.Add(SubDir);
                        }
                        else
                        {
                            CtlFileProgramma SubDir = new CtlFileProgramma(dir.Name, 0, dir.FullName);
                            SubDir.CtlSelezione += new EventHandler(Ctl_CtlSelezione);
                            SubDir.CtlAzione += new EventHandler(Ctl_CtlAzione);
                            SubDir.CtlSpostaFile += new EventHandler(Ctl_CtlSpostaFile);
                            FlexPanel.Children.Add(SubDir);
                        }
                    }));
                }

                // Elenco dei files
                FileInfo[] Files = rootInfo1.GetFiles();
                // Extension mapping, case-insensitive through ToUpper: .IFP, .IMX, .GTE, .SLT and
                // .WLB give 1, .CSIAUD gives 2, .CSIMAP gives 3, and anything else gives -1.
                // Example: "plant.CsiAud" becomes ".CSIAUD", so Tipo is 2.
                foreach (var f in Files)
                {
                    int Tipo = 0;

                    if (f.Extension.ToUpper() == ".IFP" || f.Extension.ToUpper() == ".IMX" || f.Extension.ToUpper() == ".GTE" || f.Extension.ToUpper() == ".SLT")
                        Tipo = 1;
                    else if (f.Extension.ToUpper() == ".CSIAUD")
                        Tipo = 2;
                    else if (f.Extension.ToUpper() == ".CSIMAP")
                        Tipo = 3;
                    else if (f.Extension.ToUpper() == ".WLB")
                        Tipo = 1;

                    else Tipo = -1;

                    // Unrecognised files get no tile. File tiles get no CtlSpostaFile handler, so
                    // only folder and back tiles act as move targets.
                    if (Tipo > 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (VIEW_MINI_PANELS == true)
                            {
                                CtlFileProgrammaMini SubFile = new CtlFileProgrammaMini(f.Name, Tipo, f.FullName);
                                SubFile.CtlSelezione += new EventHandler(CtlMini_CtlSelezione);
                                SubFile.CtlAzione += new EventHandler(CtlMini_CtlAzione);
                                FlexPanel.Children.Add(SubFile);
                            }
                            else
                            {
                                CtlFileProgramma SubFile = new CtlFileProgramma(f.Name, Tipo, f.FullName);
                                SubFile.CtlSelezione += new EventHandler(Ctl_CtlSelezione);
                                SubFile.CtlAzione += new EventHandler(Ctl_CtlAzione);
                                FlexPanel.Children.Add(SubFile);
                            }
                        }));
                    }
                }
                ShowActivityIndicator(false);
                CaricamentoInCorso = false;
            }
            catch (Exception) { ShowActivityIndicator(false); CaricamentoInCorso = false; }
        }

        /// <summary>
        /// Starts the external program registered for the file's extension, passing the full path
        /// as its single argument. A missing file, or any exception from Start, ends the method
        /// quietly.
        /// </summary>
        private void EsecuzioneFile(string fName)
        {
            try
            {
                if (!File.Exists(fName))
                {
                    return;
                }

                Process p = new Process();

                // The extension test is case-insensitive. The program is chosen by extension, with
                // .IMX and .GTE sharing the same program.
                if (fName.ToUpper().EndsWith(".IMX"))
                {
                    p.StartInfo.ArgumentList.Add(fName);
                    p.StartInfo.FileName = "ImxGate.exe";
                }
                else if (fName.ToUpper().EndsWith(".GTE"))
                {
                    p.StartInfo.ArgumentList.Add(fName);
                    p.StartInfo.FileName = "ImxGate.exe";
                }
                else if (fName.ToUpper().EndsWith(".IFP"))
                {
                }
                else if (fName.ToUpper().EndsWith(".SLT"))
                {
                    p.StartInfo.ArgumentList.Add(fName);
                    p.StartInfo.FileName = "Solo.exe";
                }
                else if (fName.ToUpper().EndsWith(".CSIAUD"))
                {
                    p.StartInfo.ArgumentList.Add(fName);
                    p.StartInfo.FileName = "RoboVoice3.exe";
                }
                else if (fName.ToUpper().EndsWith(".WLB"))
                {
                    p.StartInfo.ArgumentList.Add(fName);
                    p.StartInfo.FileName = "WlinkBridgeZENLELIX.exe";
                }
                else if (fName.ToUpper().EndsWith(".CSIMAP"))
                {

                }

                // The program file name carries no directory, so it is looked up the way
                // Process.Start resolves a bare name.
                p.Start();
            }
            catch (Exception)
            {
                return;
            }


        }


        //CONTROLLO FILE
        private void Ctl_CtlSpostaFile(object sender, EventArgs e)
        {
            // A tile raises this when something is moved onto it. PathToMove is the dragged item
            // and Percorso is the target folder.
            CtlFileProgramma clk = (CtlFileProgramma)sender;

            if (clk == null)
            {
                return;
            }

            try
            {

                // Files and folders keep their name under the target. Example: PathToMove
                // "D:\a\x.slt" with Percorso "D:\b" moves the file to "D:\b\x.slt". The panel
                // refreshes through the watcher events, and move errors are swallowed.
                if (File.Exists(clk.PathToMove))
                {
                    FileInfo Fobj = new FileInfo(clk.PathToMove);
                    string FilePath = System.IO.Path.Combine(clk.Percorso, Fobj.Name);
                    File.Move(clk.PathToMove, FilePath);
                }
                else if (Directory.Exists(clk.PathToMove))
                {
                    DirectoryInfo DirObj = new DirectoryInfo(clk.PathToMove);
                    string FilePath = System.IO.Path.Combine(clk.Percorso, DirObj.Name);
                    Directory.Move(clk.PathToMove, FilePath);
                }

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Back tiles (-1) and folder tiles (0) both navigate by loading their path. File tiles of
        /// any other Tipo are run.
        /// </summary>
        private void Ctl_CtlAzione(object sender, EventArgs e)
        {
            CtlFileProgramma clk = (CtlFileProgramma)sender;
            if (clk == null)
            {
                return;
            }

            if (clk.Tipo == -1)
            {
                AvviaCaricamentoCartella(clk.Percorso);
            }
            else if (clk.Tipo == 0)
            {
                AvviaCaricamentoCartella(clk.Percorso);
            }
            else
            {
                EsecuzioneFile(clk.Percorso);
            }
        }

        /// <summary>
        /// Keeps at most one tile selected by deselecting every selected tile except the sender.
        /// </summary>
        private void Ctl_CtlSelezione(object sender, EventArgs e)
        {
            foreach (CtlFileProgramma ctl in FlexPanel.Children)
            {
                if ((ctl.Selezionato == true) && (ctl != (CtlFileProgramma)sender))
                {
                    ctl.Deseleziona();
                }
            }
        }

        //CONTROLLO FILE MINI
        private void CtlMini_CtlSpostaFile(object sender, EventArgs e)
        {
            // Same move logic as Ctl_CtlSpostaFile, for mini tiles.
            CtlFileProgrammaMini clk = (CtlFileProgrammaMini)sender;
            if (clk == null)
            {
                return;
            }

            try
            {
                if (File.Exists(clk.PathToMove))
                {
                    FileInfo Fobj = new FileInfo(clk.PathToMove);
                    string FilePath = System.IO.Path.Combine(clk.Percorso, Fobj.Name);
                    File.Move(clk.PathToMove, FilePath);
                }
                else if (Directory.Exists(clk.PathToMove))
                {
                    DirectoryInfo DirObj = new DirectoryInfo(clk.PathToMove);
                    string FilePath = System.IO.Path.Combine(clk.Percorso, DirObj.Name);
                    Directory.Move(clk.PathToMove, FilePath);
                }

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Same navigation and run rules as Ctl_CtlAzione, for mini tiles.
        /// </summary>
        private void CtlMini_CtlAzione(object sender, EventArgs e)
        {
            CtlFileProgrammaMini clk = (CtlFileProgrammaMini)sender;
            if (clk == null) return;

            if (clk.Tipo == -1)
            {
                AvviaCaricamentoCartella(clk.Percorso);
            }
            else if (clk.Tipo == 0)
            {
                AvviaCaricamentoCartella(clk.Percorso);
            }
            else
            {
                EsecuzioneFile(clk.Percorso);
            }
        }

        /// <summary>
        /// Single-selection rule for mini tiles.
        /// </summary>
        private void CtlMini_CtlSelezione(object sender, EventArgs e)
        {
            foreach (CtlFileProgrammaMini ctl in FlexPanel.Children)
            {
                if ((ctl.Selezionato == true) && (ctl != (CtlFileProgrammaMini)sender))
                {
                    ctl.Deseleziona();
                }
            }
        }


        //GESTIONE DRAG & DROP
        private void FlexPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only clicks on the bare panel clear the selection. Clicks that started on a tile
            // have that tile as OriginalSource and are ignored here.
            if (e.OriginalSource != sender) return;

            if (VIEW_MINI_PANELS == true)
            {
                foreach (CtlFileProgrammaMini ctl in FlexPanel.Children)
                {
                    if (ctl.Selezionato == true)
                    {
                        ctl.Deseleziona();
                    }
                }
            }
            else
            {
                foreach (CtlFileProgramma ctl in FlexPanel.Children)
                {
                    if (ctl.Selezionato == true)
                    {
                        ctl.Deseleziona();
                    }
                }
            }
        }

        private void BtApplicationSettings_Click(object sender, RoutedEventArgs e)
        {
            // The settings button shows no page of its own. It opens its context menu, whose items
            // are handled below.
            BtApplicationSettings.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Runs after the settings dialog saves. It reapplies the theme, then either redraws the
        /// tiles or reloads from the root.
        /// </summary>
        private void FrmSet_ImpostazioniModificate(object sender, EventArgs e)
        {
            ImpostaTema();
            ImpostaMessaggi();


            // Redraw only if the shown path still contains the root as a substring and tiles
            // exist. Example: root changed from "D:\Prog" to "E:\Data" while "D:\Prog\Sub" is
            // shown, so the check fails and the new root loads.
            if ((CurrentDirectoryLevelPath.Contains(ClsApplication.FileRootFolder)) && (FlexPanel.Children.Count > 0))
            {
                if (VIEW_MINI_PANELS == true)
                {
                    foreach (CtlFileProgrammaMini ctl in FlexPanel.Children)
                    {
                        ctl.InvalidateVisual();
                    }
                }
                else
                {
                    foreach (CtlFileProgramma ctl in FlexPanel.Children)
                    {
                        ctl.InvalidateVisual();
                    }
                }
            }
            else if (ClsApplication.FileRootFolder != "")
            {
                // Also covers the first run, when the panel is still empty after the dialog.
                AvviaCaricamentoCartella(ClsApplication.FileRootFolder);
            }
            //Se variata la cartella radice ed è visibile la cartella radice, forzo il refresh

        }

        /// <summary>
        /// Opens the settings dialog without blocking the main window. Its changes arrive through
        /// the same ImpostazioniModificate handler.
        /// </summary>
        private void MnImpostazioniApplicazione_Click(object sender, RoutedEventArgs e)
        {
            FrmSettings frmSet = new FrmSettings();
            frmSet.ImpostazioniModificate += FrmSet_ImpostazioniModificate;
            frmSet.Show();

        }

        private void MnImportaFile_Click(object sender, RoutedEventArgs e)
        {
            new FrmImport().ShowDialog();
        }

        /// <summary>
        /// The watcher is created on the first call. Later calls only change Path, so the four
        /// handlers stay attached exactly once.
        /// </summary>
        private void SetFileWatcher(string folderPath)
        {
            if (FsWatcher == null)
            {
                // With IncludeSubdirectories, a change at any depth below the shown folder
                // triggers a reload of the shown level.
                FsWatcher = new FileSystemWatcher(folderPath);
                FsWatcher.EnableRaisingEvents = true;
                FsWatcher.IncludeSubdirectories = true;

                FsWatcher.Created += FsWatcher_Created;
                FsWatcher.Changed += FsWatcher_Changed;
                FsWatcher.Renamed += FsWatcher_Renamed;
                FsWatcher.Deleted += FsWatcher_Deleted;
            }
            else FsWatcher.Path = folderPath;
        }

        /// <summary>
        /// All four watcher events reload the current level. Events that arrive during a load are
        /// dropped by the guard in AvviaCaricamentoCartella.
        /// </summary>
        private void FsWatcher_Created(object sender, FileSystemEventArgs e)
        {
            AvviaCaricamentoCartella(CurrentDirectoryLevelPath);
        }

        private void FsWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            AvviaCaricamentoCartella(CurrentDirectoryLevelPath);
        }

        private void FsWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            AvviaCaricamentoCartella(CurrentDirectoryLevelPath);
        }

        private void FsWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            AvviaCaricamentoCartella(CurrentDirectoryLevelPath);
        }


        /// <summary>
        /// Shows the Move cursor when at least one dropped item is a folder or a file with an
        /// extension the loader recognises. Otherwise dropping is refused.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                bool Trovato = false;
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];

                // A single match among several items is enough to allow the drop.
                if (files != null && files.Length != 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        //Controllo le estensioni
                        if (File.Exists(files[i]))
                        {
                            FileInfo FileInfo = new FileInfo(files[i]);
                            if (FileInfo.Extension.ToUpper() == ".IFP") Trovato = true;
                            if (FileInfo.Extension.ToUpper() == ".IMX") Trovato = true;
                            if (FileInfo.Extension.ToUpper() == ".GTE") Trovato = true;
                            if (FileInfo.Extension.ToUpper() == ".SLT") Trovato = true;
                            if (FileInfo.Extension.ToUpper() == ".WLB") Trovato = true;
                            if (FileInfo.Extension.ToUpper() == ".CSIAUD") Trovato = true;
                            if (FileInfo.Extension.ToUpper() == ".CSIMAP") Trovato = true;
                        }

                        //Se il drop .. è una cartella, ok
                        if (Directory.Exists(files[i])) Trovato = true;
                    }
                }
                if (Trovato) e.Effects = DragDropEffects.Move;
                else e.Effects = DragDropEffects.None;
            }

            // Marked handled in both cases, so the event does not travel further.
            e.Handled = true;
        }



        /// <summary>
        /// Moves each dropped file or folder into the shown folder under its own name. Unlike
        /// OnDragEnter, no extension filter is applied here.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];

                if (files != null && files.Length != 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        // Each item has its own try, so one failing move does not stop the others.
                        // The panel refreshes through the watcher events.
                        try
                        {
                            if (File.Exists(files[i]))
                            {
                                FileInfo FileInfo = new FileInfo(files[i]);
                                string Target = System.IO.Path.Combine(CurrentDirectoryLevelPath, FileInfo.Name);
                                File.Move(FileInfo.FullName, Target);
                            }
                            if (Directory.Exists(files[i]))
                            {
                                DirectoryInfo DirInfo = new DirectoryInfo(files[i]);
                                string Target = System.IO.Path.Combine(CurrentDirectoryLevelPath, DirInfo.Name);
                                Directory.Move(DirInfo.FullName, Target);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// The new-item dialog receives the shown folder. If it returns a non-empty path, that file
        /// is run at once.
        /// </summary>
        private void BtNuovaProgrammazione_Click(object sender, RoutedEventArgs e)
        {
            FrmNuovaCentrale frmNuova = new FrmNuovaCentrale(CurrentDirectoryLevelPath);
            frmNuova.ShowDialog();
            if ((frmNuova.NewFilePath != null) && (frmNuova.NewFilePath != ""))
                EsecuzioneFile(frmNuova.NewFilePath);
        }

        private void BtCreaCartella_Click(object sender, RoutedEventArgs e)
        {
            FrmNuovaCartella frmCartella = new FrmNuovaCartella(true);
            if (frmCartella.ShowDialog() == true)
            {
                string FilePath = System.IO.Path.Combine(CurrentDirectoryLevelPath, frmCartella.Testo);
                // The folder is created under the shown folder only if it does not exist yet. The
                // watcher event then reloads the panel.
                if (!Directory.Exists(FilePath)) Directory.CreateDirectory(FilePath);
            }
        }

        /// <summary>
        /// Deletes selected tiles after a yes/no confirmation whose text comes from Lang.Messaggio.
        /// Folders are deleted recursively with all their contents.
        /// </summary>
        private void BtCancellaCartella_Click(object sender, RoutedEventArgs e)
        {
            if (VIEW_MINI_PANELS == true)
            {
                foreach (CtlFileProgrammaMini ctl in FlexPanel.Children)
                {
                    if (ctl.Selezionato == true)
                    {
                        // A selected back tile ends the whole method, so the parent folder is
                        // never deleted from here.
                        if (ctl.Tipo == -1) return;

                        try
                        {
                            if (ctl.Tipo == 0)
                            {
                                if (MessageBox.Show($"{Lang.Messaggio(10000)}", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    Directory.Delete(ctl.Percorso, true);
                                }
                            }
                            else
                            {
                                if (MessageBox.Show($"{Lang.Messaggio(10001)}", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    File.Delete(ctl.Percorso);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error message is appended to logs.txt, a relative path resolved
                            // against the process working directory.
                            File.AppendAllText("logs.txt", ex.Message);
                        }

                    }
                }
            }
            else
            {
                foreach (CtlFileProgramma ctl in FlexPanel.Children)
                {
                    if (ctl.Selezionato == true)
                    {
                        if (ctl.Tipo == -1) return;

                        try
                        {
                            if (ctl.Tipo == 0)
                            {
                                if (MessageBox.Show($"{Lang.Messaggio(10000)}", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    Directory.Delete(ctl.Percorso, true);
                                }
                            }
                            else
                            {
                                if (MessageBox.Show($"{Lang.Messaggio(10001)}", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    File.Delete(ctl.Percorso);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText("logs.txt", ex.Message);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Renames the first selected tile found, then returns. The name comes from the same dialog
        /// used for new folders, prefilled with the current name.
        /// </summary>
        private void BtRinomina_Click(object sender, RoutedEventArgs e)
        {
            if (VIEW_MINI_PANELS == true)
            {
                foreach (CtlFileProgrammaMini ctl in FlexPanel.Children)
                {
                    if (ctl.Selezionato == true)
                    {
                        try
                        {
                            if (ctl.Tipo == -1) return;

                            FrmNuovaCartella frmCartella = new FrmNuovaCartella(ctl.Nome, false);
                            if (frmCartella.ShowDialog() == true)
                            {
                                string newName = frmCartella.Testo;
                                if (ctl.Tipo == 0)
                                {
                                    // GetDirectoryName of the tile's path gives its parent, so the
                                    // item stays in place. Example: "D:\Prog\Old" renamed to "New"
                                    // becomes "D:\Prog\New".
                                    string newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ctl.Percorso), newName);
                                    Directory.Move(ctl.Percorso, newPath);
                                }
                                else
                                {
                                    string newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ctl.Percorso), newName);
                                    File.Move(ctl.Percorso, newPath);
                                }
                            }
                            // Returns after the first selected tile whether or not the dialog was
                            // confirmed.
                            return;
                        }
                        catch (Exception _err)
                        {
                            File.AppendAllText("logs.txt", _err.Message);
                            return;
                        }

                    }
                }
            }
            else
            {
                foreach (CtlFileProgramma ctl in FlexPanel.Children)
                {
                    if (ctl.Selezionato == true)
                    {
                        try
                        {
                            if (ctl.Tipo == -1) return;

                            FrmNuovaCartella frmCartella = new FrmNuovaCartella(ctl.Nome, false);
                            if (frmCartella.ShowDialog() == true)
                            {
                                string newName = frmCartella.Testo;
                                if (ctl.Tipo == 0)
                                {
                                    string newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ctl.Percorso), newName);
                                    Directory.Move(ctl.Percorso, newPath);
                                }
                                else
                                {
                                    string newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ctl.Percorso), newName);
                                    File.Move(ctl.Percorso, newPath);
                                }
                            }
                            return;
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
            }
        }
        private void BtCloud_Click(object sender, RoutedEventArgs e)
        {
            new FrmCentraliCloud().Show();
        }

        /// <summary>
        /// Order matters: the panel is cleared while the flag still matches the tiles present,
        /// since the clearing loop casts by the flag. The folder then reloads with the new tile
        /// type.
        /// </summary>
        private void ChkViewLittle_Checked(object sender, RoutedEventArgs e)
        {
            CancellaCtlFileProgramma();
            VIEW_MINI_PANELS = true;

            AvviaCaricamentoCartella(CurrentDirectoryLevelPath);
        }

        /// <summary>
        /// Same order as ChkViewLittle_Checked, switching back to full-size tiles.
        /// </summary>
        private void ChkViewLittle_Unchecked(object sender, RoutedEventArgs e)
        {
            CancellaCtlFileProgramma();
            VIEW_MINI_PANELS = false;

            AvviaCaricamentoCartella(CurrentDirectoryLevelPath);
        }

        /// <summary>
        /// Launches an external program by bare file name. A failed start is logged to logs.txt.
        /// </summary>
        private void BtScanner_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("ZenlelixScanner.exe");
            }
            catch (Exception ex)
            {
                File.AppendAllText("logs.txt", ex.Message);
            }
        }

        /// <summary>
        /// Opens the system file explorer on the path shown in the label, which is the folder of
        /// the last load.
        /// </summary>
        private void BtOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LbPercorsoCorrente.Content != null)
                {
                    string explorePath = (string)LbPercorsoCorrente.Content;
                    Process.Start("explorer.exe", new[] { explorePath });
                }
            }
            catch (Exception ex)
            {
                File.AppendAllText("logs.txt", ex.Message);
            }
        }
    }
}
