/*
 * Searches the panel for RS detectors and lets the user assign them to channels. Loading the
 * window fills the channel combo and starts a search, which empties the detector panel and sends
 * command 0x3C with a one-byte buffer; the reply handler or the error handler then hides the
 * progress that the search showed. A reply of at least 240 bytes is split into 80 three-byte
 * records kept in Periferiche. SetControls then rebuilds one CtlPerifericaRs per shown detector,
 * marking each one from the channel programming in ClsApplication.Centrale.prog. Programming or
 * synchronizing writes a detector's address and type into a channel slot, rebuilds the controls
 * and raises RequestUpdate.
 */
using ImxGate.Cls;
using ImxGate.CtlVari;
using iMX;
using iMX.CustomArgs;
using System;
using System.Collections.Generic;
using System.Windows;
using static ImxGate.Cls.ClsApplication;

namespace ImxGate.FormsUtils
{
    public partial class FrmRicercaSensoriRs : Window
    {
        /// <summary>
        /// Raised after every write of a detector's address and type into a channel slot; the sync
        /// buttons raise it once per channel written.
        /// </summary>
        public event EventHandler RequestUpdate;

        private bool formLoaded;

        /// <summary>
        /// Filled by the reply handler with all 80 records of a valid reply, including unregistered
        /// and zero-firmware entries that SetControls leaves out; a shorter reply leaves the
        /// previous records in place.
        /// </summary>
        private List<ClsRsDetector> Periferiche = new List<ClsRsDetector>();

        public FrmRicercaSensoriRs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds one three-byte record of a search reply: device type, firmware version and
        /// firmware revision, plus the address derived from the record's position.
        /// </summary>
        private class ClsRsDetector
        {
            public ClsRsDetector(enumPeriferiche tipo) {
                Tipo = tipo;
            }

            public enumPeriferiche Tipo { get; set; }

            public string FirmwareVersion { get; set; }

            public string FirmwareRevision { get; set; }

            public byte Address { get; set; }

            /// <summary>
            /// Display name built from the enum member name, with underscores turned into spaces.
            /// </summary>
            public string Nome { get { return Tipo.ToString().Replace("_", " "); } }

            /// <summary>
            /// Image looked up by the integer value of the device type.
            /// </summary>
            public System.Windows.Media.Imaging.BitmapImage ImgPeriferica { get { return ClsApplication.ImmaginePeriferica((int)Tipo); } }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached before the automatic search at the end of this method, so its
            // reply or error is handled.
            ClsApplication.Centrale.RsDetectorAllTypeRequestEvent += new EventHandler(Centrale_RsDetectorAllTypeRequestEvent);
            ClsApplication.Centrale.ErrorEvent += new EventHandler(Centrale_ErrorEvent);
            Setcombo();
            formLoaded = true;
            // Starts a search as soon as the window opens, as if the search button had been
            // pressed; the handler does not read the null arguments.
            BtAvviaRicerca_Click(null, null);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing with a new delegate works because delegates compare equal by target and
            // method, so these lines detach the handlers attached in Window_Loaded.
            ClsApplication.Centrale.RsDetectorAllTypeRequestEvent -= new EventHandler(Centrale_RsDetectorAllTypeRequestEvent);
            ClsApplication.Centrale.ErrorEvent -= new EventHandler(Centrale_ErrorEvent);
        }

        /// <summary>
        /// Index 0 is "Auto" and channel i sits at combo index i + 1, which is why the sync buttons
        /// pass SelectedIndex - 1; for example, combo index 3 asks for channel index 2.
        /// </summary>
        private void Setcombo()
        {
            ComboCanale.Items.Clear();
            ComboCanale.Items.Add("Auto");
            for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
            {
                ComboCanale.Items.Add(ClsApplication.GetChannelName(i));
            }
            ComboCanale.SelectedIndex = 0;
        }

        private void BtAvviaRicerca_Click(object sender, RoutedEventArgs e)
        {
            // A search runs only on a set, non-RADIO_WLINK connection that is TCP_IP or ZENLELIX_CLOUD;
            // in every other case nothing happens and no progress is shown.
            if (ClsApplication.TipoConnessione.Set && ClsApplication.TipoConnessione.TipoConnessione != ClsApplication.EnumTipoConnessione.RADIO_WLINK)
            {
                if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.TCP_IP || ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD)
                {
                    // The progress shown here is hidden by Centrale_RsDetectorAllTypeRequestEvent
                    // or by Centrale_ErrorEvent.
                    ClsApplication.ShowProgress("Ricerca periferiche", "Ricerca rilevatori RS in corso...");
                    // Old controls are removed and their handlers detached before the request goes
                    // out, so the panel stays empty until a valid reply arrives.
                    DeleteControls();
                    byte[] Buff = new byte[1];
                    ClsApplication.Centrale.AddCommand(0x3C, Buff);
                }
            }
        }
        #region Events

        private void Centrale_ErrorEvent(object sender, EventArgs e)
        {
            // Runs on the UI thread through the dispatcher, since window controls can only be
            // touched there; Invoke waits until the block finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClsApplication.HideProgress();
                ClsApplication.ShowMessage("Errore ricerca periferiche", false);
            }));
        }

        private void Centrale_RsDetectorAllTypeRequestEvent(object sender, EventArgs e)
        {
            // Progress is hidden for any reply, even one too short to parse.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClsApplication.HideProgress();
            }));
            BufferArgs buffER;
            buffER = ((BufferArgs)e);
            if (buffER != null)
            {
                // Only the first 240 bytes are read; a null or shorter buffer leaves Periferiche
                // and the panel unchanged.
                if (buffER.Buff != null && buffER.Buff.Length >= 240)
                {
                    Periferiche.Clear();
                    // Steps through 80 records of three bytes each.
                    for (int i = 0; i < 240; i += 3)
                    {
                        ClsRsDetector det = new ClsRsDetector((enumPeriferiche)buffER.Buff[i]);
                        det.FirmwareVersion = buffER.Buff[i + 1].ToString();
                        det.FirmwareRevision = buffER.Buff[i + 2].ToString();
                        // Addresses run from 1 to 80 by position: the record at bytes 6 to 8 (i =
                        // 6) gets address 6 / 3 + 1 = 3.
                        det.Address = (byte)(i / 3 + 1);
                        Periferiche.Add(det);
                    }
                    // SetControls switches to the UI thread itself, so it can be called from this
                    // handler.
                    SetControls();
                }
            }
        }

        #endregion

        private void DeleteControls()
        {
            // Every child is cast to CtlPerifericaRs, so the panel must hold only those controls.
            foreach (CtlPerifericaRs Canale in PnlPeriferiche.Children)
            {
                Canale.CtlSelected -= new EventHandler(Ctl_CtlSelected);
                Canale.CtlProgramming -= new EventHandler(Ctl_CtlProgramming);
            }
            PnlPeriferiche.Children.Clear();
            GC.Collect();
        }

        private void SetControls()
        {
            // Runs through the dispatcher so both the reply handler and the UI-thread button
            // handlers can call it; each call rebuilds the whole panel from Periferiche.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PnlPeriferiche.Children.Clear();
                foreach (ClsRsDetector det in Periferiche)
                {
                    // Unregistered slots are skipped, and so are detectors reporting both firmware
                    // version 0 and revision 0; a detector with either value non-zero is shown.
                    if (det.Tipo != enumPeriferiche.NON_REGISTRATO)
                    {
                        if (det.FirmwareVersion != "0" || det.FirmwareRevision != "0")
                        {
                            int indexCanale, indexCanDuplicato;
                            // An index of 0 or more means some channel is already programmed with
                            // this detector's address.
                            indexCanale = ClsApplication.GetChannelIndexByRsDeviceAddress(det.Address);
                            indexCanDuplicato = -1;
                            int count = 1;
                            // The flag is set only when that channel's device type equals the
                            // detector's type.
                            if (indexCanale >= 0 && ClsApplication.Centrale.prog.PrgCanaleDispositivo[indexCanale] == ((int)det.Tipo))
                            {
                                indexCanDuplicato = 1;
                            }
                            if (count > 0)
                            {
                                CtlPerifericaRs NewPeriferica = new CtlPerifericaRs(det.Address, det.Tipo, det.FirmwareVersion, det.FirmwareRevision);
                                NewPeriferica.CtlSelected += new EventHandler(Ctl_CtlSelected);
                                NewPeriferica.CtlProgramming += new EventHandler(Ctl_CtlProgramming);
                                NewPeriferica.CtlRightClick += new EventHandler(Ctl_CtlRightClick);
                                PnlPeriferiche.Children.Add(NewPeriferica);
                                if (indexCanale >= 0)
                                {
                                    if (indexCanDuplicato >= 0)
                                    {
                                        // Same address and same type shows the channel number as
                                        // index + 1, so index 4 shows "5".
                                        NewPeriferica.Opzioni = CtlPerifericaRs.EnumOptions.PROGRAMMED;
                                        NewPeriferica.Canale = (indexCanale + 1).ToString() ?? "";
                                    }
                                    else
                                    //Indirizzo già programmato ma tipo di periferica differente
                                    {
                                        NewPeriferica.Opzioni = CtlPerifericaRs.EnumOptions.WARNING;
                                        NewPeriferica.Canale = "";
                                    }
                                }
                                else
                                {
                                    // An address found on no channel gets no marking and no
                                    // channel number.
                                    NewPeriferica.Opzioni = CtlPerifericaRs.EnumOptions.NONE;
                                    NewPeriferica.Canale = "";
                                }
                            }
                        }
                    }
                }
                PnlPeriferiche.Height = PnlPeriferiche.ItemHeight;
            }));
        }

        private void Ctl_CtlRightClick(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// The sender is the control whose programming was requested; a null sender ends the
        /// handler with nothing written.
        /// </summary>
        private void Ctl_CtlProgramming(object? sender, EventArgs e)
        {
            CtlPerifericaRs? ctlPeriferica = (CtlPerifericaRs?)sender;
            if (ctlPeriferica == null)
            {
                return;
            }
            int indexCanale = ClsApplication.GetChannelIndexByRsDeviceAddress(ctlPeriferica.Indirizzo);
            int indexModificare = -1;
            // Reuses the channel that already holds this address, otherwise takes the channel
            // returned by GetIndexCanaleLibero with no argument; the combo choice is not used
            // here.
            if (indexCanale >= 0)
            {
                indexModificare = indexCanale;
            }
            else
            {
                indexModificare = ClsApplication.GetIndexCanaleLibero();
            }
            if (indexModificare == -1)
            {
                ClsApplication.ShowMessage("Non ci sono canali disponibili", true);
                return;
            }
            // Address and type are both written as bytes, then the panel is rebuilt before
            // RequestUpdate is raised.
            ClsApplication.Centrale.prog.PrgCanaleIndirizzo[indexModificare] = (byte)ctlPeriferica.Indirizzo;
            ClsApplication.Centrale.prog.PrgCanaleDispositivo[indexModificare] = (byte)ctlPeriferica.Tipo;
            SetControls();
            RequestUpdate(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every other control in the panel is deselected; the sender's own state is left as it is.
        /// </summary>
        private void Ctl_CtlSelected(object sender, EventArgs e)
        {
            foreach (CtlPerifericaRs Periferica in PnlPeriferiche.Children)
            {
                if (Periferica != sender)
                {
                    Periferica.Deseleziona();
                }
            }
        }

        private void PnlPeriferiche_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a click on the panel's own background, where the panel itself is the original
            // source, clears the selection; clicks inside a detector control return here.
            if (e.OriginalSource != sender)
            {
                return;
            }
            foreach (CtlPerifericaRs Periferica in PnlPeriferiche.Children)
            {
                Periferica.Deseleziona();
            }
        }

        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            CtlPerifericaRs? ctlSel_ = null;
            // Only the first selected control in panel order is synchronized.
            foreach (CtlPerifericaRs canale in PnlPeriferiche.Children)
            {
                if (canale.Selezionato)
                {
                    ctlSel_ = canale;
                    break;
                }
            }
            if (ctlSel_ == null)
            {
                return;
            }
            // A control marked PROGRAMMED already has its address and type on a channel, so
            // nothing is written.
            if (ctlSel_.Opzioni == CtlPerifericaRs.EnumOptions.PROGRAMMED)
            {
                ClsApplication.ShowMessage("Periferica già programmata", false);
                return;
            }
            int indexCanale, indexModificare;
            indexCanale = ClsApplication.GetChannelIndexByRsDeviceAddress(ctlSel_.Indirizzo);
            indexModificare = 0;
            // A control whose address is already on a channel reuses that channel, overwriting its
            // type; otherwise a free channel is asked for, with no argument when the combo is on
            // "Auto" (0) or has no selection (-1), or else with the chosen channel index.
            if (indexCanale >= 0)
            {
                indexModificare = indexCanale;
            }
            else
            {
                if (ComboCanale.SelectedIndex <= 0)
                {
                    indexModificare = ClsApplication.GetIndexCanaleLibero();
                }
                else
                {
                    indexModificare = ClsApplication.GetIndexCanaleLibero(ComboCanale.SelectedIndex - 1);
                }
            }
            // An index of -1, or of MaxCanali or more, is reported as no free channel.
            if (indexModificare >= 0 && indexModificare < ClsApplication.Centrale.MaxCanali)
            {
                SincronizzaCanale(indexModificare, ctlSel_.Indirizzo, (int)ctlSel_.Tipo);
            }
            else
            {
                ClsApplication.ShowMessage("Non sono stati trovati canali liberi", false);
            }
            // The panel is rebuilt whether or not a channel was written.
            SetControls();
        }

        /// <summary>
        /// Unlike BtSincronizza_Click, this handles every control in the panel, PROGRAMMED ones
        /// included, and writes them one by one in panel order.
        /// </summary>
        private void BtSincronizzaTutti_Click(object sender, RoutedEventArgs e)
        {
            int indexCanale, indexModificare;
            Boolean isDoppio = false;
            foreach (CtlPerifericaRs canale in PnlPeriferiche.Children)
            {
                indexCanale = ClsApplication.GetChannelIndexByRsDeviceAddress(canale.Indirizzo);
                indexModificare = 0;
                if (indexCanale >= 0)
                {
                    indexModificare = indexCanale;
                    // Set when any control's address is already on a channel; that channel is
                    // rewritten with the control's type and the closing message is shown.
                    isDoppio = true;
                }
                else
                {
                    if (ComboCanale.SelectedIndex <= 0)
                    {
                        indexModificare = ClsApplication.GetIndexCanaleLibero();
                    }
                    else
                    {
                        indexModificare = ClsApplication.GetIndexCanaleLibero(ComboCanale.SelectedIndex-1);
                    }
                }
                if (indexModificare >= 0 && indexModificare < ClsApplication.Centrale.MaxCanali)
                {
                    SincronizzaCanale(indexModificare, canale.Indirizzo, (int)canale.Tipo);
                }
                else
                {
                    // Shown once for each control that gets no valid channel, so one click can
                    // bring up several messages.
                    ClsApplication.ShowMessage("Non sono stati trovati canali liberi", false);
                }
            }
            SetControls();
            if (isDoppio)
            {
                ClsApplication.ShowMessage("I canali con rilevatori RS e indirizzi duplicati sono stati corretti.", false);
            }
        }

        /// <summary>
        /// Shared by both sync buttons, which check the index range first; the address is written
        /// as a 16-bit value and RequestUpdate is raised after each write.
        /// </summary>
        private void SincronizzaCanale(int indexCanale, int addressPeriferica, int tipoPeriferica)
        {
            ClsApplication.Centrale.prog.PrgCanaleIndirizzo[indexCanale] = (UInt16)(addressPeriferica);
            ClsApplication.Centrale.prog.PrgCanaleDispositivo[indexCanale] = (byte)tipoPeriferica;
            RequestUpdate(this, EventArgs.Empty);
        }

    }
}
