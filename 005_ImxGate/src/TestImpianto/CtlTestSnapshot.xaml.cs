/*
 * Lists the channels whose device has a camera, asks the central unit how many snapshots each
 * holds, lists the snapshot names for the chosen channel and year, downloads single images and can
 * trigger a new snapshot. Button, tree, combo and reply handlers put object[] requests on a
 * synchronized queue. A 100 ms timer hands one request at a time to
 * ClsApplication.Centrale.AddCommand and sets TIMER_BUSY, so nothing more is sent until
 * SnapshotCommandEvent or ErrorEvent clears it. The reply handler updates the tree, thumbnail
 * panel and main image on the dispatcher, and can queue follow-ups: a NEW reply queues ASK_NEW,
 * and an ASK_NEW reply queues IMAGE. Downloaded images are cached as files named after the
 * snapshot and reused on later clicks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Collections;
using System.Timers;
using ImxGate.Cls;

namespace ImxGate.TestImpianto
{
    public partial class CtlTestSnapshot : UserControl
    {
        /// <summary>
        /// Pending requests. Element 0 is the SNAPSHOT_COMMAND_TYPE byte and element 1 the channel
        /// byte; IMAGE adds the snapshot name, and NOMI adds the count and the year. It is
        /// synchronized because the timer thread dequeues while UI and reply handlers enqueue.
        /// </summary>
        Queue CommandQueue = Queue.Synchronized(new Queue());
        System.Timers.Timer TmrCommand = new System.Timers.Timer();
        bool formLoaded;
        /// <summary>
        /// True from the moment a request is dequeued until a reply, an error or a year change
        /// clears it, so only one request is outstanding.
        /// </summary>
        bool TIMER_BUSY;

        /// <summary>
        /// Years are kept as an offset from 2000, so 2024 is stored as 24 and fits in a byte. This
        /// value goes into NOMI requests and changes with the combo.
        /// </summary>
        byte snapshot_year_request = (byte)(DateTime.Now.Year - 2000);
        byte snapshot_max_year = (byte)(DateTime.Now.Year - 2000);

        System.Windows.Controls.Image LastThumbNail;

        string LastImageName = "";

        /// <summary>
        /// Cache folder for downloaded images, under the user's roaming application data.
        /// </summary>
        string ImageFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ImxGate", "Snapshot");

        public CtlTestSnapshot()
        {
            this.InitializeComponent();
        }

        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread and keeps firing every 100 ms once started,
            // even when the queue is empty.
            TmrCommand.Interval = 100;
            TmrCommand.Elapsed += TmrCommand_Elapsed;
            // Creates the cache folder if it is missing, so later writes have somewhere to go.
            Directory.CreateDirectory(ImageFolder);
            ClsApplication.Centrale.SnapshotCommandEvent += Centrale_SnapshotCommandEvent;
            ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;

            // The order matters: CaricaNumeroSnapshot walks the tree that AddChannels builds.
            // formLoaded is set last, so selection events raised while the combo and tree are
            // filled are ignored.
            SetCombo();
            AddChannels();
            CaricaNumeroSnapshot();

            formLoaded = true;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            TmrCommand.Elapsed -= TmrCommand_Elapsed;
            ClsApplication.Centrale.SnapshotCommandEvent -= Centrale_SnapshotCommandEvent;
        }

        private void SetCombo()
        {
            ComboYears.Items.Clear();
            // Adds one item for each year from 2018 to the current year, with the year offset in
            // Tag, then selects the last one, the current year.
            for (int a = 18; a <= snapshot_max_year; a++)
            {
                ComboBoxItem dr = new ComboBoxItem();
                dr.Tag = (byte)a;
                dr.Content = "Anno " + (2000 + a).ToString();
                ComboYears.Items.Add(dr);
            }
            ComboYears.SelectedItem = ComboYears.Items[ComboYears.Items.Count - 1];
        }

        private void AddChannels()
        {
            try
            {
                TreeViewChannels.Items.Clear();
                for (int a = 0; a < ClsApplication.Centrale.MaxCanali; a++)
                {
                    // Only channels whose configured device has a camera get a node; Tag holds the
                    // channel index, and NUL characters in the name are turned into spaces and
                    // trimmed.
                    if (ClsApplication.DetectorHasCamera(ClsApplication.Centrale.prog.PrgCanaleDispositivo[a]))
                    {
                        TreeViewItem ObjTn = new TreeViewItem();
                        ObjTn.Header = ClsApplication.GetChannelName(a).Replace('\0', ' ').Trim();
                        ObjTn.Tag = (byte)a;
                        ObjTn.Selected += Tn_Selected;
                        TreeViewChannels.Items.Add(ObjTn);
                    }
                }
            }
            catch (Exception Err)
            {
                ClsApplication.SaveLogsFile("Snapshot", "Addchannels", "-", Err.Message, false);
            }
        }

        private void CaricaNumeroSnapshot()
        {
            try
            {
                foreach (TreeViewItem Tn in TreeViewChannels.Items)
                {
                    // Leaves each node without children, since Tn_Selected and
                    // IncrementaNumeroSnapshot do nothing for a node that has children.
                    Tn.Items.Clear();
                    object[] command = new object[2];
                    command[0] = (byte)ImxGate.Cls.DefClsCentrale.SNAPSHOT_COMMAND_TYPE.NUMERO;
                    command[1] = (byte)Tn.Tag;
                    // One NUMERO request per listed channel; each reply writes that channel's
                    // count into its header.
                    CommandQueue.Enqueue(command);
                }
                TmrCommand.Start();
            }
            catch (Exception Err)
            {
                ClsApplication.SaveLogsFile("Snapshot", "CaricaNumeroSnapshot", "-", Err.Message, false);
            }
        }

        private void TmrCommand_Elapsed(object sender, ElapsedEventArgs e)
        {
            object command = null;
            // The check and the dequeue share a lock, so two overlapping ticks cannot both take a
            // request. AddCommand is called outside the lock.
            lock (CommandQueue.SyncRoot)
            {
                if (TIMER_BUSY)
                {
                    return;
                }
                if (CommandQueue.Count > 0)
                {
                    TIMER_BUSY = true;
                    command = CommandQueue.Dequeue();
                }
            }
            if (command != null)
            {
                ClsApplication.Centrale.AddCommand((byte)ImxGate.Cls.DefClsCentrale.COMMAND.SNAPSHOT, command);
            }
        }

        private void Centrale_ErrorEvent(object sender, EventArgs e)
        {
            // Drops every pending request and frees the busy flag, so the next user action can be
            // sent.
            CommandQueue.Clear();
            TIMER_BUSY = false;
            ClsApplication.HideProgress();
        }

        private void Centrale_SnapshotCommandEvent(object sender, EventArgs e)
        {
            try
            {
                // Cleared at the start and again at the end, so the queue is freed even when
                // handling throws.
                TIMER_BUSY = false;
                var data = ClsApplication.Centrale.temp.SnapshotData.result;
                // AuxObject is the object[] this control queued; element 1 tells which channel the
                // reply belongs to.
                object[] comanddata = (object[])ClsApplication.Centrale.currentCommand.AuxObject;
                byte chNum = (byte)comanddata[1];

                switch (data.Key)
                {
                    case (byte)DefClsCentrale.SNAPSHOT_COMMAND_TYPE.NONE:
                        {
                            ClsApplication.HideProgress();
                            break;
                        }
                    case (byte)DefClsCentrale.SNAPSHOT_COMMAND_TYPE.NUMERO:
                        {
                            ClsApplication.HideProgress();
                            byte[] content = (byte[])data.Value;
                            // Little-endian 16-bit count: content {0x2C, 0x01} gives 44 + 256 =
                            // 300, and the header becomes "name [300]", the form Tn_Selected later
                            // parses.
                            ushort SnapNumber = (ushort)(content[0] + (content[1] << 8));
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                foreach (TreeViewItem ObjTn in TreeViewChannels.Items)
                                {
                                    if ((byte)ObjTn.Tag == chNum)
                                    {
                                        ObjTn.Header = ClsApplication.GetChannelName(chNum) + " [" + SnapNumber.ToString() + "]";
                                    }
                                }
                            }));
                            break;
                        }
                    case (byte)DefClsCentrale.SNAPSHOT_COMMAND_TYPE.NOMI:
                        {
                            ClsApplication.HideProgress();
                            List<string> names = (List<string>)data.Value;
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                StackPnlImages.Children.Clear();
                                if (names.Count() > 0)
                                {
                                    foreach (string S in names)
                                    {
                                        // Each name is cut at its first NUL. Inserting at index 0
                                        // puts the last name received first on screen.
                                        string name = S.Substring(0, S.IndexOf('\0'));
                                        Button Bt = GetButtonImage(name);
                                        StackPnlImages.Children.Insert(0, Bt);
                                    }
                                }
                            }));
                            break;
                        }
                    case (byte)DefClsCentrale.SNAPSHOT_COMMAND_TYPE.IMAGE:
                        {
                            ClsApplication.HideProgress();
                            byte[] img = (byte[])data.Value;
                            bool error = false;
                            // A missing or empty image is reported to the user instead of being
                            // cached or shown.
                            if (img == null)
                            {
                                error = true;
                            }
                            else if (img.Length == 0)
                            {
                                error = true;
                            }
                            if (!error)
                            {
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                               {
                                   // The picture is cached under the name carried by the IMAGE
                                   // request that Bt_Click or the ASK_NEW reply queued.
                                   var cachePath = GetCachePath((string)comanddata[2]);
                                   // The file is written only when the name resolves inside the
                                   // cache folder.
                                   if (cachePath != null)
                                   {
                                       File.WriteAllBytes(cachePath, img);
                                   }
                                   BitmapImage bmp = new BitmapImage();
                                   using (var ms = new System.IO.MemoryStream(img))
                                   {
                                       bmp.BeginInit();
                                       bmp.StreamSource = ms;
                                       // OnLoad decodes the whole image during EndInit, so the
                                       // MemoryStream can be disposed right after.
                                       bmp.CacheOption = BitmapCacheOption.OnLoad;
                                       bmp.EndInit();
                                   }
                                   // Replies for a name other than the last one requested are
                                   // cached but not shown, so a late reply cannot replace the
                                   // image the user asked for.
                                   if ((string)comanddata[2] == LastImageName)
                                   {
                                       ImgSnap.Source = bmp;
                                   }
                                   if (LastThumbNail != null && (string)comanddata[2] == LastImageName)
                                   {
                                       LastThumbNail.Source = bmp; //Thumbnail
                                   }
                               }));
                            }
                            else
                            {
                                ClsApplication.HideProgress();
                                ClsApplication.ShowMessage("Immagine non disponibile", false);
                            }
                            break;
                        }
                    case (byte)DefClsCentrale.SNAPSHOT_COMMAND_TYPE.NEW:
                        {
                            // The NEW reply keeps the progress indicator up and queues ASK_NEW on
                            // the same channel to learn the new snapshot's name.
                            object[] command = new object[2];
                            command[0] = (byte)ImxGate.Cls.DefClsCentrale.SNAPSHOT_COMMAND_TYPE.ASK_NEW;
                            command[1] = chNum;
                            CommandQueue.Enqueue(command);
                            break;
                        }
                    case (byte)DefClsCentrale.SNAPSHOT_COMMAND_TYPE.ASK_NEW:
                        {
                            string SnapName = (string)data.Value;
                            // An empty name means no snapshot was produced.
                            if (SnapName != "")
                            {
                                SnapName = SnapName.Substring(0, SnapName.IndexOf('\0'));
                                // The new name and its thumbnail become the IMAGE reply's target,
                                // so the coming download fills both the main image and the new
                                // button.
                                LastImageName = SnapName;
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    Button Bt = GetButtonImage(SnapName);
                                    StackPnlImages.Children.Insert(0, Bt);
                                    LastThumbNail = getPictureBoxFromButton(Bt);
                                }));
                                // Raises the count shown in the selected channel's header by one.
                                IncrementaNumeroSnapshot();
                                object[] command = new object[3];
                                command[0] = (byte)ImxGate.Cls.DefClsCentrale.SNAPSHOT_COMMAND_TYPE.IMAGE;
                                command[1] = chNum;
                                command[2] = SnapName;
                                CommandQueue.Enqueue(command);

                            }
                            else
                            {
                                ClsApplication.HideProgress();
                                ClsApplication.ShowMessage("Immagine non disponibile", false);
                            }
                            break;
                        }
                    default:
                        {
                            ClsApplication.HideProgress();
                            break;
                        }
                }

            }
            catch (Exception Err)
            {
                ClsApplication.HideProgress();
                ClsApplication.SaveLogsFile("Snapshot", "EventoCentrale", "-", Err.Message, false);
            }
            // Frees the queue on every path, including after a caught exception.
            TIMER_BUSY = false;
        }

        /// <summary>
        /// Builds a flat 160x120 button holding a thumbnail of at most 120x80, loaded from the
        /// cache if the file exists and left empty otherwise, plus a label with the name. Tag keeps
        /// the name for Bt_Click.
        /// </summary>
        private Button GetButtonImage(string Nome)
        {
            StackPanel pn = new StackPanel();
            pn.Orientation = Orientation.Vertical;
            System.Windows.Controls.Image Pct = new System.Windows.Controls.Image();
            Pct.MaxWidth = 120;
            Pct.MaxHeight = 80;
            Pct.Margin = new Thickness(0, 0, 0, 5);
            var filename = GetCachePath(Nome);
            if (filename != null && File.Exists(filename))
            {
                byte[] img = File.ReadAllBytes(filename);
                BitmapImage bmp = new BitmapImage();
                using (var ms = new System.IO.MemoryStream(img))
                {
                    bmp.BeginInit();
                    bmp.StreamSource = ms;
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                }
                Pct.Source = bmp;
            }
            else
            {
                Pct.Source = null;
            }
            Label lb = new Label();
            lb.Content = Nome;
            pn.Children.Add(Pct);
            pn.Children.Add(lb);
            //Button
            Button Bt = new Button();
            Bt.Width = 160;
            Bt.Height = 120;
            Bt.Content = pn;
            Bt.Tag = Nome;
            Bt.Margin = new Thickness(5, 5, 5, 5);
            Bt.Background = null;
            Bt.BorderThickness = new Thickness(0, 0, 0, 0);
            Bt.Click += Bt_Click;
            return Bt;
        }

        private void Bt_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem Ch;
            Ch = (TreeViewItem)TreeViewChannels.SelectedItem;
            if (Ch == null)
            {
                return;
            }
            if (sender == null)
            {
                return;
            }
            // The channel is taken from the current tree selection, not from the button.
            byte chNum = (byte)Ch.Tag;
            string filename = (string)((Button)sender).Tag;
            // Set before queuing so only the IMAGE reply for this name is shown. The thumbnail is
            // cleared on a cache hit so a later reply cannot overwrite it.
            LastImageName = filename;
            LastThumbNail = null;
            var filepath = GetCachePath(filename);
            // On a cache hit the image is shown from disk and nothing is sent; otherwise the
            // button's thumbnail becomes the target and an IMAGE request is queued.
            if (filepath != null && File.Exists(filepath))
            {
                byte[] img = File.ReadAllBytes(filepath);
                BitmapImage bmp = new BitmapImage();
                using (var ms = new System.IO.MemoryStream(img))
                {
                    bmp.BeginInit();
                    bmp.StreamSource = ms;
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                }
                ImgSnap.Source = bmp;
            }
            else
            { 
                LastThumbNail = getPictureBoxFromButton(sender);
                object[] command = new object[3];
                command[0] = (byte)ImxGate.Cls.DefClsCentrale.SNAPSHOT_COMMAND_TYPE.IMAGE;
                command[1] = chNum;
                command[2] = filename;
                CommandQueue.Enqueue(command);
                ClsApplication.ShowProgress("Download snapshot", "");
            }
        }

        /// <summary>
        /// Resolves a name against the cache folder and returns the full path only if it stays
        /// inside the folder, compared without regard to case. A name such as "..\x" or a rooted
        /// path yields null, and callers then skip the cache.
        /// </summary>
        private string GetCachePath(string name)
        {
            string baseDir = Path.GetFullPath(ImageFolder);
            string full = Path.GetFullPath(Path.Combine(baseDir, name));
            string prefix = Path.TrimEndingDirectorySeparator(baseDir) + Path.DirectorySeparatorChar;
            return full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? full : null;
        }

        /// <summary>
        /// Relies on the layout from GetButtonImage: a StackPanel as content with the Image as
        /// child 0. Any other shape returns null.
        /// </summary>
        private Image getPictureBoxFromButton(object sender)
        {
            try
            {
                return (Image)((StackPanel)((Button)sender).Content).Children[0];
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void TreeViewChannels_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
        }

        private void Tn_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ignores selections raised while the control is still being filled.
                if (!formLoaded)
                {
                    return;
                }
                if (sender == null)
                {
                    return;
                }
                TreeViewItem Ch = (TreeViewItem)TreeViewChannels.SelectedItem;
                if (Ch == null)
                {
                    return;
                }
                if (Ch.Items.Count > 0)
                {
                    return;
                }

                StackPnlImages.Children.Clear();
                ImgSnap.Source = null;
                byte chNum = (byte)Ch.Tag;
                // Reads the count from the header, e.g. "Cam 1 [12]" gives "12]" after the last
                // '[', then "12", then 12. If the header has no "[n]" yet, the parse throws, the
                // error is logged and nothing is queued.
                UInt16 NumeroSnap = 0;
                string S = Ch.Header.ToString();
                string V = S.Substring(S.LastIndexOf('[') + 1);
                V = V.Substring(0, V.IndexOf(']'));
                NumeroSnap = Convert.ToUInt16(V);

                // The NOMI request carries the channel, the snapshot count and the selected year
                // offset.
                object[] command = new object[4];
                command[0] = (byte)ImxGate.Cls.DefClsCentrale.SNAPSHOT_COMMAND_TYPE.NOMI;
                command[1] = chNum;
                command[2] = NumeroSnap;
                command[3] = snapshot_year_request;
                CommandQueue.Enqueue(command);
                ClsApplication.ShowProgress("Download snapshot", "");
            }
            catch (Exception Err)
            {
                ClsApplication.SaveLogsFile("Snapshot", "TReeView_SelectedItemChanged", "-", Err.Message, false);
            }
        }

        private void IncrementaNumeroSnapshot()
        {
            // Runs on the dispatcher because it is called from the reply handler's thread; it uses
            // the same header parse as Tn_Selected, then rewrites the header with the count plus
            // one.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                TreeViewItem Ch;
                Ch = (TreeViewItem)TreeViewChannels.SelectedItem;
                if (Ch == null)
                {
                    return;
                }
                if (Ch.Items.Count > 0)
                {
                    return;
                }

                byte chNum = (byte)Ch.Tag;
                UInt16 NumeroSnap = 0;
                string S = Ch.Header.ToString();
                string V = S.Substring(S.LastIndexOf('[') + 1);
                V = V.Substring(0, V.IndexOf(']'));
                NumeroSnap = Convert.ToUInt16(V);
                NumeroSnap++;
                Ch.Header = ClsApplication.GetChannelName(chNum) + " [" + NumeroSnap.ToString() + "]";
            }));
        }

        private void BtNewSnap_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TreeViewChannels.SelectedItem == null)
                {
                    return;
                }
                TreeViewItem Ch = (TreeViewItem)TreeViewChannels.SelectedItem;
                byte chNum = (byte)Ch.Tag;
                // Channels whose configured address is above 80 are refused with a message; only
                // those at 80 or below can take a new snapshot.
                if (ClsApplication.Centrale.prog.PrgCanaleIndirizzo[chNum] > 80)
                {
                    ClsApplication.ShowMessage("Disponibile solo per rilevatori RS", false);
                    return;
                }
                object[] command = new object[2];
                command[0] = (byte)ImxGate.Cls.DefClsCentrale.SNAPSHOT_COMMAND_TYPE.NEW;
                command[1] = chNum;
                CommandQueue.Enqueue(command);
                ClsApplication.ShowProgress("Snapshot in corso", "");
            }
            catch (Exception Err)
            {
                ClsApplication.SaveLogsFile("Snapshot", "BtNewSnap_Click", "-", Err.Message, false);
            }
        }

        private void ComboYears_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!formLoaded)
            {
                return;
            }
            ComboBoxItem SelItem;
            SelItem = (ComboBoxItem)ComboYears.SelectedItem;
            snapshot_year_request = (byte)SelItem.Tag;
            // Discards pending requests, frees the busy flag, stores the new year offset and
            // queues the counts again for every channel.
            CommandQueue.Clear();
            TIMER_BUSY = false;
            CaricaNumeroSnapshot();
        }

        private void BtCacheDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears every thumbnail before the folder is deleted and recreated empty. Any
                // exception is swallowed, and the main image is left as it is.
                foreach (Button Bt in StackPnlImages.Children)
                {
                    getPictureBoxFromButton(Bt).Source = null;
                }
                if (Directory.Exists(ImageFolder))
                {
                    Directory.Delete(ImageFolder, true);
                    Directory.CreateDirectory(ImageFolder);
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
