/*
 * A WPF user control for firmware work on a central unit. It sends a firmware image to the central
 * unit, copies a file to its SD card, and upgrades and reads the versions of the RS485 detectors
 * and sirens programmed in it. On load it subscribes to the central unit's events, shows its
 * version, builds the peripheral list from the programming data and asks for all detector
 * versions; on unload it unsubscribes. Button handlers put the chosen file or grid row into shared
 * state (Centrale.temp.FwData or the Last* fields) and queue a command with AddCommand. Replies
 * arrive as events whose handlers move to the UI thread through the dispatcher to update the
 * progress bar, grid rows and buttons.
 */
using FendeLia;
using ImxGate.Cls;
using iMX.CustomArgs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading;
using iMX;

namespace ImxGate.TestImpianto
{

	public partial class CtlTestFirmware : UserControl
	{

		private bool FormLoaded;
		/// <summary>
		/// Address of the peripheral picked for upgrade. The single-reply handlers match it against
		/// Indirizzo, and InviaCheckVersioneSingolo sends it minus one; it is cut from ushort to
		/// byte when stored.
		/// </summary>
		private byte LastDetectorIndex;

		public CtlTestFirmware()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Grid source: detector rows first, then siren rows. The upgrade click indexes it with
		/// GridCanali.SelectedIndex, so its order must match the grid's row order.
		/// </summary>
		List<ClsCanaleGrid> lstChannels = new List<ClsCanaleGrid>();
		/// <summary>
		/// Set by the upgrade click; it picks the siren or the detector read command for the
		/// version check after the upgrade.
		/// </summary>
		private bool LastElementSiren;

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Every subscription here is undone in UserControl_Unloaded. Without that, a reloaded
			// control would get each event twice and the old instance would keep reacting.
			ClsApplication.Centrale.FirmwareDownloadCommandEvent += Centrale_FirmwareDownloadCommandEvent;
			ClsApplication.Centrale.FirmwareDownloadProgress += Centrale_FirmwareDownloadProgress;
			ClsApplication.Centrale.RsDetectorAllTypeRequestEvent += Centrale_RsDetectorAllTypeRequestEvent;
			ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;
			ClsApplication.Centrale.FileDownloadCommandEvent += Centrale_FileDownloadCommandEvent;
			ClsApplication.Centrale.PeriphUpgCmdEvent += Centrale_PeriphUpgCmdEvent;
			ClsApplication.Centrale.RsDetectorTypeRequestEvent += Centrale_RsDetectorTypeRequestEvent;
			ClsApplication.Centrale.RsSirenTypeRequestEvent += Centrale_RsSirenTypeRequestEvent;

			int verpri = ClsApplication.Centrale.head.VersionePrincipale;
			int virsec = ClsApplication.Centrale.head.VersioneRevisioni;
			// Revision is padded to two digits, e.g. 3 and 5 give "3.05".
			TxtVersione.Text = Convert.ToString(verpri) + "." + Convert.ToString(virsec).PadLeft(2, '0');

			// A GATE device hides the peripheral grid and the detector upgrade, so only the panel
			// firmware and file upload remain usable.
			if (ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) == ClsApplication.EnumTipoDevice.GATE)
			{
				GridCanali.Visibility = Visibility.Hidden;
				BtUploadDetectors.Visibility = Visibility.Hidden;
				ImgDetector.Visibility = Visibility.Hidden;
			}
			else
			{
				CaricaDatiRilevatori();
				// Versions are asked for only when there are peripherals. The progress shown here
				// is hidden by Centrale_RsDetectorAllTypeRequestEvent when the reply comes in.
				if (lstChannels.Count > 0)
				{
					ClsApplication.ShowProgress("Carico informazioni periferiche","");
					InviaCheckVersioni();
				}
			}

			FormLoaded = true;
		}



		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			ClsApplication.Centrale.FirmwareDownloadCommandEvent -= Centrale_FirmwareDownloadCommandEvent;
			ClsApplication.Centrale.FirmwareDownloadProgress -= Centrale_FirmwareDownloadProgress;
			ClsApplication.Centrale.RsDetectorAllTypeRequestEvent -= Centrale_RsDetectorAllTypeRequestEvent;
			ClsApplication.Centrale.ErrorEvent -= Centrale_ErrorEvent;
			ClsApplication.Centrale.FileDownloadCommandEvent -= Centrale_FileDownloadCommandEvent;
			ClsApplication.Centrale.PeriphUpgCmdEvent -= Centrale_PeriphUpgCmdEvent;
			ClsApplication.Centrale.RsDetectorTypeRequestEvent -= Centrale_RsDetectorTypeRequestEvent;
			ClsApplication.Centrale.RsSirenTypeRequestEvent -= Centrale_RsSirenTypeRequestEvent;	
		}

		private void CaricaDatiRilevatori()
		{
			// Cleared first so that loading again does not duplicate rows.
			lstChannels.Clear();
			// RS485
			for (int index = ClsApplication.Centrale.head.NumIplus * 10; index < ClsApplication.Centrale.MaxCanali; ++index)
			{
				// The scan starts at NumIplus * 10, so with NumIplus 2 the first channel looked at
				// is 20. Only addresses 1 to 80 become rows.
				if (ClsApplication.Centrale.prog.PrgCanaleIndirizzo[index] > 0 && ClsApplication.Centrale.prog.PrgCanaleIndirizzo[index] <= 80)
				{
					ClsCanaleGrid row = new ClsCanaleGrid();
					row.Index = index;
					row.Indirizzo = ClsApplication.Centrale.prog.PrgCanaleIndirizzo[index];
					// Names are NUL padded; NULs become spaces and are trimmed.
					row.Nome = ClsApplication.GetChannelName(index).Replace('\0', ' ').Trim();
					row.Dispositivo = ClsApplication.Centrale.prog.PrgCanaleDispositivo[index];
					row.IsRilevatore = true;
					lstChannels.Add(row);
				}
			}

			// Sirene
			for (int index = 0; index < ClsApplication.Centrale.head.NumSirene; ++index)
			{
				if (ClsApplication.Centrale.head.TipoSirene[index] > 0)
				{
					ClsCanaleGrid row = new ClsCanaleGrid();
					// Sirens get Index offset by 80 so the upgrade click can tell them apart
					// (Index >= 80) and recover the slot. Slot 2 gives Index 82 and Indirizzo 3.
					row.Index = index + 80;
					row.Indirizzo = (ushort)(index + 1);
					row.Nome = ClsApplication.GetSirenName(index).Replace('\0', ' ').Trim();
					row.Dispositivo = ClsApplication.Centrale.head.TipoSirene[index];
					row.IsRilevatore = false;
					lstChannels.Add(row);
				}
			}


			// List<T> raises no change notifications, so Refresh makes the grid redraw.
			GridCanali.ItemsSource = lstChannels;
			GridCanali.Items.Refresh();
		}


		private void Centrale_ErrorEvent(object sender, EventArgs e)
		{
			// The cast assumes the central unit always raises this event with ErrorArgs.
			var er = (ErrorArgs)e;

			// Invoke runs the delegate on the UI thread and blocks the raising thread until it
			// finishes.
			App.Current.Dispatcher.Invoke(delegate
			{
				ClsApplication.ShowMessage("Errore aggiornamento firmware: "+er.Err.ToString(),true);
				ProgressFirmware.Value = ProgressFirmware.Minimum;
				LbTempoStimato.Content = "";
				// Re-enables the buttons disabled when a firmware or file send started.
				BtUpdatePanel.IsEnabled = true;
				BtUploadDetectors.IsEnabled = true;
			});
		}



	

		private void Centrale_FirmwareDownloadProgress(object sender, EventArgs e)
		{
			var progress = ClsApplication.Centrale.temp.FwData.Progress;
			var Tprogress = ClsApplication.Centrale.temp.FwData.TimePerPacket;
			var packetnr = ClsApplication.Centrale.temp.FwData.PacketCounter;
			var npkt = ClsApplication.Centrale.temp.FwData.PacketNumber;

			// Progress outside 0 to 100 is ignored, leaving the last shown value.
			if (progress >= 0 && progress <= 100)
			{
				// Remaining time is time per packet times packets left, used as TimeSpan ticks
				// (100 ns). Example: 500000 ticks (50 ms) times 1200 packets gives 60 s, shown as
				// "1 min, 0 sec". Only the Minutes and Seconds components are printed.
				var j = Tprogress * (npkt - packetnr);
				var ts = new TimeSpan(j);

				App.Current.Dispatcher.Invoke(delegate
				{
					LbTempoStimato.Content = "Tempo stimato: " + ts.Minutes.ToString() + " min, " + ts.Seconds.ToString() + " sec";
					ProgressFirmware.Value = progress;
				});
			}
		}

		/// <summary>
		/// Raised when the firmware transfer to the central unit completes; resets the bar and
		/// unlocks the buttons.
		/// </summary>
		private void Centrale_FirmwareDownloadCommandEvent(object sender, EventArgs e)
		{
			App.Current.Dispatcher.Invoke(delegate
			{
				ProgressFirmware.Value = ProgressFirmware.Minimum;
				LbTempoStimato.Content = "Aggiornamento firmware inviato";
				BtUpdatePanel.IsEnabled = true;
				BtUploadDetectors.IsEnabled = true;
			});
		}

		/// <summary>
		/// Raised when the file upload completes; the file is now on the central unit's SD card.
		/// </summary>
		private void Centrale_FileDownloadCommandEvent(object sender, EventArgs e)
		{
			App.Current.Dispatcher.Invoke(delegate
			{
				ClsApplication.ShowMessage("File firmware caricato in SD Card",false);
				ProgressFirmware.Value = ProgressFirmware.Minimum;
				LbTempoStimato.Content = "";
				BtUpdatePanel.IsEnabled = true;
				BtUploadDetectors.IsEnabled = true;
			});
		}

		private void Centrale_RsDetectorTypeRequestEvent(object sender, EventArgs e)
		{

			App.Current.Dispatcher.Invoke(delegate
			{
				ClsApplication.HideProgress();
				ClsApplication.ShowTimedCheck(2.0f);
				// Buff holds address, type, major and minor version, so bytes 1 and 2 go to the
				// row for LastDetectorIndex.
				var er = (BufferArgs)e;

				if (er != null)
					if (er.Buff != null)
					{
						// indirizzo, tipo, vp, vs
						var id = lstChannels.FindIndex(x => x.Indirizzo == LastDetectorIndex && x.IsRilevatore == true);
						if (id >= 0)
						{
							var row = lstChannels[id];
							if (row != null)
							{
								row.VersionePrincipale = er.Buff[1];
								row.VersioneRevisioni = er.Buff[2];
								// ClsCanaleGrid is a class, so the row was already changed in
								// place. The grid still needs Refresh because the row raises no
								// notifications.
								lstChannels[id] = row;
							}
							GridCanali.Items.Refresh();
						}

					}				
			});
		}

		private void Centrale_RsSirenTypeRequestEvent(object sender, EventArgs e)
		{
			App.Current.Dispatcher.Invoke(delegate
			{
				ClsApplication.HideProgress();
				ClsApplication.ShowTimedCheck(2.0f);
				var er = (BufferArgs)e;

				if (er != null)
					if (er.Buff != null)
					{
						// Siren addresses start at 1 like detector addresses, so IsRilevatore ==
						// false keeps a siren reply from updating a detector with the same
						// address.
						var id = lstChannels.FindIndex(x => x.Indirizzo == LastDetectorIndex && x.IsRilevatore == false);
						if (id >= 0)
						{
							var row = lstChannels[id];
							if (row != null)
							{
								row.VersionePrincipale = er.Buff[1];
								row.VersioneRevisioni = er.Buff[2];
								lstChannels[id] = row;
							}
							GridCanali.Items.Refresh();
						}

					}
			});
		}

		private void Centrale_RsDetectorAllTypeRequestEvent(object sender, EventArgs e)
		{		
			App.Current.Dispatcher.Invoke(delegate
			{
				ClsApplication.HideProgress();
				var er = (BufferArgs)e;
				ClsCanaleGrid row = null;

				if (er != null)
					if (er.Buff != null)
						if (er.Buff.Length >= 240)
						{
							// cnt is the address of the current record and steps by one for every
							// 3 bytes.
							byte cnt = 1;
							for (int i = 0; i < 240; i += 3)
							{
								var id = lstChannels.FindIndex(x => x.Indirizzo == cnt && x.IsRilevatore == true);
								if (id != -1)
								{
									row = lstChannels[id];
									if (row != null)
									{
										row.VersionePrincipale = er.Buff[i + 1];
										row.VersioneRevisioni = er.Buff[i + 2];
										// (i / 3) + 1 equals cnt here, so the address is left as
										// it was.
										row.Indirizzo = (byte)((i / 3) + 1);
										lstChannels[id] = row;
									}
								}

								cnt++;
							}
							GridCanali.Items.Refresh();
						}
			});
		}


		/// <summary>
		/// Evento di ricezione dei dati ricevuti dalla periferica dopo l' aggiornamento firmware preso dalla Eprom della centrale
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Centrale_PeriphUpgCmdEvent(object sender, EventArgs e)
		{
			/* attendo 2 sec x dare tempo alle periferiche di aggiornarsi */
			Thread.Sleep(2000);
			
			// After the pause, byte 2 of the reply is the upgrade result code: 0 means success, 1
			// to 11 have their own messages, anything else is generic.
			App.Current.Dispatcher.Invoke(delegate
			{
				var buf = ((BufferArgs)e).Buff;
				ClsApplication.HideProgress();

				if (buf != null)
				{
					byte ErroreAggiornamentoPeriferica = buf[2];
					switch (ErroreAggiornamentoPeriferica)
					{
						// On success a version read is queued for the same peripheral. Its reply
						// reaches the detector or siren type handler, which hides the progress
						// shown here.
						case 0: /* Se non ci sono errori controllo la periferica */
							ClsApplication.ShowProgress("Controllo periferica in corso...", "");
							InviaCheckVersioneSingolo();
							break;

						default: /* Ci sono degli errori nell'aggiornamento */
							String AggiornamentoPerifericaMsg;
							switch (ErroreAggiornamentoPeriferica)
							{
								case 1:
									AggiornamentoPerifericaMsg = "Errore aggiornamento periferica. Codice: " + ErroreAggiornamentoPeriferica;
									break;
								case 2:
									AggiornamentoPerifericaMsg = "Errore file system";
									break;
								case 3:
									AggiornamentoPerifericaMsg = "File di aggiornamento non trovato";
									break;
								case 4:
									AggiornamentoPerifericaMsg = "Errore apertura file di aggiornamento";
									break;
								case 5:
									AggiornamentoPerifericaMsg = "File di aggiornamento corrotto";
									break;
								case 6:
									AggiornamentoPerifericaMsg = "La periferica non risponde";
									break;
								case 7:
									AggiornamentoPerifericaMsg = "Aggiornamento periferica non possibile";
									break;
								case 8:
									AggiornamentoPerifericaMsg = "La periferica non esegue il Boot";
									break;
								case 9:
									AggiornamentoPerifericaMsg = "Blocco Hex di aggiornamento corrotto";
									break;
								case 10:
									AggiornamentoPerifericaMsg = "Errore di invio blocco dati";
									break;
								case 11:
									AggiornamentoPerifericaMsg = "Errore riavvio periferica";
									break;
								default:
									AggiornamentoPerifericaMsg = "Errore generico";
									break;
							}
							ClsApplication.ShowMessage("La procedura di aggiornamento non è stata completata: " + AggiornamentoPerifericaMsg, true);
							break;
					}
				}
			});
		}






		private void InviaCheckVersioni()
		{
			// One data byte 0 asks for the versions of all RS485 detectors; the reply is handled
			// by Centrale_RsDetectorAllTypeRequestEvent.
			var cmd = Cls.ClsApplication.EnumComandiCentrale.CTR_RS485_1_256_LOCAL_READ;
			byte[] cmddat = new byte[1];
			cmddat[0] = 0;
			ClsApplication.Centrale.AddCommand((byte)cmd, cmddat);
		}
		private void InviaCheckVersioneSingolo()
		{
			if (LastElementSiren == false)
			{
				var cmdRil = ClsApplication.EnumComandiCentrale.CTR_RS485_DATA_READ;
				byte[] cmddatRil = new byte[1];
				// The stored address is 1-based and the command takes it 0-based, e.g. address 5
				// is sent as 4.
				cmddatRil[0] = (byte)(LastDetectorIndex - 1);
				ClsApplication.Centrale.AddCommand((byte)cmdRil, cmddatRil);
			}
			else
			{
				var cmdSirena = ClsApplication.EnumComandiCentrale.CTR_RS485_SIREN_READ;
				byte[] cmddatSirena = new byte[1];
				cmddatSirena[0] = (byte)(LastDetectorIndex - 1);
				ClsApplication.Centrale.AddCommand((byte)cmdSirena, cmddatSirena);
			}
		}




		/// <summary>
		/// Hides the progress overlay and shows a half-second check mark on the UI thread.
		/// </summary>
		void AggiornaDatiUI()
		{
			App.Current.Dispatcher.Invoke(delegate
			{
				ClsApplication.HideProgress();
				ClsApplication.ShowTimedCheck(0.5f);
			});
		}


		private void BtUpdatePanel_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog OpenFileDlg = new Microsoft.Win32.OpenFileDialog();
			OpenFileDlg.Filter = "File hex|*.hex|Tutti i file|*.*";
			Nullable<bool> result = OpenFileDlg.ShowDialog();

			if (result == true)
			{
				// Buttons stay disabled until the command, progress error or completion events
				// re-enable them.
				this.BtUpdatePanel.IsEnabled = false;
				this.BtUploadDetectors.IsEnabled = false;
				this.ProgressFirmware.Value = ProgressFirmware.Minimum;
				this.LbTempoStimato.Content = "";

				// The whole file is read into memory and stored with its name in the shared FwData
				// before the command is queued, so the data is in place before the command is
				// processed.
				var findata = System.IO.File.ReadAllBytes(OpenFileDlg.FileName);
				var fname = Utils.StringToBytes(OpenFileDlg.SafeFileName);
				ClsApplication.Centrale.temp.FwData.fileBuffer = findata;
				ClsApplication.Centrale.temp.FwData.fileName = fname;
				ClsApplication.Centrale.AddCommand((byte)ClsApplication.EnumComandiCentrale.CTR_FWDEVICE_REQUEST, null);
			}
		}

		private void BtUploadFile_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog OpenFileDlg = new Microsoft.Win32.OpenFileDialog();
			OpenFileDlg.Filter = "File hex|*.hex|Tutti i file|*.*";
			Nullable<bool> result = OpenFileDlg.ShowDialog();

			if (result == true)
			{
				this.BtUpdatePanel.IsEnabled = false;
				this.BtUploadDetectors.IsEnabled = false;
				this.ProgressFirmware.Value = ProgressFirmware.Minimum;

				var findata = System.IO.File.ReadAllBytes(OpenFileDlg.FileName);
				// Unlike the panel update, the file name is first passed through
				// AdjustStringLength with length 124 before conversion to bytes.
				var fname = Utils.StringToBytes(ClsApplication.AdjustStringLength(OpenFileDlg.SafeFileName,124, true));
				ClsApplication.Centrale.temp.FwData.fileBuffer = findata;
				ClsApplication.Centrale.temp.FwData.fileName = fname;
				ClsApplication.Centrale.AddCommand((byte)ClsApplication.EnumComandiCentrale.CTR_FILE_DESTINATION, null);
			}
		}

		private void BtAggiornaRilevatore_Click(object sender, RoutedEventArgs e)
		{
			// Without a selected row there is nothing to upgrade.
			if (GridCanali.SelectedIndex == -1)
				return;

			var row =lstChannels[GridCanali.SelectedIndex];
			Cls.ClsApplication.EnumComandiCentrale cmd;
			LastDetectorIndex = (byte)row.Indirizzo;
			byte[] cmddat = new byte[2];

			cmddat[0] = row.Dispositivo;

			// Payload is device type then slot: a siren with Index 82 sends slot 2, a detector
			// sends its channel index.
			if (row.Index >= 80)   //Siren
			{
				cmddat[1] = (byte)(row.Index - 80);				
				LastElementSiren = true;
			}
			else   // Detector
			{
				cmddat[1] = (byte)row.Index;
				LastElementSiren = false;
			}

			ClsApplication.ShowProgress("Aggiornamento periferica in corso...", "");
			
			cmd = ClsApplication.EnumComandiCentrale.CTR_UPG_PERIPH_FIRMWARE;			
			ClsApplication.Centrale.AddCommand((byte)cmd, cmddat);
			
		}



		/// <summary>
		/// One grid row; the read-only string and image properties are computed from the stored
		/// values for display binding.
		/// </summary>
		internal class ClsCanaleGrid
		{
			public int Index { get; set; }
			public int Numero { get; set; }
			public string Nome { get; set; }
			public byte Dispositivo { get; set; }
			public bool IsRilevatore { get; set; }
			public ushort Indirizzo { get; set; }
			/// <summary>
			/// The two version bytes are fields, filled by the reply handlers and shown through
			/// VersioneFirmware.
			/// </summary>
			public byte VersionePrincipale;
			public byte VersioneRevisioni;

			public string StringNumero
			{
				get
				{
					// One-based display number, so sirens show as 81 and up.
					return Convert.ToString(Index + 1);
				}
			}

			public string StringDispositivo
			{
				get
				{
					// Shows the enum name with underscores replaced by spaces; a byte with no
					// matching member prints as its number.
					return ((ClsApplication.enumPeriferiche)Dispositivo).ToString().Replace("_", " ");
				}
			}

			public BitmapImage ImgDispositivo
			{
				get
				{
					return ClsApplication.ImmaginePeriferica(Dispositivo);
				}
			}

			public string StringIndirizzo
			{
				get
				{
					return Convert.ToString(Indirizzo);
				}
			}

			public string VersioneFirmware
			{
				get
				{
					string virsec = Convert.ToString(VersioneRevisioni);
					// Pads the revision to two digits: 2 and 7 give "2.07", 2 and 15 give "2.15".
					if (VersioneRevisioni < 10)
						virsec = "0" + virsec;
					return VersionePrincipale.ToString() + "." + virsec;
				}
			}
		}

	}
}
