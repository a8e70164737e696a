/*
 * Drives a wizard page that learns wireless devices by radio through the UsbPod interface and
 * stores each one in a free code slot. A click on BtFastSync_Click shows a progress bar and starts
 * a fast sync; the result arrives as a FastSyncCompleted or FastSyncError event whose sender
 * carries the command data. The completion handler writes radio id, access flags, groups and
 * synchro word into the slot, then on the UI thread asks for a name and updates the
 * CryptoNum/numCrypto label. Handlers are attached on load and the sync ones are detached when
 * leaving by Prev or Next.
 */
using ImxGate.Cls;
using System;
using UsbPod;

namespace ImxGate.CtlWizard
{
	/// <summary>
	/// Logica di interazione per CtlWizardCryptoWlink.xaml
	/// </summary>
	public partial class CtlWizardCryptoWlink : System.Windows.Controls.UserControl
	{
		private System.Windows.Controls.Grid Parent = new System.Windows.Controls.Grid();
		/// <summary>
		/// Devices learned on this page; raised only when a sync result found a free slot to store
		/// the device in.
		/// </summary>
		private int CryptoNum;
		public CtlWizardCryptoWlink(ref System.Windows.Controls.Grid parent)
		{
			Parent = parent;
			this.InitializeComponent();
		}
		private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			//---------------------
			// Attiva eventi UsbPod
			//---------------------
			ClsApplication.Centrale.usbPod.UsbPodConnected += new EventHandler(UsbPod_UsbPodConnected);
			ClsApplication.Centrale.usbPod.UsbPodDisconnected += new EventHandler(UsbPod_UsbPodDisconnected);
			ClsApplication.Centrale.usbPod.FastSyncCompleted += new EventHandler(UsbPod_FastSyncCompleted);
			ClsApplication.Centrale.usbPod.FastSyncError += new EventHandler(UsbPod_FastSyncError);
			//-----------------------------------
			// Aggiorna numero rivelatore da sync
			//-----------------------------------
			this.LbDetectorNum.Content = CryptoNum.ToString() + "/" + ClsApplication.WizardConfig.numCrypto.ToString(); 
		}

		private void UsbPod_UsbPodConnected(object? sender, EventArgs e)
		{
		}
		private void UsbPod_UsbPodDisconnected(object? sender, EventArgs e)
		{
		}

		private void BtPrev_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			//---------------------
			// Disattiva eventi UsbPod
			//---------------------
			ClsApplication.Centrale.usbPod.FastSyncCompleted -= new EventHandler(UsbPod_FastSyncCompleted);
			ClsApplication.Centrale.usbPod.FastSyncError -= new EventHandler(UsbPod_FastSyncError);
			this.Parent.Children.RemoveAt(Parent.Children.Count - 1);
		}

		private void BtNext_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			//---------------------
			// Disattiva eventi UsbPod
			//---------------------
			ClsApplication.Centrale.usbPod.FastSyncCompleted -= new EventHandler(UsbPod_FastSyncCompleted);
			ClsApplication.Centrale.usbPod.FastSyncError -= new EventHandler(UsbPod_FastSyncError);
			CtlWizardProxy newAdd = new CtlWizardProxy(ref Parent);
			Parent.Children.Add(newAdd);
		}

		private void BtFastSync_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			//--------------------------
			// Chiedi aggiunta periferica
			//--------------------------
			if (CryptoNum >= ClsApplication.WizardConfig.numCrypto)
			{
				if (System.Windows.MessageBox.Show("Non ci sono altri CryptoTwin Wlink da sincronizzare, vuoi aggiungerne uno nuovo?", "", System.Windows.MessageBoxButton.YesNo
					) == System.Windows.MessageBoxResult.Yes)
				{
					ClsApplication.WizardConfig.numCrypto += 1;
					this.LbDetectorNum.Content = CryptoNum.ToString() + "/" + ClsApplication.WizardConfig.numCrypto.ToString();
				}
				else
				{
					return;
				}
			}
			//------------------------------
			// Mostra ProgressBar
			//------------------------------
			ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
			//--------------------------
			// Sincronizza rivelatore
			//--------------------------
			ClsApplication.Centrale.usbPod.FastSyncCompleted -= new EventHandler(UsbPod_FastSyncCompleted);
			ClsApplication.Centrale.usbPod.FastSyncError -= new EventHandler(UsbPod_FastSyncError);
			ClsApplication.Centrale.usbPod.FastSyncCompleted += new EventHandler(UsbPod_FastSyncCompleted);
			ClsApplication.Centrale.usbPod.FastSyncError += new EventHandler(UsbPod_FastSyncError);
			ClsApplication.Centrale.usbPod.numTxStream = 0;
			// The radio id is cast to ushort, keeping only its low 16 bits.
			ClsApplication.Centrale.usbPod.FastSync((ushort)(ClsApplication.WizardConfig.radioId), ClsUsbPod.EnumFastSyncType.FAST_SYNC_REMOTE, false);
		}

		private void UsbPod_FastSyncError(object? sender, EventArgs e)
		{
			ClsUsbPod.UsbPodCmdData? data = (ClsUsbPod.UsbPodCmdData?)sender;
			// Dispatcher.Invoke runs the progress and message calls on the application's UI thread
			// whatever thread raised the event.
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				if (data == null)
				{
					ClsApplication.HideProgress();
					ClsApplication.ShowMessage("Errore UsbPod", false);
				}
				else
				{
					// The numeric error code is shown by its enum member name, or as a plain
					// number when it matches no member.
					ClsUsbPod.EnumUsbPodError error = (ClsUsbPod.EnumUsbPodError)data.Value.Error;
					ClsApplication.HideProgress();
					ClsApplication.ShowMessage("Errore FastSync: " + error.ToString(), true);
				}
			}
			);
		}

		private void UsbPod_FastSyncCompleted(object? sender, EventArgs e)
		{
			if(sender == null)
			{
				return; 
			}
			ClsUsbPod.UsbPodCmdData? data = (ClsUsbPod.UsbPodCmdData?)sender;
			// ReturnValue is read as a uint array holding the radio id at index 0 and the synchro
			// word at index 1.
			uint[] param = (uint[])data.Value.ReturnValue;
			uint radioId = param[0];
			uint synchroWord = param[1];
			//------------------------------
			// Apprendi il rivelatore
			//------------------------------
			int index = ClsApplication.GetIndexCodiceLibero();
			if (index > -1)
			{
				// Slot data is written here on the raising thread, before the UI dispatch, so it
				// stays stored even if the naming dialog is cancelled.
				ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[index] = 187; // ciclico
				ClsApplication.Centrale.prog.PrgCodiceNumero[index] = (uint)(radioId);
				// Keeps the low 24 bits and the next line sets bit 29, so 187 (0xBB) becomes
				// 0x200000BB.
				ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[index] &= 0x00FFFFFF; // tipo e dati periferica
				ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[index] |= 0x20000000; // gestisci abbinamenti
				ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[index] = (3); // Gruppo 1,2
				ClsApplication.Centrale.cryptoSynchro[index].SynchroWord = (uint)(synchroWord);
				ClsApplication.Centrale.cryptoSynchro[index].newSynchro = true;
				CryptoNum++; // aggiungi rivelatore
			}
			//------------------------------
			// Aggiorna finestra informativa
			//------------------------------
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				ClsApplication.HideProgress();
				// With no free slot the device is not stored and the counter and label stay as
				// they were; only the progress bar is hidden.
				if (index < 0) return; // nessuno slot libero
				FormsUtils.FrmInputString form = new FormsUtils.FrmInputString(ClsApplication.GetCodiceName(index));
				form.ShowDialog();
				// Cancelling the dialog keeps the slot's current name; an accepted name goes
				// through AdjustStringLength with length 16 before it is stored.
				if (form.DialogResult == true)
				{
					string tmpName = form.Value;
					tmpName = ClsApplication.AdjustStringLength(tmpName, 16, true);
					ClsApplication.SetCodiceName(index, tmpName);
				}
				//---------------------------
				// Aggiorna Maschera
				//---------------------------
				this.LbDetectorNum.Content = CryptoNum.ToString() + "/" + ClsApplication.WizardConfig.numCrypto.ToString();
				string nameDetector = ClsApplication.GetCodiceName(index);
				ClsApplication.ShowMessage("FastSync completato: " + nameDetector, false);
			}
			);
		}
	}
}
