#region Using directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Solo.Cls;
using Solo.FormsUtils;
using System.IO;
using Solo.CtlProgrammazione;
using System.Timers;
using Microsoft.Win32;
using SoloLite;
using static UsbPod.ClsUsbPod;

#endregion

namespace Solo 
	{
	public partial class MainWindow : Window 
		{

		private byte[] srcBuffer;
		private bool SendProgramming;
		private bool SuppressWarnings;
		private Properties.Settings set = new Properties.Settings();
		public MainWindow()
			{
			// Set before InitializeComponent so that localized resources loaded by the XAML use
			// the Italian culture.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("it");

			InitializeComponent();

			}

		private void Window_Loaded(object sender, RoutedEventArgs e)
			{

			// Aggiornamento delle impostazioni utente se è il primo avvio
			if (set.ShowUpdateNotes)
				{
				// Upgrade copies the settings of the previous install. The flag is cleared after
				// that call, so the copy runs only once and a later start keeps the user's values.
				set.Upgrade();
				set.ShowUpdateNotes = false;
				set.Save();
				}


			ClsApplication.Theme = set.Theme;
			ClsApplication.EASY_MODE = set.EasyMode;
			ClsApplication.TipoConnessione.CodiceUtente = set.LastCode;
			ClsApplication.LIVE_CHECK = set.LiveCheck;
			ImpostaTema();

			// Pulsanti visibili solo in versione Debug
			if (AppContext.BaseDirectory.ToUpper().Contains("DEBUG"))
				{
				BtWizardWlink.Visibility = Visibility.Visible;
				}
			else
				{
				BtWizardWlink.Visibility = Visibility.Collapsed;
				}

			// Aggiorna il titolo della finestra
			Version v = Assembly.GetEntryAssembly().GetName().Version;

			this.Title = "Solo Lite " + v.ToString() + " [" + ClsApplication.ApplicationFile + "]";

			// The loaded bytes are copied into srcBuffer as the baseline that Window_Closing
			// compares against. The header's connection type and radio id are applied to the
			// connection before ImpostaConnessione runs.
			if (ClsApplication.ApplicationFile != "")
				{
				byte[] fileBuffer = File.ReadAllBytes(ClsApplication.ApplicationFile);
				srcBuffer = new byte[fileBuffer.Length];

				// Creo una copia del buffer per il confronto in uscita
				for (int i = 0; i < fileBuffer.Length; i++)
					{
					srcBuffer[i] = fileBuffer[i];
					}

				// Il file definito nel db è stato caricato
				ClsApplication.Centrale.ReadProgrammingFromFile(fileBuffer);
				ClsApplication.TipoConnessione.TipoConnessione = (ClsApplication.EnumTipoConnessione)ClsApplication.Centrale.head.ConnectionType;
				ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.head.RadioId;
				ClsApplication.TipoConnessione.UID = ClsApplication.GetUidString();

				ClsApplication.TipoConnessione.UIDPassword = iMX.Utils.BytesToString(ClsApplication.Centrale.head.CheckPassword);
				ClsApplication.TipoConnessione.Set = true;
				ImpostaConnessione();
				}
			else
				{
				// Caricamento del file di default di Solo
				if (File.Exists("default.slt"))
					{
					byte[] fileBuffer = File.ReadAllBytes("default.slt");
					srcBuffer = new byte[fileBuffer.Length];

					// Creo una copia del buffer per il confronto in uscita
					for (int i = 0; i < fileBuffer.Length; i++)
						{
						srcBuffer[i] = fileBuffer[i];
						}

					ClsApplication.Centrale.ReadProgrammingFromFile(fileBuffer);

					}
				// The same id is written both to the header and to the connection, so a new
				// programming and the link target stay in agreement. If default.slt is missing,
				// srcBuffer stays null and the check for unsaved changes on closing is skipped.
				ClsApplication.Centrale.head.RadioId = 6795;
				ClsApplication.TipoConnessione.Set = true;
				ClsApplication.TipoConnessione.IdSistemaWlink =  6795;
				ImpostaConnessione();
				}


			// Apre la pagina
			CtlPrgGenerale ctlGen = new CtlPrgGenerale();
			ctlGen.CentraleCambiata += General_CentraleCambiata;
			MostraCtlProgrammazione(ctlGen);

			// Aggiorna le voci di menu e i pulsanti in rapporto
			// allo stato di programmazione che è attivo.
			AggiornaAbilitazioniMenu();

			// Gestione dell'UsbPod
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
			ClsApplication.Centrale.usbPod.UsbPodCompletedResetCryptoSynchro += UsbPod_UsbPodCompletedResetCryptoSynchro;

			// Eventi delle classi di programmazione
			ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;
			ClsApplication.Centrale.ProgressEvent += Centrale_ProgressEvent;
			ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
			ClsApplication.Centrale.ProgrammingCommandEvent += Centrale_ProgrammingCommandEvent;

			//avvia la libreria USBpod (fermata in Window_Closing)
			ClsApplication.Centrale.usbPod.StartUsbPodLibrary();
			}

		private void Window_Closing(object sender, CancelEventArgs e)
			{
			//ferma la liberia USBpod
			ClsApplication.Centrale.usbPod.StopUsbPodLibrary();

			// Controllo su ultima modifica non salvata

			if (srcBuffer != null)
				{
				
				// The save prompt is shown only when the current page passes validation. Otherwise
				// the window stays open, with the page's own message, and the USBpod library starts
				// again.
				if (CheckDatiCorretti())
					{
					bool modifiche = false;
					// Se i dati sono corretti si para davvero, altrimenti
					// l'utente viene bloccato in modifica fino a quando non
					// mette a posto i dati errati
					// Aggiorno la data ultima modifica
					ClsApplication.Centrale.head.TimeStamp = (UInt32)(DateTime.Today.Day |
							(DateTime.Today.Month << 8) |
							((DateTime.Today.Year - 2000) << 16));

					// Controllo se il file della centrale corrente è
					// eguale a quello caricato. La dimensione del file è ininfluente
					// perchè viene sempre gestito un file completo
					byte[] dstBuffer = ClsApplication.Centrale.WriteProgrammingToFile();
					// Only the body after the first 106 bytes is compared, over 16384 bytes
					// (indices 106 to 16489), so both buffers must be at least 16490 bytes long.
					// Bytes before index 106 are not compared, so a difference there alone does
					// not trigger the save prompt.
					int idxStart = 106; // Salta l'header del file
					for (int i = 0; i < 16384; i++)
						{
						if (dstBuffer[idxStart] != srcBuffer[idxStart])
							{
							modifiche = true;
							break;
							}
						idxStart++;
						}

					if (modifiche)
						{
						if (MessageBox.Show("Salvare le modifiche?", "Attenzione", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
							{
							// Called with null arguments. This is valid only because validation
							// has just passed, so MnSalva_Click never reaches its e.Handled line
							// here.
							MnSalva_Click(null, null);
							}
						}
					}
				else
					{
					e.Cancel = true;
					ClsApplication.Centrale.usbPod.StartUsbPodLibrary();
					}
				}
			}

		private void MainWindow_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
			{
			// Ctrl+wheel changes the window font size by one point per notch, and the size never
			// goes below 1.
			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
				{
				if (e.Delta > 0)
					this.FontSize += 1;
				if (e.Delta < 0 && this.FontSize > 1)
					this.FontSize -= 1;
				}
			}

		private void MnApri_Click(object sender, RoutedEventArgs e)
			{
			OpenFileDialog openFileDialog = new OpenFileDialog();

			openFileDialog.DefaultExt = ".slt|"; // Required file extension 
			openFileDialog.Filter = "File Solo Lite|*.slt"; // Optional file extensions
			openFileDialog.Multiselect = false;


			string fileName = "";
			if (openFileDialog.ShowDialog() == true)
				{
				// Leggo il percorso selezionato e il nome del file
				fileName = openFileDialog.FileName;
				}

			// A cancelled dialog leaves fileName empty and nothing changes. On success the new
			// file becomes both the current path and the comparison baseline.
			if (fileName.Length > 0)
				{
				// In qualunque momento l'utente carichi un
				// file nuovo, l'ultimo caricato diventa quello
				// di riferimento nel caso nascessero necessità
				// di speifico WIZARD

				byte[] fileBuffer = File.ReadAllBytes(fileName);

				// Aggiorna il nome del file
				ClsApplication.ApplicationFile = fileName;

				srcBuffer = new byte[fileBuffer.Length];

				// Creo una copia del buffer per il confronto in uscita
				for (int i = 0; i < fileBuffer.Length; i++)
					{
					srcBuffer[i] = fileBuffer[i];
					}

				// Il file definito nel db è stato caricato
				ClsApplication.Centrale.ReadProgrammingFromFile(fileBuffer);
				ClsApplication.TipoConnessione.TipoConnessione = (ClsApplication.EnumTipoConnessione)ClsApplication.Centrale.head.ConnectionType;
				ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.head.RadioId;
				ClsApplication.TipoConnessione.UID = ClsApplication.GetUidString();
				ClsApplication.TipoConnessione.UIDPassword = iMX.Utils.BytesToString(ClsApplication.Centrale.head.CheckPassword);
				ClsApplication.TipoConnessione.Set = true;
				ImpostaConnessione();
				this.Title = "Solo Lite " + Assembly.GetEntryAssembly().GetName().Version.ToString() + " [" + ClsApplication.ApplicationFile + "]";
				AggiornaUISelezionata();

				}
			}

		private void MnSalva_Click(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				// Callers that pass a null e do so only after validation has succeeded, so this
				// line is never reached with a null e.
				e.Handled = false;
				return;
				}


			// Leggo dalla classe Application il percorso e il file caricato
			string appFile = ClsApplication.ApplicationFile;
			// If no file exists at the current path (a new programming, or the file was removed),
			// this falls through to Save As. The timestamp is updated only on this branch.
			if (File.Exists(appFile))
				{
				// Aggiorno la data ultima modifica
				ClsApplication.Centrale.head.TimeStamp = (UInt32)(DateTime.Today.Day |
					(DateTime.Today.Month << 8) |
					((DateTime.Today.Year - 2000) << 16));

				ClsApplication.ProgrammingBuffer = ClsApplication.Centrale.WriteProgrammingToFile();
				File.WriteAllBytes(appFile, ClsApplication.ProgrammingBuffer);


				// Aggiorno il buffer sorgente (di confronto) da quello salvato
				srcBuffer = new byte[ClsApplication.ProgrammingBuffer.Length];
				for (int i = 0; i < ClsApplication.ProgrammingBuffer.Length; i++)
					{
					srcBuffer[i] = ClsApplication.ProgrammingBuffer[i];
					}

				ClsApplication.ShowTimedCheck(1.5f);
				return;
				}

			// Se arrivo qua vuol dire che non c'è un file valido del
			// quale eseguire un salvataggio forzato
			MnSalvaConNome_Click(null, null);
			}

		private void MnSalvaConNome_Click(object sender, RoutedEventArgs e)
			{
			// Si ricordi che l'utente può incorrere in un crash dell'applicazione se non è
			// stato definito un percorso di salvataggio, quando si clicca il pulsante salva
			// ma non è mai stato eseguito un "Salva con nome"
			if (!CheckDatiCorretti())
				{
				// Consente all'utente di correggere i dati
				// Ripristina lo stato del sistema al momento
				// dell'invio comando attivato ( causa la versione
				// corretta del programma del tipo di programmazione
				e.Handled = false;
				return;
				}

			SaveFileDialog openFileDialog = new SaveFileDialog();

			openFileDialog.DefaultExt = ".slt"; // Required file extension 
			openFileDialog.Filter = "File SoloLite|*.slt"; // Optional file extensions


			if (openFileDialog.ShowDialog() == true)
				{
				ClsApplication.ProgrammingBuffer = ClsApplication.Centrale.WriteProgrammingToFile();
				File.WriteAllBytes(openFileDialog.FileName, ClsApplication.ProgrammingBuffer);
				ClsApplication.ShowTimedCheck(1.5f);
				
				// Aggiorno il buffer sorgente (di confronto) da quello salvato
				srcBuffer = new byte[ClsApplication.ProgrammingBuffer.Length];
				for (int i = 0; i < ClsApplication.ProgrammingBuffer.Length; i++)
					{
					srcBuffer[i] = ClsApplication.ProgrammingBuffer[i];
					}

				// Aggiorno il titolo della finestra
				Version v = Assembly.GetEntryAssembly().GetName().Version;
				ClsApplication.ApplicationFile = openFileDialog.FileName;

				this.Title = "Solo Lite " + v.ToString() + " [" + ClsApplication.ApplicationFile + "]";

				}
			}

		private void MnSetConnessione_Click(object sender, RoutedEventArgs e)
			{
			FrmImpostazioniConnessione frmC = new FrmImpostazioniConnessione();
			if (frmC.ShowDialog() == true)
				{
				ImpostaConnessione();
				}
			}

		private void ImpostaConnessione()
			{
			// The user code is applied for every connection type. Unknown types fall through to
			// the wired settings.
			ClsApplication.Centrale.SetCode(ClsApplication.TipoConnessione.CodiceUtente);
			switch (ClsApplication.TipoConnessione.TipoConnessione)
				{
				case ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD:
					ClsApplication.Centrale.setCloudConnectionData(ClsApplication.TipoConnessione.UID, ClsApplication.TipoConnessione.UIDPassword);
					break;
				case ClsApplication.EnumTipoConnessione.RADIO_WLINK:
					// Impostazioni locali
					break;
				case ClsApplication.EnumTipoConnessione.TCP_IP:
					break;
				default :
				case ClsApplication.EnumTipoConnessione.WIRED :
					// Impostazioni locali
					ClsApplication.Centrale.usbPod.OldWiredCompatible = ClsApplication.TipoConnessione.UsbPodOldVersionMode;
					break;
				}

			}
		/// <summary>
		/// Clears the container before adding, so Children[0] is always the page just shown.
		/// CheckDatiCorretti and AggiornaUISelezionata both read only that slot.
		/// </summary>
		void MostraCtlProgrammazione(object Ctl)
			{
			this.SideMenu.Visibility = Visibility.Visible;
			this.PnlContainer.Children.Clear();
			this.PnlContainer.Children.Add((UIElement)Ctl);

			// Forza la pulizia della memoria
			GC.Collect();

			}
		private void UsbPod_UsbPodError(object sender, EventArgs e)
			{
			// Riporta in primo piano l'applicazione se questa è una
			// connessione via USBPod

			try
				{
				// Handlers raised by the USB pod and by Centrale touch the UI only through
				// Dispatcher.Invoke, because these events may arrive on a worker thread.
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{

					// The status turns red only when no buffer has arrived or an error code is
					// set. Otherwise the error event leaves the UI unchanged.
					if (ClsApplication.Centrale.usbPod.UsbPodData.BufferReceived == null ||
							ClsApplication.Centrale.usbPod.UsbPodData.Error != 0)
						{
						// Chiude la shadow UI di progress
						ClsApplication.HideProgress();
						this.LbStatoConnessione.Content = "USBPod Error";
						this.LbStatoConnessione.Background = (System.Windows.Media.Brush)(this.FindResource("DangerBrush"));
						}
				});
				}
			catch (Exception)
				{

				}
			}

		private void UsbPod_UsbPodConnected(object sender, EventArgs e)
			{

			System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
				this.LbStatoComando.Content = "USBPod connesso";
				});

			}

		private void UsbPod_UsbPodDisconnected(object sender, EventArgs e)
			{
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
				this.LbStatoComando.Content = "USBPod non trovato";
				});

			}

		private void UsbPod_UsbPodProgress(object sender, EventArgs e)
			{
			if (sender == null)
				{
				return;
				}

			// The sender carries the percentage. It is truncated, not rounded, so 57.9 is shown as
			// "57%". A null sender is ignored.
			float progress = Convert.ToSingle(sender);
			// Il metodo sotto mi sblocca l'interfaccia utente per consentire
			// la visualizzazione del progresso di attesa
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				ClsApplication.UpdateProgress("Trasferimento dati UsbPod: " + ((int)progress).ToString() + "%");
				this.LbStatoComando.Content = "Progress UsbPod: " + ((int)progress).ToString() + "%";
			});
			}

		private void UsbPod_UsbPodHeaderDevice(object sender, EventArgs e)
			{
			}

		private void UsbPod_UsbPodHeaderCp(object sender, EventArgs e)
			{
			// Decido che operazione fare dei dati così ricevuti
			// ovvero ho ricevuto l'header dalla Centrale!
			

			// Leggo l'header...
			ClsApplication.Centrale.head.ReadOkResponse(ClsApplication.Centrale.usbPod.UsbPodData.CommunicationHeader);

			// Aggiorna le voci di menu e i pulsanti in rapporto
			// allo stato di programmazione che è attivo.
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				AggiornaAbilitazioniMenu();
					AggiornaUISelezionata();
			});
			}

		private void UsbPod_UsbPodCompletedCp(object sender, EventArgs e)
			{
			// Questo evento viene richiesto quando la comunicazione con la
			// centrale è finita (ovvero il device è andato in timeout).
			// Scarico un dato di verifica dalla UI per decidere che operazioni
			// fare se ho letto oppure se ho scritto
			// Ricarico  l'interfaccia con gli ultimi dati pervenuti.
			if ((ClsApplication.Centrale.usbPod.UsbPodData.BufferReceived == null &&
					ClsApplication.Centrale.usbPod.UsbPodData.LastCommand == 161) ||
					ClsApplication.Centrale.usbPod.UsbPodData.Error != 0)
				{

				// Se la variabile BufferReceived è vuota allora ho verificato una condizione di errore nel trasferimento
				// dati. In questo caso sono andato in timeout, la programmazione non è arrivata o ha errori.
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					// Chiude la shadow UI di progress
					ClsApplication.HideProgress();
					this.LbStatoConnessione.Content = "Download error";
					this.LbStatoConnessione.Background = (System.Windows.Media.Brush)(this.FindResource("DangerBrush"));
				});

				// Ho subito un errore, quindi ESCO dalla procedura
				return;
				}

			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				// Chiude la shadow UI di progress
				ClsApplication.HideProgress();
				this.LbStatoConnessione.Content = "-";
				this.LbStatoConnessione.Background = (System.Windows.Media.Brush)(this.FindResource("BorderBrush"));
			});


			// Poichè il buffer non è vuoto, posso verificare l'ultimo comando eseguito:
			if (ClsApplication.Centrale.usbPod.UsbPodData.LastCommand == 161)
				{
				try
					{
					// Ho ricevuto, elaboro i dati...
					ClsApplication.Centrale.prog.ReadData(ClsApplication.Centrale.usbPod.UsbPodData.BufferReceived, 0);

					// Conferma pervenuta programmazione
					ClsApplication.ShowTimedCheck(1.5f);
					}
				catch (Exception ee)
					{
					// Ignora il messaggio ma logga l'evento
					ClsApplication.SaveLogsFile("Programmazione radio", "UsbPod_UsbPodCompletedCP", "-", ee.Message);
					}
				}

			// Aggiorna la UI per adattarla ai nuovi parametri di programmazione
			// utilizzando l'handler che è lo stesso previsto dalla programmazione TCP_IP
			AggiornaUISelezionata();
			}

		private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
			{
			// Posso fare qualcosa se ho ricevuto dati da una periferica
			// in questo caso non faccio nulla.
			}


		private void UsbPod_UsbPodWiredProgrammingRead(object sender, EventArgs e)
			{
			// Runs only when a wired programming has arrived. As with the radio path, a parse
			// failure is logged and the page is still reloaded.
			if (ClsApplication.Centrale.usbPod.UsbPodData.Prog != null)
				{
				// Chiude la shadow UI di progress
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
					{
						ClsApplication.HideProgress();
						this.LbStatoConnessione.Content = "-";
						this.LbStatoConnessione.Background = (System.Windows.Media.Brush)(this.FindResource("BorderBrush"));
					});

				// Ho ricevuto, elaboro i dati...
				try
					{
					ClsApplication.Centrale.prog.ReadData(ClsApplication.Centrale.usbPod.UsbPodData.Prog, 0);

					// Conferma pervenuta programmazione
					ClsApplication.ShowTimedCheck(1.5f);
					}
				catch (Exception ee)
					{
					// Ignora il messaggio ma logga l'evento
					ClsApplication.SaveLogsFile("Programmazione radio", "UsbPod_UsbPodCompletedCP", "-", ee.Message);
					}

				// Aggiorna la UI per adattarla ai nuovi parametri di programmazione
				// utilizzando l'handler che è lo stesso previsto dalla programmazione TCP_IP
				AggiornaUISelezionata();
				}
			}

		private void UsbPod_UsbPodWiredCodice(object sender, EventArgs e)
			{
			// Verifico la validità del dato ricevuto...
			// avvio la procedura di lettura
			if (ClsApplication.Centrale.usbPod.UsbPodData.CodeRequestSuccess)
				{
				// Partenza procedura di lettura programma
				ClsApplication.Centrale.usbPod.LetturaProgrammazioneWired();
				}
			else
				{
				// Sono errato! Chiedo la richiesta del codice tramite shadow
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
					{
						ClsApplication.ShowMessage("Codice errato", false);
					});
				}
			}

		private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
			{
			// Nasconde la barra operazioni
			try
				{
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
					{
						ClsApplication.HideProgress();
						this.LbStatoConnessione.Content = "Prog. Ricevuta";
						this.LbStatoConnessione.Background = (System.Windows.Media.Brush)(this.FindResource("BorderBrush"));
					});
				ClsApplication.ShowTimedCheck(1.5f);
				}
			catch (Exception ee)
				{
				ClsApplication.SaveLogsFile("Programmazione TCP-IP", "Centrale_ProgrammingRequestEvent", "-", ee.Message);
				}

			// Aggiorna la UI per adattarla ai nuovi parametri di programmazione
			AggiornaUISelezionata();
			}


		private void Centrale_ProgrammingCommandEvent(object sender, EventArgs e)
			{
			// Nasconde la barra operazioni
			try
				{
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
					{
						ClsApplication.HideProgress();
						this.LbStatoConnessione.Content = "Prog. inviata";
						this.LbStatoConnessione.Background = (System.Windows.Media.Brush)(this.FindResource("BorderBrush"));
					});
				ClsApplication.ShowTimedCheck(1.5f);
				}
			catch (Exception ee)
				{
				ClsApplication.SaveLogsFile("Programmazione TCP-IP", "Centrale_ProgrammingRequestEvent", "-", ee.Message);
				}
			}

		private void Centrale_ProgressEvent(object sender, EventArgs e)
			{

			// Converte l'oggetto di ingresso
			iMX.CustomArgs.ValueArgs op = (iMX.CustomArgs.ValueArgs)e;
			string progressString = "Programmazione centrale";
			float value = (float)op.Value;
			progressString += " " + ((int)value).ToString() + " %";

			// Scrive a UI
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				ClsApplication.UpdateProgress(progressString);
			});



			}

		private void Centrale_ErrorEvent(object sender, EventArgs e)
			{
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
{
	// The cast runs inside the dispatcher call, so the wrong argument type throws on the UI
	// thread.
	iMX.CustomArgs.ErrorArgs ee = (iMX.CustomArgs.ErrorArgs)e;
	ClsApplication.HideProgress();
	this.LbStatoConnessione.Content = ee.Err.ToString();
	this.LbStatoConnessione.Background = (System.Windows.Media.Brush)(this.FindResource("DangerBrush"));
	ClsApplication.ShowTimedError(ee.Err.ToString(), 4f);
});
			}

		void AggiornaAbilitazioniMenu()
			{
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				return;
			});

			}



		private void SideMenu_SelectionChanged(object sender, HandyControl.Data.FunctionEventArgs<object> e)
			{

			}

		private void SdMenu_Generale_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgGenerale ctl = new();
			ctl.CentraleCambiata += General_CentraleCambiata;
			MostraCtlProgrammazione(ctl);
			}

		// Gestisce il cambio della programmazione mentre lo
		// trsferimento è in corso
		private void General_CentraleCambiata(object? sender, EventArgs e)
			{
			AggiornaAbilitazioniMenu();
			}

		private void SdMenu_Linee_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgLinee ctl = new();
			MostraCtlProgrammazione(ctl);
			}

		private void SdMenu_Canali_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgCanali ctl = new();
			MostraCtlProgrammazione(ctl);
			}

		private void SdMenu_Rete_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}
			}

		private void SdMenu_Uscite_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgUscite ctl = new();
			MostraCtlProgrammazione(ctl);
			}

		private void SdMenu_Codici_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgUtenti ctl = new CtlPrgUtenti();
			MostraCtlProgrammazione(ctl);
			}

		private void SdMenu_Gruppi_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgGruppi ctl = new CtlPrgGruppi();
			MostraCtlProgrammazione(ctl);
			}


		private void SdMenu_Radio_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgWlink ctl = new CtlPrgWlink();
			MostraCtlProgrammazione(ctl);
			}


		private void SdMenu_Comunicatore_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgComunicatore ctl = new CtlPrgComunicatore();
			MostraCtlProgrammazione(ctl);
			}


		private void SdMenu_Terminali_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}
			}

		private void SdMenu_Sirene_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}
			}

		private void SdMenu_Alimentazioni_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgAlimentazioni ctl = new CtlPrgAlimentazioni();
			MostraCtlProgrammazione(ctl);
			}

		private void SdMenu_Varie_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgVarie ctl = new CtlPrgVarie();
			MostraCtlProgrammazione(ctl);
			}

		private void SdMenu_Timers_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgTimer ctl = new CtlPrgTimer();
			MostraCtlProgrammazione(ctl);
			}

		private void SdMenu_RemWlink_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}
			}

		private void SdMenu_SireneWlink_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgSireneWlink ctl = new CtlPrgSireneWlink();
			MostraCtlProgrammazione(ctl);
			}

		private void SdMenu_TerminaliWlink_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgTerminaliWlink ctl = new CtlPrgTerminaliWlink();
			MostraCtlProgrammazione(ctl);
			}

		private void SdMenu_Iplus_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}
			}

		private void SdMenu_WlinkPath_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgPercorsiInoltro ctl = new CtlPrgPercorsiInoltro();
			MostraCtlProgrammazione(ctl);
			}

		private void SdMenu_Display_Selected(object sender, RoutedEventArgs e)
			{
			if (!CheckDatiCorretti())
				{
				e.Handled = false;
				return;
				}

			CtlPrgVarieDisplay ctl = new CtlPrgVarieDisplay();
			MostraCtlProgrammazione(ctl);
			}

		bool CheckDatiCorretti()
			{
			// Relies on PnlContainer holding exactly one child, the current page.
			// MostraCtlProgrammazione keeps that true, so this must not run before the first page
			// is shown. Page types not listed here always pass validation.
			UIElement el = PnlContainer.Children[0];
			Type t = el.GetType();
			if (t == typeof(CtlPrgGenerale))
				{
				return ((CtlPrgGenerale)el).DatiCorretti();
				}
			else if (t == typeof(CtlPrgCanali))
				{
				return true;
				}
			else if (t == typeof(CtlPrgLinee))
				{
				return ((CtlPrgLinee)el).DatiCorretti();
				}
			else if (t == typeof(CtlPrgGruppi))
				{
				CtlPrgGruppi g = (CtlPrgGruppi)el;
				return true;
				}
			else if (t == typeof(CtlPrgWlink))
				{
				return ((CtlPrgWlink)el).DatiCorretti();
				}
			else if (t == typeof(CtlPrgComunicatore))
				{
				return ((CtlPrgComunicatore)el).DatiCorretti();
				}
			else if (t == typeof(CtlPrgAlimentazioni))
				{
				return ((CtlPrgAlimentazioni)el).DatiCorretti();
				}
			else if (t == typeof(CtlPrgVarie))
				{
				return ((CtlPrgVarie)el).DatiCorretti();
				}
			else if (t == typeof(CtlPrgTimer))
				{
				return ((CtlPrgTimer)el).DatiCorretti();
				}
			else if (t == typeof(CtlPrgVarieDisplay))
				{
				return ((CtlPrgVarieDisplay)el).DatiCorretti();
				}

			return true;
			}
		// Aggiorna l'interfaccia utente per il controllo selezionato
		void AggiornaUISelezionata()
			{
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				UIElement el = PnlContainer.Children[0];

				// Elenca i tipi di controlli possibili.
				Type t = el.GetType();
				if (t == typeof(CtlPrgGenerale))
					{
					((CtlPrgGenerale)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgCanali))
					{
					((CtlPrgCanali)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgLinee))
					{
					((CtlPrgLinee)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgUtenti))
					{
					((CtlPrgUtenti)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgUscite))
					{
					((CtlPrgUscite)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgGruppi))
					{
					((CtlPrgGruppi)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgWlink))
					{
					((CtlPrgWlink)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgComunicatore))
					{
					((CtlPrgComunicatore)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgAlimentazioni))
					{
					((CtlPrgAlimentazioni)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgVarie))
					{
					((CtlPrgVarie)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgTimer))
					{
					((CtlPrgTimer)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgPercorsiInoltro))
					{
					((CtlPrgPercorsiInoltro)el).ReloadData();
					return;
					}
				if (t == typeof(CtlPrgVarieDisplay))
					{
					((CtlPrgVarieDisplay)el).ReloadData();
					return;
					}

			});
			}


		// Aggiorna tutta l'UI
		void AggiornaUIGeneral()
			{
			UIElement el = PnlContainer.Children[0];
			Type t = el.GetType();
			}

		private void MnNuovo_Click(object sender, RoutedEventArgs e)
			{
			// Carica il file di default e aggiorna la UI selezionata
			byte[] fileBuffer = File.ReadAllBytes("default.slt");
			ClsApplication.Centrale.ReadProgrammingFromFile(fileBuffer);
			// La nuova programmazione non ha ancora un file: il prossimo Salva chiede il nome.
			ClsApplication.ApplicationFile = "";

			AggiornaUISelezionata();
			}

		private void ProgrammazioneDownload_Click(object sender, RoutedEventArgs e)
			{
			// The toolbar buttons reuse the menu handlers, so both paths share the same checks.
			MnLeggiProgrammazione_Click(this.MnLeggiProgrammazione, e);
			}

		private void ProgrammazioneUpload_Click(object sender, RoutedEventArgs e)
			{
			MnScriviProgrammazione_Click(this.MnScriviProgrammazione, e);
			}

		private void MnLeggiProgrammazione_Click(object sender, RoutedEventArgs e)
			{
			// Nothing happens until a connection has been set. Only RADIO_WLINK and ZENLELIX_CLOUD
			// start a read. The progress overlay opened here is closed by the completion or error
			// handlers.
			if (ClsApplication.TipoConnessione.Set == false)
				{
				return;
				}

			// Controlla la connessione
			if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK)
				{
				// Avvio Download programmazione da WLINK
				ClsApplication.ShowProgress("Download programmazione", "0%");

				this.LbStatoConnessione.Content = "WLINK";
				this.LbStatoConnessione.Background = (System.Windows.Media.Brush)(this.FindResource("PrimaryBrush"));

				// In questo caso richiedo un download del
				// dispositivo radio selezionato
				ClsApplication.Centrale.usbPod.LetturaProgrammazioneWlink(ClsApplication.TipoConnessione.IdSistemaWlink,
					UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, UsbPodDeviceType.RxTx);
				}
			else if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD)
				{
				// Avvio Download programmazione da TCP-IP/CSINET
				ClsApplication.ShowProgress("Download programmazione", "0%");
				ClsApplication.Centrale.AddCommand(2, null);
				}
			}

		private void MnScriviProgrammazione_Click(object sender, RoutedEventArgs e)
			{
			// The current page is validated before anything is sent, so invalid data never leaves
			// the tool.
			if (!CheckDatiCorretti())
				{
				return;
				}

			// Controlla la connessione
			if (ClsApplication.TipoConnessione.Set == false)
				{
				return;
				}

			if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK)
				{
				// Avvio upload programmazione
				ClsApplication.ShowProgress("Upload programmazione", "0%");
				this.LbStatoConnessione.Content = "WLINK";
				this.LbStatoConnessione.Background = (System.Windows.Media.Brush)(this.FindResource("PrimaryBrush"));

				// Prepara e invia programmazione al dispositivo
				ParseProgrammingToUSBPod();
				// The stream counter is reset before each radio write, and before a disconnect.
				ClsApplication.Centrale.usbPod.numTxStream = 0;
				ClsApplication.Centrale.usbPod.ScritturaProgrammazioneWlink(ClsApplication.TipoConnessione.IdSistemaWlink,
					UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, ClsApplication.Centrale.prog.GetData(), UsbPodDeviceType.RxTx);
				}
			else if (ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD)
				{
				// Avvio upload programmazione
				ClsApplication.ShowProgress("Upload programmazione", "0%");
				ClsApplication.Centrale.AddCommand(3, null);

				}
			}

		void ParseProgrammingToUSBPod()
			{
			// Centrale - connessione RADIO, non va proprio nulla da comporre
			}

		private void MnSetImpostazioni_Click(object sender, RoutedEventArgs e)
			{
			ImpostaTema();
			AggiornaUISelezionata();
			}

		private void ImpostaTema()
			{
			// Theme 0 selects the light theme. Any other value selects the dark theme.
			if( ClsApplication.Theme == 0)
				{
				HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ApplicationTheme.Light;
				
				}
			else
				{
				HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ApplicationTheme.Dark;

				}
			}
		private void DisconnettiDevice_Click(object sender, RoutedEventArgs e)
			{
			ClsApplication.Centrale.usbPod.numTxStream = 0;
			ClsApplication.Centrale.usbPod.DisconnessioneCentraleWlink(ClsApplication.TipoConnessione.IdSistemaWlink,
				UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED);
			}

		private void MnResetCrypto_Click(object sender, RoutedEventArgs e)
			{
			// Reset - CryptoTwin
			for (int i = 0; i < ClsApplication.Centrale.MaxUtenti; i++)
				{
				ClsApplication.Centrale.cryptoSynchro[i].newSynchro = true;
				ClsApplication.Centrale.cryptoSynchro[i].SynchroWord = 0;
				}
			// The reset goes to the panel over the Wlink radio, with a 160-byte payload of zeros;
			// the progress closes on its completion or on a dongle error.
			ClsApplication.ShowProgress("Invio sincronizzazione CryptoTwin", "");
			ClsApplication.Centrale.usbPod.numTxStream = 0;
			ClsApplication.Centrale.usbPod.ResetCryptoSynchroWlink(ClsApplication.TipoConnessione.IdSistemaWlink,
				UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, UsbPodDeviceType.RxTx, new byte[160]);
			}

		private void UsbPod_UsbPodCompletedResetCryptoSynchro(object sender, EventArgs e)
			{
			ClsApplication.HideProgress();
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				ClsApplication.ShowTimedCheck(1.5f);
			});
			}


		private void Frm_RequestUpdate(object? sender, EventArgs e)
			{
			AggiornaUISelezionata();
			}

		private void SegnalaBug_Click(object sender, RoutedEventArgs e)
			{
			}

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

		private void BWizardWlink_Click(object sender, RoutedEventArgs e)
			{
			}

		private void Ctl_CloseWizard(object? sender, EventArgs e)
			{
			}

		private void BtEventsMemory_Click(object sender, RoutedEventArgs e)
			{
			// La memoria eventi funziona solo quando ho una connessione TCP-IP o TL751 attiva
			if (ClsApplication.TipoConnessione.TipoConnessione != ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD)
				{
				// Mostra Errore
				ClsApplication.ShowMessage("La memoria eventi è attiva solo per le connessioni IP e Cloud", true);
				return;
				}

			// Mostra la form eventi storici
			MemoriaStorica.FrmEventi ctl = new();
			ctl.ShowDialog();
			}

		private void BtOrologio_Click(object sender, RoutedEventArgs e)
		{
			FrmProgrammaOrologio frmC = new FrmProgrammaOrologio();
			frmC.ShowDialog();
		}

		private void MnProgrammazioneCompleta_Click(object sender, RoutedEventArgs e)
			{
			// Inizializzazione delle impostazioni
			InitConfigPeriferiche();

			TorvaVo.FrmSceltaPeriferica frmCh = new TorvaVo.FrmSceltaPeriferica(GetListInfoCanale());
			frmCh.AggiornamentoDati += FrmP_AggiornamentoDati;
			frmCh.ShowDialog();

			frmCh.AggiornamentoDati -= FrmP_AggiornamentoDati;
			}

		void InitConfigPeriferiche()
			{
			// The theme is cast by value between the two enums, so their numeric values must
			// match.
			TorvaVo.Cls.ClsApplication.ImpostaTema(
				(TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);
			// Both the site code and the WLINK system id of the peripheral forms take
			// PrgWlinkSiteCode, not the connection's IdSistemaWlink.
			TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = 
				ClsApplication.Centrale.prog.PrgWlinkSiteCode;
			TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink =
				ClsApplication.Centrale.prog.PrgWlinkSiteCode;

			// Limiti max WLINK
			TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;
			TorvaVo.Cls.ClsApplication.NumIplus = 0;
			}

		List<TorvaVo.Cls.ClsInfoCanale> GetListInfoCanale()
			{
			List<TorvaVo.Cls.ClsInfoCanale> lstCh = new List<TorvaVo.Cls.ClsInfoCanale>();

			for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
				{
				TorvaVo.Cls.ClsInfoCanale chData = new();
				chData.Index = i;
				chData.DeviceType = ClsApplication.Centrale.prog.PrgCanaleDispositivo[i];
				chData.Address = ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i];
				chData.Name = ClsApplication.GetChannelName(i);
				// Every channel starts with programming state 0 when the list is built.
				chData.ProgrammingState = 0x00;
				lstCh.Add(chData);
				}

			return lstCh;
			}

		// Aggiornamento delle impostazioni della periferica
		private void FrmP_AggiornamentoDati(object? sender, EventArgs e)
			{
			// Assegna i valori aggiornati e modificati sotto forms di aggiornamento
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{

				// aggiorna il valore programmazione nella struttura della classe 
				// application
				TorvaVo.Cls.ClsInfoCanale data = (TorvaVo.Cls.ClsInfoCanale)sender;
				// The sender is the updated channel. Its Index comes from GetListInfoCanale, so it
				// lies between 0 and MaxCanali - 1. A sender of another type makes the cast throw,
				// while a null sender skips the update.
				if(data != null)
					{
					ClsApplication.Centrale.prog.PrgCanaleDispositivo[data.Index] = data.DeviceType;
					ClsApplication.Centrale.prog.PrgCanaleIndirizzo[data.Index] = data.Address;
					}
				

				// Richiede aggiornamento nell'interfaccia utente
				AggiornaUISelezionata();
			});
			}

		private void MnProgrammazioneVariePeriferiche_Click(object sender, RoutedEventArgs e)
			{
			// Inizializzazione delle impostazioni
			InitConfigPeriferiche();

			TorvaVo.FrmSceltaPerifericaVarie frmCh = new TorvaVo.FrmSceltaPerifericaVarie(
				TorvaVo.FrmSceltaPerifericaVarie.TipoPerifericaScelta.ALL)
				{
				Terminali = GetListTerminaliWlink(),
				Sirene = GetListSireneWlink(),
				Codici = GetListCodiciUtente()
				};

			frmCh.AggiornamentoDati += FrmV_AggiornamentoDati;
			frmCh.ShowDialog();
			}


		List<TorvaVo.Cls.ClsInfoPeriferica> GetListCodiciUtente()
		{
			List<TorvaVo.Cls.ClsInfoPeriferica> lstT = new List<TorvaVo.Cls.ClsInfoPeriferica>();

			for (int i = 0; i < ClsApplication.Centrale.MaxUtenti; i++)
				{
				TorvaVo.Cls.ClsInfoPeriferica chData = new();
				chData.index = i;
				chData.TipoPeriferica = TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.UTENTE_WLINK;
				chData.Nome = ClsApplication.GetCodiceName(i);
				chData.Codice = ClsApplication.Centrale.prog.PrgCodiceNumero[i];
				lstT.Add(chData);
				}

			return lstT;
			}

		List<TorvaVo.Cls.ClsInfoPeriferica>GetListSireneWlink()
			{
			List<TorvaVo.Cls.ClsInfoPeriferica> lstT = new List<TorvaVo.Cls.ClsInfoPeriferica>();

			for (int i = 0; i < ClsApplication.Centrale.MaxSireneWlink; i++)
				{
				TorvaVo.Cls.ClsInfoPeriferica chData = new();
				chData.index = i;
				chData.TipoPeriferica = TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK;
				chData.Nome = "Sirena " + (i + 1).ToString();
				chData.Address = ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[i];
				chData.DeviceType = ClsApplication.Centrale.prog.PrgWlinkSireneTipo[i];
				lstT.Add(chData);
				}

			return lstT;
			}
		List<TorvaVo.Cls.ClsInfoPeriferica> GetListTerminaliWlink()
			{
			List<TorvaVo.Cls.ClsInfoPeriferica> lstT = new List<TorvaVo.Cls.ClsInfoPeriferica>();

			for (int i = 0; i < ClsApplication.Centrale.MaxTerminaliWlink; i++)
				{
				TorvaVo.Cls.ClsInfoPeriferica chData = new();
				chData.index = i;
				chData.TipoPeriferica = TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.TERMINALE_WLINK;
				chData.Nome = "Terminale " + (i + 1).ToString();
				chData.Address = ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[i];
				chData.DeviceType = ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[i];
				lstT.Add(chData);
				}

			return lstT;
			}


		private void FrmV_AggiornamentoDati(object? sender, EventArgs e)
			{
			// Assegna i valori aggiornati e modificati sotto forms di aggiornamento

				// aggiorna il valore programmazione nella struttura della classe 
				// application
				TorvaVo.Cls.ClsInfoPeriferica data = (TorvaVo.Cls.ClsInfoPeriferica)sender;

			// The sender's TipoPeriferica selects which table receives the index. Types other than
			// these three are ignored. A null sender only shows an error, but the page is still
			// reloaded.
			if(data != null)
				{
				if(data.TipoPeriferica == TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK)
					{
					ClsApplication.Centrale.prog.PrgWlinkSireneTipo[data.index] = (byte)data.DeviceType;
					ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[data.index] = data.Address;
					}
				else if(data.TipoPeriferica == TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.TERMINALE_WLINK)
					{
					ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[data.index] = (byte)data.DeviceType;
					ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[data.index] = data.Address;
					}
				else if(data.TipoPeriferica == TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.UTENTE_WLINK)
					{
					ClsApplication.Centrale.prog.PrgCodiceNumero[data.index] = data.Codice;
					// Keeps the low 24 bits of the access level, clears the top byte and then sets
					// bit 29. For example, 0x4F123456 becomes 0x00123456 and then 0x20123456.
					// Other values already in the top byte are lost.
					ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[data.index] &= 0x00FFFFFF;
					ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[data.index] |= 0x20000000;
					// A changed code also replaces its synchronisation word and marks it as new.
					ClsApplication.Centrale.cryptoSynchro[data.index].SynchroWord = data.SynchroValue;
					ClsApplication.Centrale.cryptoSynchro[data.index].newSynchro = true;
					}
				}
			else
				{
				ClsApplication.ShowMessage("Errore sincronizzazione dispositivo", false);
				}

				// Richiede aggiornamento nell'interfaccia utente
				AggiornaUISelezionata();
			}
		}
	}
