/*
 * Edits the stored programming of one terminal, whose index arrives through the constructor,
 * through a WPF dialog built around a single PrgStarlight instance. On load, the combos are filled
 * first. Then the record is copied out of ClsApplication.Centrale.prog into that instance and its
 * fields are pushed into the controls. Icon slots, driven outputs, operating groups and the
 * background colour are edited on the instance straight away, through helper dialogs and panels
 * that are rebuilt after each change. Code, language, volume, flags, group names and channel
 * emulations are read back from the controls only in DatiCorretti, which then writes the whole
 * record back to the central programming.
 */
using System;
using System.Runtime.Versioning;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FendeLia;
using ImxGate.Cls;
using iMX;
using ImxGate.FormsUtils;
using ImxGate.UserControls;

namespace ImxGate.FormPerifericheRs
{
    /// <summary>
    /// Logica di interazione per FrmRsStarlight.xaml
    /// </summary>
    public partial class FrmRsStarlight
    {
        /// <summary>
        /// Working copy of the terminal's programming; every edit in this form goes into this
        /// object, and only DatiCorretti serialises it back through GetProgramming.
        /// </summary>
        private PrgStarlight device = new PrgStarlight();
        private bool FormLoaded = false;
        /// <summary>
        /// Set from the constructor argument and used as the index into the central programming and
        /// the per-terminal tables for the whole life of the form.
        /// </summary>
        public int T;

        // Icone starlight
        private List<ClsIconaStarlight> lstIcone = new List<ClsIconaStarlight>();

        // Uscite pilotate
        private int SelectedDriveOutput = -1;
        /// <summary>
        /// Upper bound on driven-output slots handled here: loading stops after six entries, and
        /// GetIndexLiberoDriveOutput returns this value when every slot is in use.
        /// </summary>
        private const int MAX_DRIVEN_OUTPUT = 6;

        /// <summary>
        /// The index defaults to 0, so a caller that omits it edits the first terminal.
        /// </summary>
        public FrmRsStarlight(int IndexTerminale = 0)
        {
            InitializeComponent();
            T = IndexTerminale;
        }

        /// <summary>
        /// The live-help mouse handler is attached here and detached in Window_Closing, so the two
        /// must stay paired.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsLiveHelp.AddHelpEventMouseUp(this);
            // SetForm must run first: the emulation combos only accept the SelectedIndex values
            // assigned in LoadDataFromProgramming once their items exist.
            SetForm();
            LoadDataFromProgramming();
        }

        /// <summary>
        /// Removes the help handler added in Window_Loaded; this runs whether the dialog is saved
        /// or cancelled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ClsLiveHelp.RemoveHelpEventMouseUp(this);
        }

        /// <summary>
        /// Gives each of the six emulation combos the same layout: index 0 is "Nessuno" and index n
        /// is channel n-1. The stored bytes rely on this, so a value of 3 means the third channel,
        /// at channel index 2.
        /// </summary>
        private void SetForm()
        {
            BtCancellaIcona.Visibility = Visibility.Hidden;
            ComboEmulazioneAllarme.Items.Clear();
            ComboEmulazioneIncendio.Items.Clear();
            ComboEmulazioneGas.Items.Clear();
            ComboEmulazioneAllagamento.Items.Clear();
            ComboEmulazioneMedico.Items.Clear();
            ComboEmulazioneRapina.Items.Clear();

            // This entry keeps index 0 free for "no channel", which shifts every channel up by one
            // position.
            ComboEmulazioneAllarme.Items.Add("Nessuno");
            ComboEmulazioneIncendio.Items.Add("Nessuno");
            ComboEmulazioneGas.Items.Add("Nessuno");
            ComboEmulazioneAllagamento.Items.Add("Nessuno");
            ComboEmulazioneMedico.Items.Add("Nessuno");
            ComboEmulazioneRapina.Items.Add("Nessuno");

            // The channel count comes from the central unit, so the combos grow or shrink with
            // MaxCanali.
            for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
            {
                ComboEmulazioneAllarme.Items.Add(ClsApplication.GetChannelName(i));
                ComboEmulazioneIncendio.Items.Add(ClsApplication.GetChannelName(i));
                ComboEmulazioneGas.Items.Add(ClsApplication.GetChannelName(i));
                ComboEmulazioneAllagamento.Items.Add(ClsApplication.GetChannelName(i));
                ComboEmulazioneMedico.Items.Add(ClsApplication.GetChannelName(i));
                ComboEmulazioneRapina.Items.Add(ClsApplication.GetChannelName(i));
            }
        }

        /// <summary>
        /// Loads the terminal's stored record into device and mirrors it onto the controls. The
        /// first exception ends the load and is only logged, so any control not yet reached keeps
        /// its previous state.
        /// </summary>
        private void LoadDataFromProgramming()
        {
            try
            {
                // Copies the stored record for terminal T into device; every read below uses
                // device, not the central store.
                device.SetProgramming(ClsApplication.Centrale.prog.GetStarlightProgramming(T));

                TxtNome.Text = ClsApplication.GetTerminalName(T);
                // The terminal's groups live in the per-terminal table, not in device, and the
                // groups dialog edits that table directly.
                TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgGruppiTerminali[T], false);
                // The numeric code is shown as text in a password box; DatiCorretti parses it back
                // and checks it against 0–9999.
                TxtCodiceTerminale.Password = Convert.ToString(device.Code);

                // Lingua
                ComboLingua.SelectedIndex = device.Language;

                // Volume sonoro
                ComboTipoSuono.SelectedIndex = device.AudioVolume;

                // Gruppi di funzionamento
                TxtGruppiFunzionamento.Text = ClsApplication.GetGruppiString(device.Sectors, true);

                // Check del dispositivo
                ChkLuminositaContinua.IsChecked = (device.Flags & 1) != 0;
                // Each checkbox reflects one bit of device.Flags, and DatiCorretti must use the
                // same bit values to write them back. For example, Flags = 0x0A (8 + 2) ticks only
                // ChkLedNotte and ChkSuonoTasto.
                ChkLedNotte.IsChecked = (device.Flags & 2) != 0;
                ChkSuonoTasto.IsChecked = (device.Flags & 8) != 0;
                ChkBlocco.IsChecked = (device.Flags & 16) != 0;
                ChkScreensaver.IsChecked = (device.Flags & 32) != 0;
                ChkCortesia.IsChecked = (device.Flags & 64) != 0;
                ChkSirena.IsChecked = (device.Flags & 128) != 0;
                ChkEffettiSonori.IsChecked = (device.Flags & 256) != 0;
                ChkMsgAllarmi.IsChecked = (device.Flags & 512) != 0;
                ChkMsgControlli.IsChecked = (device.Flags & 1024) != 0;
                ChkMsgAnomalie.IsChecked = (device.Flags & 2048) != 0;
                ChkMsgStatoSistema.IsChecked = (device.Flags & 4096) != 0;
                ChkMsgMemoriaEventi.IsChecked = (device.Flags & 8192) != 0;
                ChkMsgRitardiCortesia.IsChecked = (device.Flags & 16384) != 0;
                ChkRemoveServiceIcon.IsChecked = (device.Flags & 262144) != 0;
                ChkColorPalette.IsChecked = (device.Flags & 524288) != 0;
                ChkTamperEscluso.IsChecked = (device.Flags & 1048576) != 0;
                ChkDarkMode.IsChecked = (device.Flags & 4194304) != 0;
                ChkFastOnKey.IsChecked = (device.Flags & 8388608) != 0;
                ChkFastParzKey.IsChecked = (device.Flags & 16777216) != 0;
                ChkClockMode.IsChecked = (device.Flags & 131072) != 0;
                ChkKeyboardEntryDelay.IsChecked = (device.Flags & 33554432) != 0;
                ChkControlRequest.IsChecked = (device.Flags & 67108864) != 0;

                // Gruppi
                TxtGiorno1.Text = Utils.BytesToString(GetArrayPortion(device.DaySectorsNames, 0, 64)).Trim().Replace("\0", "");
                // DaySectorsNames and NightSectorsNames each hold three 64-byte slots at offsets
                // 0, 64 and 128. Each slot is decoded, then trimmed, and then stripped of NUL
                // padding.
                TxtGiorno2.Text = Utils.BytesToString(GetArrayPortion(device.DaySectorsNames, 64, 64)).Trim().Replace("\0", "");
                TxtGiorno3.Text = Utils.BytesToString(GetArrayPortion(device.DaySectorsNames, 128, 64)).Trim().Replace("\0", "");
                TxtNotte1.Text = Utils.BytesToString(GetArrayPortion(device.NightSectorsNames, 0, 64)).Trim().Replace("\0", "");
                TxtNotte2.Text = Utils.BytesToString(GetArrayPortion(device.NightSectorsNames, 64, 64)).Trim().Replace("\0", "");
                TxtNotte3.Text = Utils.BytesToString(GetArrayPortion(device.NightSectorsNames, 128, 64)).Trim().Replace("\0", "");

                // Emulazioni canali
                ComboEmulazioneAllarme.SelectedIndex = device.SirenAlarm;
                // The stored byte is used directly as the combo index, so 0 selects "Nessuno" and
                // n selects channel n-1, following the layout built in SetForm.
                ComboEmulazioneIncendio.SelectedIndex = device.FireAlarm;
                ComboEmulazioneGas.SelectedIndex = device.GasAlarm;
                ComboEmulazioneAllagamento.SelectedIndex = device.WaterAlarm;
                ComboEmulazioneMedico.SelectedIndex = device.MedicalAlarm;
                ComboEmulazioneRapina.SelectedIndex = device.RobbeyAlarm;

                // Lock icons
                ChkIconePermanenti.IsChecked = (device.Flags & 2097152) != 0;

                // Driven outputs
                CaricaDrivenOutputs();

                // Icones
                LoadIcons();
                VisualizzaIcone();

            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile(
                    "FrmRsStarlight",
                    "LoadDataFromProgramming",
                    "-",
                    ex.Message,
                    false
                );
            }
        }

        /// <summary>
        /// Returns a new array holding len bytes of origin starting at index; Array.Copy throws if
        /// that range runs past the end of origin.
        /// </summary>
        private byte[] GetArrayPortion(byte[] origin, int index, int len)
        {
            byte[] segment = new byte[len];
            Array.Copy(origin, index, segment, 0, len);
            return segment;
        }

        /// <summary>
        /// Validates the form and writes it back. The terminal name is stored first, so it is kept
        /// even when the code check then fails and false is returned. On success, every
        /// control-backed field of device is overwritten and the whole record is saved for terminal
        /// T. Icons, driven outputs, sectors and colour are already in device from their own
        /// handlers.
        /// </summary>
        public bool DatiCorretti()
        {
            // Controlla i campi
            ClsApplication.SetTerminalName(T, ClsApplication.AdjustStringLength(TxtNome.Text, 24, true));

            // The code must lie between 0 and 9999; anything else shows a message and returns
            // false before device is touched.
            if (!ClsApplication.CheckValueLimits(TxtCodiceTerminale.Password, 0, 9999))
            {
                ClsApplication.ShowMessage("Codice impostazioni terminale non valido", true);
                return false;
            }
            // This conversion is safe in range because 9999 fits in a UInt16.
            device.Code = Convert.ToUInt16(TxtCodiceTerminale.Password);

            // Set lingua
            device.Language = (byte)ComboLingua.SelectedIndex;

            // Set suono tasto
            device.AudioVolume = (byte)ComboTipoSuono.SelectedIndex;
                
            // Set flags
            UInt32 flags = 0;
            // Flags are rebuilt from zero, so any bit of device.Flags that has no checkbox below
            // ends up cleared when the value is assigned back.
            if (ChkLuminositaContinua.IsChecked == true)
            {
                flags |= 1;
            }

            if (ChkLedNotte.IsChecked == true)
            {
                flags |= 2;
            }

            if (ChkSuonoTasto.IsChecked == true)
            {
                flags |= 8;
            }

            if (ChkBlocco.IsChecked == true)
            {
                flags |= 16;
            }

            if (ChkScreensaver.IsChecked == true)
            {
                flags |= 32;
            }

            if (ChkCortesia.IsChecked == true)
            {
                flags |= 64;
            }

            if (ChkSirena.IsChecked == true)
            {
                flags |= 128;
            }

            if (ChkEffettiSonori.IsChecked == true)
            {
                flags |= 256;
            }

            if (ChkMsgAllarmi.IsChecked == true)
            {
                flags |= 512;
            }

            if (ChkMsgControlli.IsChecked == true)
            {
                flags |= 1024;
            }

            if (ChkMsgAnomalie.IsChecked == true)
            {
                flags |= 2048;
            }

            if (ChkMsgStatoSistema.IsChecked == true)
            {
                flags |= 4096;
            }

            if (ChkMsgMemoriaEventi.IsChecked == true)
            {
                flags |= 8192;
            }

            if (ChkMsgRitardiCortesia.IsChecked == true)
            {
                flags |= 16384;
            }

            if (ChkRemoveServiceIcon.IsChecked == true)
            {
                flags |= 262144;
            }

            if (ChkColorPalette.IsChecked == true)
            {
                flags |= 524288;
            }

            if (ChkTamperEscluso.IsChecked == true)
            {
                flags |= 1048576;
            }

            if(ChkIconePermanenti.IsChecked == true)
            {
                flags |= 2097152;
            }

            if (ChkDarkMode.IsChecked == true)
            {
                flags |= 4194304;
            }

            if (ChkFastOnKey.IsChecked == true)
            {
                flags |= 8388608;
            }

            if (ChkFastParzKey.IsChecked == true)
            {
                flags |= 16777216;
            }

            if (ChkClockMode.IsChecked == true)
            {
                flags |= 131072;
            }

            if (ChkKeyboardEntryDelay.IsChecked == true)
            {
                flags |= 33554432;
            }

            if (ChkControlRequest.IsChecked == true)
            {
                flags |= 67108864;
            }

            // This replaces the whole flags word with the value built from the checkboxes.
            device.Flags = flags;

            // Giorno
            Array.Copy(
                Utils.StringToBytes(ClsApplication.AdjustStringLength(TxtGiorno1.Text, 64, true)),
                0,
                device.DaySectorsNames,
                0,
                64
                );

            // Each text is padded or cut to 64 characters before conversion, then copied into its
            // own 64-byte slot at offset 0, 64 or 128, matching the layout read in
            // LoadDataFromProgramming.
            Array.Copy(
                Utils.StringToBytes(ClsApplication.AdjustStringLength(TxtGiorno2.Text, 64, true)),
                0,
                device.DaySectorsNames,
                64,
                64
                );

            Array.Copy(
                Utils.StringToBytes(ClsApplication.AdjustStringLength(TxtGiorno3.Text, 64, true)),
                0,
                device.DaySectorsNames,
                128,
                64
                );

            // Notte
            Array.Copy(
                Utils.StringToBytes(ClsApplication.AdjustStringLength(TxtNotte1.Text, 64, true)),
                0,
                device.NightSectorsNames,
                0,
                64
                );

            Array.Copy(
                Utils.StringToBytes(ClsApplication.AdjustStringLength(TxtNotte2.Text, 64, true)),
                0,
                device.NightSectorsNames,
                64,
                64
                );

            Array.Copy(
                Utils.StringToBytes(ClsApplication.AdjustStringLength(TxtNotte3.Text, 64, true)),
                0,
                device.NightSectorsNames,
                128,
                64
                );

            // Emulazioni canali
            device.SirenAlarm = (byte)ComboEmulazioneAllarme.SelectedIndex;
            // Combo indexes go back as bytes with the "Nessuno" offset still in place, so the
            // second channel (index 1) is stored as 2.
            device.FireAlarm = (byte)ComboEmulazioneIncendio.SelectedIndex;
            device.GasAlarm = (byte)ComboEmulazioneGas.SelectedIndex;
            device.WaterAlarm = (byte)ComboEmulazioneAllagamento.SelectedIndex;
            device.MedicalAlarm = (byte)ComboEmulazioneMedico.SelectedIndex;
            device.RobbeyAlarm = (byte)ComboEmulazioneRapina.SelectedIndex;

            // Set programmazione
            ClsApplication.Centrale.prog.SetStarlightProgramming(T, device.GetProgramming());

            // Reaching this point means the record has already been written to the central
            // programming.
            return true;
        }
        #region Eventi

        /// <summary>
        /// The dialog reports true only after DatiCorretti has validated and stored the data; on
        /// failure the window stays open.
        /// </summary>
        private void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti()) return;
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// Closes without calling DatiCorretti. Changes already written to the central store, such
        /// as the terminal groups, are not undone here.
        /// </summary>
        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        #endregion
        #region Finestre di selezione

        private void TxtGruppi_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the group picker on the terminal's current groups. A confirmed choice is
            // written straight to the central table, without waiting for the save button.
            FormsUtils.FrmSelezioneGruppi r = new FormsUtils.FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgGruppiTerminali[T]);
            r.ShowDialog();

            if (r.DialogResult == true)
            {
                // Store first, then refresh the text, so the displayed string always matches the
                // table.
                ClsApplication.Centrale.prog.PrgGruppiTerminali[T] = r.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(r.Gruppi, false);
            }
        }

        private void TxtGruppiFunzionamento_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sectors keeps its groups from bit 1 upward, so they are shifted down to bit 0 for
            // the picker. For example, Sectors 0x06 is passed as 0x03.
            FormsUtils.FrmSelezioneGruppi r = new FormsUtils.FrmSelezioneGruppi((byte)((device.Sectors >> 1) & 0xFF));
            r.ShowDialog();

            if (r.DialogResult == true)
            {
                // Shifts the chosen byte back up by one: a result of 0x05 is stored as 0x0A. Bit 0
                // and any bits above bit 8 are not kept, because the whole value is replaced.
                device.Sectors = (UInt32)r.Gruppi << 1;
                TxtGruppiFunzionamento.Text = ClsApplication.GetGruppiString(device.Sectors, true);
            }
        }

        #endregion
        #region Icone

        /// <summary>
        /// Builds the lookup of icon codes with their image file and label. VisualizzaIcone uses it
        /// to turn stored codes into buttons, so it must be filled before the panel is drawn.
        /// </summary>
        private void LoadIcons()
        {
            lstIcone.Clear();
            // The first entry pairs the empty code with no image; VisualizzaIcone never looks it
            // up because it skips zero slots.
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.NESSUNA_ICONA, "", "Nessuna"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_AIUTO, "help_64.png", "Aiuto"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_ILLUMINAZIONE, "Lampadina_accesa_64.png", "Comandi uscita"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_MEMO, "Memo_64.png", "Memoria eventi"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_OROLOGIO, "Clock_64.png", "Orologio"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_SETUP, "Setup_64.png", "Setup"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_TIMER, "Timer_64.png", "Timer"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_TACITAZIONE, "Tacitazione_64.png", "Tacitazione alalrme"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_SBLOCCO, "lock_Sblocco_64.png", "Sblocco"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_RETURN, "return_64.png", "Return"));


            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_ACQUA, "Acqua_64.png", "Allagamento"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_ALLARME, "Alarm_64.png", "Allarme"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_FUOCO, "Fuoco_64.png", "Incendio"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_GAS, "Bombola_64.png", "Gas"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_MEDICO, "Medico_64.png", "Medico"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_PISTOLA, "Agente_64.png", "Rapina"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_DIURNO_1, "Giorno1_64.png", "Giorno 1"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_DIURNO_2, "Giorno2_64.png", "Giorno 2"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_DIURNO_3, "Giorno3_64.png", "Giorno 3"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_NOTTURNO_1, "Notte1_64.png", "Notte 1"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_NOTTURNO_2, "Notte2_64.png", "Notte 2"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_NOTTURNO_3, "Notte3_64.png", "Notte 3"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_ESCLUSIONE, "Rivelatore_64.png", "Esclusione"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_BLOCCO, "lock_Blocco_64.png", "Blocco"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_GSM, "Antenna_64.png", "Comunicatore"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_ONOFF, "AutoCasa_64.png", "On - Off"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_CAMPANELLO, "Shop_64.png", "Cortesia"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_SNAPSHOT, "Snapshot.png", "Snapshot"));
            lstIcone.Add(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_UTENTE, "Utente_64.png", "Codice utente"));
        }

        /// <summary>
        /// Rebuilds the icon panel from device.Icons. Handlers are detached from the old buttons
        /// before they are cleared, and a new button is created for each non-zero slot whose code
        /// is found in lstIcone. Unless the remove-service checkbox is ticked, two fixed service
        /// icons are appended after them.
        /// </summary>
        private void VisualizzaIcone()
        {
            // Rimuove eventuali icone aggiunte
            if (PnlIcone.Children.Count > 0)
            {
                // Every child is cast to CtlIconaStarlight, so only that control type may be
                // placed in PnlIcone.
                foreach (CtlIconaStarlight ctl in PnlIcone.Children)
                {
                    ctl.Selezione -= Ctl_Selezione;
                    ctl.NewIconRequest -= AddIcon_NewIconRequest;
                    ctl.Riordinamento -= Ctl_Riordinamento;
                }

                PnlIcone.Children.Clear();
            }

            // Carica le icone programmate
            for (int i = 0; i < 32; i++)
            {
                // Zero marks an empty slot and is skipped; a code missing from lstIcone is skipped
                // as well, so it gets no button.
                if (device.Icons[i] != 0)
                {
                    // Matches the stored byte against the catalogue code; the first match supplies
                    // the image and description.
                    ClsIconaStarlight icona = lstIcone.Find(x => (int)x.icona == device.Icons[i]);

                    if (icona != null)
                    {
                        CtlIconaStarlight button = new CtlIconaStarlight(icona, false);
                        button.Selezione += Ctl_Selezione;
                        button.Riordinamento += Ctl_Riordinamento;

                        PnlIcone.Children.Add(button);
                    }
                }
            }

            // Aggiunge le icone di Help plan e codice evento se non presenti
            if (ChkRemoveServiceIcon.IsChecked == false)
            {
                // The service icons are added with drops disabled and without selection or reorder
                // handlers, and no slot of device.Icons holds them.
                CtlIconaStarlight st = new CtlIconaStarlight(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_MAPPE, "Mappe_64.png", "Mappe grafiche"), false);
                st.AllowDrop = false;
                PnlIcone.Children.Add(st);

                st = new CtlIconaStarlight(new ClsIconaStarlight(PrgStarlight.enumIconeStarlight.ICONA_PULIZIA, "Blocco_64.png", "Blocca schermo"), false);
                st.AllowDrop = false;
                PnlIcone.Children.Add(st);
            }
        }

        /// <summary>
        /// Handles a drag of one icon onto another by moving the dragged code within the 32-byte
        /// slot array and redrawing the panel. The move uses slot indexes found by code, not
        /// positions in the panel.
        /// </summary>
        private void Ctl_Riordinamento(object sender, EventArgs e)
        {
            CtlIconaStarlight.IconeStarlightArgs icons = (CtlIconaStarlight.IconeStarlightArgs)e;

            if (icons.Sender is null || sender is null)
            {
                return;
            }

            CtlIconaStarlight ctl = (CtlIconaStarlight)sender;
            // These panel positions are computed but not used in the reordering below.
            int IndexOrigin = PnlIcone.Children.IndexOf(icons.Sender);
            int IndexDest = PnlIcone.Children.IndexOf(ctl);

            int IndexIconaSource = IndexIcona(icons.Sender.icona.icona);
            int IndexIconaDest = IndexIcona(ctl.icona.icona);


            // Riordina l'array delle icone
            List<byte> buffer = ParseIconToList();
            // Removal comes first and the insert position is the target's original slot. With
            // [A,B,C,D], dragging A onto C gives [B,C,A,D], and dragging D onto B gives [A,D,B,C].
            buffer.RemoveAt(IndexIconaSource);
            buffer.Insert(IndexIconaDest, (byte)icons.Sender.icona.icona);
            ParseIconToBuffer(buffer);

            // Rivisualizza le iconecol nuovo ordine
            VisualizzaIcone();
            BtCancellaIcona.Visibility = Visibility.Hidden;
            LbDescrizioneIcona.Content = "";
        }

        /// <summary>
        /// Copies the 32 icon slots into a list so they can be removed and inserted;
        /// ParseIconToBuffer copies them back.
        /// </summary>
        private List<byte> ParseIconToList()
        {
            List<byte> buffer = new List<byte>();

            for (int i = 0; i < 32; i++)
            {
                buffer.Add(device.Icons[i]);
            }

            return buffer;
        }

        /// <summary>
        /// Writes the first 32 list items back into device.Icons, so the list must hold at least 32
        /// items; callers keep the count at exactly 32.
        /// </summary>
        private void ParseIconToBuffer(List<byte> lst)
        {
            for (int i = 0; i < 32; i++)
            {
                device.Icons[i] = lst[i];
            }
        }

        /// <summary>
        /// Returns the first slot holding the given icon code, or -1 when no slot has it.
        /// </summary>
        private int IndexIcona(PrgStarlight.enumIconeStarlight valore)
        {
            for (int i = 0; i < 32; i++)
            {
                if (device.Icons[i] == (byte)valore)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first slot that is zero, or -1 when all 32 are in use.
        /// </summary>
        private int IndexIconaLibera()
        {
            for (int i = 0; i < 32; i++)
            {
                if (device.Icons[i] == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        private void AddIcon_NewIconRequest(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Makes the icon selection exclusive: every other button is deselected. The delete button
        /// and the description follow the state of the clicked control.
        /// </summary>
        private void Ctl_Selezione(object sender, EventArgs e)
        {
            CtlIconaStarlight ctl = (CtlIconaStarlight)sender;

            if (ctl is null)
            {
                return;
            }

            // The clicked control is skipped, so its own Selected value, as set by the control,
            // decides what follows.
            foreach (CtlIconaStarlight o in PnlIcone.Children)
            {
                if (o != sender)
                {
                    o.Selected = false;
                }
            }

            // A click that deselects the icon hides the delete button again, so deletion only acts
            // on a visible selection.
            if (ctl.Selected)
            {
                BtCancellaIcona.Visibility = Visibility.Visible;
                LbDescrizioneIcona.Content = ctl.icona.Descrizione;
            }
            else
            {
                BtCancellaIcona.Visibility = Visibility.Hidden;
                LbDescrizioneIcona.Content = "";
            }
        }

        /// <summary>
        /// Clears the icon selection when the empty panel area is clicked.
        /// </summary>
        private void PnlIcone_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicks that land on a child icon have that icon as their source and are left to the
            // icon's own handling.
            if (e.OriginalSource != sender)
            {
                return;
            }

            foreach (CtlIconaStarlight o in PnlIcone.Children)
            {
                o.Selected = false;
            }

            BtCancellaIcona.Visibility = Visibility.Hidden;
            LbDescrizioneIcona.Content = "";
        }

        private void BtColor_Click(object sender, RoutedEventArgs e)
        {

        }

        #endregion
        #region Eventi

        /// <summary>
        /// Redrawing on both check and uncheck adds or removes the two service icons at the end of
        /// the panel.
        /// </summary>
        private void ChkRemoveServiceIcon_Checked(object sender, RoutedEventArgs e)
        {
            VisualizzaIcone();
        }

        private void ChkRemoveServiceIcon_Unchecked(object sender, RoutedEventArgs e)
        {
            VisualizzaIcone();
        }

        /// <summary>
        /// Adds the icon chosen in the picker to the first free slot, but only if a free slot
        /// exists and the code is not already in use.
        /// </summary>
        private void BtNuovaIcona_Click(object sender, RoutedEventArgs e)
        {
            FendeLia.PrgStarlight.enumIconeStarlight IconaDaCercare;
            FormsUtils.FrmIconeStarlight r = new FormsUtils.FrmIconeStarlight();
            r.ShowDialog();

            if (r.DialogResult == true)
            {
                // Posizione libera
                int index = IndexIconaLibera();
                // When all 32 slots are filled, the choice is dropped without a message.
                if(index != -1)
                {
                    // Icona da cercare
                    IconaDaCercare = r.IconaSelezionata;

                    // Controlla se l'icona non è già programmata
                    bool IconaValida = true;
                    // The duplicate scan stops at the first empty slot. This relies on used slots
                    // being packed at the front, which deletion maintains by shifting the rest
                    // left.
                    for(int i = 0; i<32;i++)
                    {
                        if(device.Icons[i] == 0)
                        {
                            break;
                        }
                        else if (device.Icons[i] == (byte)IconaDaCercare)
                        {
                            IconaValida = false;
                            break;
                        }
                    }

                    if (IconaValida)
                    {
                        // The new code goes into the first free slot, that is, at the end of the
                        // packed list.
                        device.Icons[index] = (byte)r.IconaSelezionata;
                        VisualizzaIcone();
                    }
                }
            }

            BtCancellaIcona.Visibility = Visibility.Hidden;
            LbDescrizioneIcona.Content = "";
        }

        /// <summary>
        /// Deletes the selected icon and closes the gap, so the remaining codes stay packed at the
        /// front of the 32 slots.
        /// </summary>
        private void BtCancellaIcona_Click(object sender, RoutedEventArgs e)
        {
            FendeLia.PrgStarlight.enumIconeStarlight icona = FendeLia.PrgStarlight.enumIconeStarlight.NESSUNA_ICONA;

            foreach (CtlIconaStarlight o in PnlIcone.Children)
            {
                if (o.Selected)
                {
                    icona = o.icona.icona;
                }
            }


            // Nothing is selected, so there is nothing to delete.
            if (icona == FendeLia.PrgStarlight.enumIconeStarlight.NESSUNA_ICONA)
            {
                return;
            }

            // The slot is found by code, because panel positions and slot positions can differ.
            int indexorg = IndexIcona(icona);
            List<byte> buffer;

            // Removing the slot and appending a zero keeps the list at 32 entries and shifts the
            // later icons left. For example, [5,7,9,0,…] minus 7 becomes [5,9,0,0,…].
            buffer = ParseIconToList();
            buffer.RemoveAt(indexorg);
            buffer.Add(0x00);
            ParseIconToBuffer(buffer);

            VisualizzaIcone();

            BtCancellaIcona.Visibility = Visibility.Hidden;
            LbDescrizioneIcona.Content = "";
        }

        /// <summary>
        /// Lets the user pick the panel background colour, but only while the colour-palette flag
        /// is ticked. A confirmed colour is stored in device.Colorpalette and previewed on the
        /// panel.
        /// </summary>
        private void BtColore_Click(object sender, RoutedEventArgs e)
        {
            if(ChkColorPalette.IsChecked == false)
            {
                ClsApplication.ShowMessage("Attivare la funzione per il colore di sfondo!", true);
                return;
            }

            // Carica il colore memorizzato
            byte[] clr = new byte[4];

            // The word is split big-endian, so its four bytes in order are R, G, B, A. For
            // example, 0xFF000080 gives red 255 with alpha 0x80.
            clr = Utils.UInt32ToBytesV2(device.Colorpalette, TypeEndian.BIG_ENDIAN);

            // Color.FromArgb takes alpha first, hence clr[3] before the three colour bytes.
            FormsUtils.FrmColore c = new FormsUtils.FrmColore(System.Windows.Media.Color.FromArgb(clr[3], clr[0], clr[1], clr[2]));

            c.ShowDialog();

            if (c.DialogResult == true)
            {
                clr[0] = c.Colore.R;
                clr[1] = c.Colore.G;
                clr[2] = c.Colore.B;
                clr[3] = c.Colore.A;

                // The bytes are packed back in the same R, G, B, A order used when the colour was
                // read.
                device.Colorpalette = Utils.BytesToUInt32(clr, 0, TypeEndian.BIG_ENDIAN);

                // Aggiorna l'anteprima
                PnlIcone.Background = new System.Windows.Media.SolidColorBrush(c.Colore);
            }
            else
            {
                // When the picker is cancelled, the preview is made transparent while
                // device.Colorpalette keeps its previous value.
                PnlIcone.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
            }


        }

        /// <summary>
        /// Clears the preview only; the stored colour stays in device.Colorpalette.
        /// </summary>
        private void ChkColorPalette_Unchecked(object sender, RoutedEventArgs e)
        {
            PnlIcone.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
        }

        /// <summary>
        /// Shows the stored colour, decoded with the same R, G, B, A byte order used in
        /// BtColore_Click.
        /// </summary>
        private void ChkColorPalette_Checked(object sender, RoutedEventArgs e)
        {
            // Carica il colore memorizzato
            byte[] clr = new byte[4];

            clr = Utils.UInt32ToBytesV2(device.Colorpalette, TypeEndian.BIG_ENDIAN);

            PnlIcone.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(clr[3], clr[0], clr[1], clr[2]));
        }

        #endregion
        #region Pannello uscite pilotate

        /// <summary>
        /// Rebuilds the driven-output panel from device. It walks the slots from 0 and adds one
        /// button per slot until the first slot whose type is zero or the sixth slot, whichever
        /// comes first. Any exception ends the loop silently, and the buttons already added stay in
        /// place.
        /// </summary>
        private void CaricaDrivenOutputs()
        {
            string Name = "";
            byte tipo = 0;
            UInt32 uscita = 0;

            PnlDrivenOutputs.Children.Clear();

            try
            {
                // Used slots are expected to be contiguous from 0, because deletion only allows
                // removing the last one.
                for (int i = 0; ; i++)
                {
                    if (device.OutputsTypes[i] == 0)
                    {
                        break;
                    }

                    // Controlla di essere dentro l'array
                    if (i >= MAX_DRIVEN_OUTPUT)
                    {
                        break;
                    }

                    byte[] nome = new byte[16];
                    // Each name is stored as 16 bytes in a row of the two-dimensional OutputsNames
                    // array.
                    for (int j = 0; j < 16; j++)
                    {
                        nome[j] = device.OutputsNames[i, j];
                    }

                    // The button's Tag carries the slot index i, which selection and editing use
                    // later.
                    Name = Utils.BytesToString(nome);
                    tipo = device.OutputsTypes[i];
                    uscita = device.DrivenOutputs[i];

                    PnlDrivenOutputs.Children.Add(GetDriveOutputPanel(i, Name, tipo, uscita));

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the first slot with type zero within the first six. When all six are used it
        /// returns MAX_DRIVEN_OUTPUT, and callers treat that as full.
        /// </summary>
        private int GetIndexLiberoDriveOutput()
        {
            for (int i = 0; i < MAX_DRIVEN_OUTPUT; i++)
            {
                if (device.OutputsTypes[i] == 0)
                {
                    return i;
                }
            }

            return MAX_DRIVEN_OUTPUT;
        }

        /// <summary>
        /// Builds a 120×120 button for one driven output, showing an image for its type, its stored
        /// name and the name of the central output it drives. Clicking it toggles the selection
        /// through BtDriveOutput_Click.
        /// </summary>
        private Button GetDriveOutputPanel(int Index, string Name, byte outType, UInt32 OutNumber)
        {
            Button bt = new Button();
            StackPanel st = new StackPanel();
            Image iimg = new Image();
            Label lb1 = new Label();
            Label lb2 = new Label();

            // Setta le proprietà del Bt
            bt.Margin = new Thickness(3);
            bt.Height = 120;
            bt.Width = 120;
            bt.Padding = new Thickness(2);
            // The slot index stored here is read back by BtDriveOutput_Click to set
            // SelectedDriveOutput.
            bt.Tag = Index;

            // Setta le proprietà dell'immagine
            iimg.Width = 48;
            iimg.Height = 48;
            iimg.Stretch = Stretch.UniformToFill;

            // Impostazioni immagine
            switch (outType)
            {
                // Each known output type gets its own image; any other value falls back to the
                // lamp image.
                case (byte)PrgStarlight.enumDrivenOutputType.OUT_LMP:
                    iimg.Source = ClsApplication.LoadImageFromPath("/Img/IconeStarlight5/lamp_64.png");
                    break;
                case (byte)PrgStarlight.enumDrivenOutputType.OUT_DOOR:
                    iimg.Source = ClsApplication.LoadImageFromPath("/Img/IconeStarlight5/door_64.png");
                    break;
                case (byte)PrgStarlight.enumDrivenOutputType.OUT_GATE:
                    iimg.Source = ClsApplication.LoadImageFromPath("/Img/IconeStarlight5/gate_64.png");
                    break;
                case (byte)PrgStarlight.enumDrivenOutputType.OUT_ENGINE:
                    iimg.Source = ClsApplication.LoadImageFromPath("/Img/IconeStarlight5/engine_64.png");
                    break;
                case (byte)PrgStarlight.enumDrivenOutputType.OUT_PUSHBUTTON:
                    iimg.Source = ClsApplication.LoadImageFromPath("/Img/IconeStarlight5/pushbutton_64.png");
                    break;
                default:
                    iimg.Source = ClsApplication.LoadImageFromPath("/Img/IconeStarlight5/lamp_64.png");
                    break;
            }

            lb1.Content = Name;
            lb1.BorderBrush = null;
            lb1.Background = bt.Background;
            lb1.Foreground = (System.Windows.Media.Brush)FindResource("SecondaryTextBrush");

            string NomeU = "-";

            // OutNumber is 1-based, so a value of 3 shows the name of output index 2; values above
            // MaxUscite show "-".
            if (OutNumber <= ClsApplication.Centrale.MaxUscite)
            {
                NomeU = ClsApplication.GetOutputName((int)OutNumber - 1);
            }

            lb2.Content = NomeU;
            lb2.BorderBrush = null;
            lb2.Background = bt.Background;

            st.Orientation = Orientation.Vertical;
            st.Children.Add(iimg);
            st.Children.Add(lb1);
            st.Children.Add(lb2);
            
            bt.Content = st;

            // Aggiunge l'EventHandler per questo bottone
            bt.Click += BtDriveOutput_Click;

            return bt;
        }

        /// <summary>
        /// Opens the output editor on the first free slot, passing device by reference so the
        /// editor writes into the same object. The panel is reloaded only when the editor confirms.
        /// </summary>
        private void BtNuovaUscita_Click(object sender, RoutedEventArgs e)
        {
            int Index = GetIndexLiberoDriveOutput();
            // A result of MAX_DRIVEN_OUTPUT means all six slots are used, so nothing is opened.
            if (Index == -1 || Index >= MAX_DRIVEN_OUTPUT)
            {
                return;
            }

            FormsUtils.FrmDrivenOutput r = new FormsUtils.FrmDrivenOutput(ref device, Index);
            r.ShowDialog();

            if(r.DialogResult == true)
            {
                CaricaDrivenOutputs();
            }
        }

        /// <summary>
        /// Edits the selected slot in the same way as a new one, and requires a button to be
        /// selected first.
        /// </summary>
        private void BtEditOutput_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDriveOutput == -1)
            {
                return;
            }

            FormsUtils.FrmDrivenOutput r = new FormsUtils.FrmDrivenOutput(ref device, SelectedDriveOutput);
            r.ShowDialog();

            if (r.DialogResult == true)
            {
                CaricaDrivenOutputs();
            }
        }

        /// <summary>
        /// Clears the selected slot's name, output and type. Only the last used slot may be
        /// cleared, which keeps used slots contiguous for CaricaDrivenOutputs.
        /// </summary>
        private void BtCancellaOutput_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDriveOutput == -1)
            {
                return;
            }

            // With slots 0–2 used, the free index is 3, so only slot 2 passes this check;
            // selecting slot 0 or 1 shows the message instead.
            if(SelectedDriveOutput < GetIndexLiberoDriveOutput() - 1)
            {
                ClsApplication.ShowMessage("Si può cancellare solo l'ultima uscita programmata", false);
                return;
            }

            // A fresh zero-filled array is used to blank the 16-byte name row.
            byte[] nome = new byte[16];

            for (int i = 0; i < 16; i++)
            {
                device.OutputsNames[SelectedDriveOutput, i] = nome[i];
            } 

            device.DrivenOutputs[SelectedDriveOutput] = 0; 
            device.OutputsTypes[SelectedDriveOutput] = 0;

            CaricaDrivenOutputs();
        }

        /// <summary>
        /// Toggles the selection of a driven-output button using its border brush. Clicking the
        /// selected button clears it and sets SelectedDriveOutput to -1; clicking another button
        /// moves the selection to it.
        /// </summary>
        private void BtDriveOutput_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;

            // This compares the border against the brush returned by FindResource, so the selected
            // state is recognised only when the same resource object was assigned below.
            if(bt.BorderBrush == (System.Windows.Media.Brush)FindResource("DarkPrimaryBrush"))
            {
                bt.BorderBrush = null;
                SelectedDriveOutput = -1;
                return;
            }

            DeselezionaDriveOutputs(sender);

            // Altrimenti seleziona questo bottone
            bt.BorderBrush = (System.Windows.Media.Brush)FindResource("DarkPrimaryBrush");
            SelectedDriveOutput = (int)bt.Tag;
        }

        /// <summary>
        /// Resets the border of every output button except the given one, so at most one button
        /// looks selected.
        /// </summary>
        private void DeselezionaDriveOutputs(object sender)
        {
            foreach (Button b in PnlDrivenOutputs.Children)
            {
                if(b != sender)
                {
                    b.BorderBrush = null;
                }
            }
        }




        #endregion
    }
}
