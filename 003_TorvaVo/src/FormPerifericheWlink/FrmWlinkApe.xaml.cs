/*
 * Edits the programming of one Wlink peripheral through the shared USB pod, reached via the static
 * ClsApplication.usbPod. On load, the combo boxes are filled and the Det programming image is
 * shown in them. Read, Write and Disconnect send asynchronous pod commands, and their results come
 * back through UsbPodCompletedDevice. A successful read decodes the status header, loads the
 * received buffer into Det and refreshes the form. DatiCorretti copies the validated controls back
 * into Det before a write. Sync registers the peripheral in the caller's LstPeriferiche slot
 * chosen in ComboCanale and raises SincronizzaDispositivo.
 */
using FendeLia;
using TorvaVo.Cls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UsbPod;

namespace TorvaVo.FormPerifericheWlink;

/// <summary>
/// Interaction logic for FrmWlinkApe.xaml
/// </summary>
public partial class FrmWlinkApe : Window
{
	/// <summary>
	/// Device type written into the peripheral list on sync; after a read, SetInfoData overwrites
	/// it with the type reported by the device.
	/// </summary>
	private ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.APE_WLINK_PROXY;
	private bool FormLoaded = false;
	/// <summary>
	/// Label prefixes that run in parallel with WlinkCodes: ComboIdWlink item i shows
	/// WlinkLetter[i] followed by WlinkCodes[i].
	/// </summary>
	private string[] WlinkLetter = new string[26]
	{
		"A - ",
		"B - ",
		"C - ",
		"D - ",
		"E - ",
		"F - ",
		"G - ",
		"H - ",
		"I - ",
		"J - ",
		"K - ",
		"L - ",
		"M - ",
		"N - ",
		"O - ",
		"P - ",
		"Q - ",
		"R - ",
		"S - ",
		"T - ",
		"U - ",
		"V - ",
		"W - ",
		"X - ",
		"T - ",
		"Z - "
	};
	/// <summary>
	/// Selectable system IDs; SetComboWlinkId and DatiCorretti both rely on combo index i mapping
	/// to WlinkCodes[i].
	/// </summary>
	private ushort[] WlinkCodes = new ushort[26]
	{
		6795,
		23706,
		11342,
		56089,
		27879,
		10174,
		31901,
		25644,
		19427,
		23969,
		27469,
		40097,
		32207,
		28332,
		37582,
		46056,
		51690,
		11706,
		52827,
		34287,
		28138,
		43190,
		45763,
		50391,
		55473,
		23976
	};
	/// <summary>
	/// Programming image: SetDataFromProgramming shows it, DatiCorretti fills it, and its non-LAN
	/// buffer is sent on write and replaced after a read.
	/// </summary>
	public PrgWlinkApe Det;
	public List<ClsInfoPeriferica> LstPeriferiche = new List<ClsInfoPeriferica>();
	private int Fw = 1;
	private int Rev = 0;
	/// <summary>
	/// Field initializers run before the constructor body, so this captures the global ID from
	/// before the constructor replaces it with panelRadioId; a read resets it, and a successful
	/// read replaces it with the ID reported by the pod.
	/// </summary>
	private ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;

	public event EventHandler SincronizzaDispositivo;

	/// <summary>
	/// The default panelRadioId equals WlinkCodes[0].
	/// </summary>
	public FrmWlinkApe(List<ClsInfoPeriferica> lstPeriferiche, ushort panelRadioId = 6795)
	{
		InitializeComponent();
		Det = new PrgWlinkApe(null);
		FormLoaded = true;
		LstPeriferiche = lstPeriferiche;
		// Writes the shared global ID, which the rest of the application sees and which the ID
		// label shows.
		ClsApplication.TipoConnessione.IdSistemaWlink = panelRadioId;
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		// Combos are filled before the programming is applied, because selecting an index needs
		// the items to exist; extender enablement is computed last, from those selections.
		ClsApplication.usbPod.InitUsbPodLibrary();
		InitFormData();
		SetDataFromProgramming();
		SetForm();
		SetComboExtender();
		LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink;
		ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
		ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
		ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
		ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
	}

	private void Window_Closing(object sender, CancelEventArgs e)
	{
		// The pod is static and outlives the window, so the handlers are detached here to stop pod
		// events from reaching a closed form.
		ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
		ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
		ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
		ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
	}

	private void InitFormData()
	{
		ComboCanale.Items.Clear();
		// Channel items are added in list order, so ComboCanale.SelectedIndex is also an index
		// into LstPeriferiche, as BtSincronizza relies on.
		foreach (ClsInfoPeriferica lstPeriferiche in LstPeriferiche)
		{
			ComboCanale.Items.Add(lstPeriferiche.Nome);
		}
		ComboCanale.SelectedIndex = 0;
		// Preselects the first siren entry; when there is none, FindIndex returns -1 and index 0
		// stays selected.
		int num = LstPeriferiche.FindIndex((ClsInfoPeriferica x) => x.TipoPeriferica == ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK);
		if (num >= 0 && num <= ComboCanale.Items.Count)
		{
			ComboCanale.SelectedIndex = num;
		}
		ComboIdWlink.Items.Clear();
		for (int i = 0; i < WlinkCodes.Length; i++)
		{
			ComboIdWlink.Items.Add(new ComboBoxItem
			{
				Content = (WlinkLetter[i] + Convert.ToString(WlinkCodes[i]))
			});
		}
		ComboRouter1.Items.Clear();
		ComboRouter2.Items.Clear();
		ComboRouter3.Items.Clear();
		ComboRouter4.Items.Clear();
		ComboRouter5.Items.Clear();
		ComboRouter6.Items.Clear();
		// Item 0 ("-") means no extender, so combo index k stands for extender k at address k +
		// 15; for example, index 1 shows "Wlink Extender 1 | Ind. 16".
		ComboRouter1.Items.Add("-");
		ComboRouter2.Items.Add("-");
		ComboRouter3.Items.Add("-");
		ComboRouter4.Items.Add("-");
		ComboRouter5.Items.Add("-");
		ComboRouter6.Items.Add("-");
		for (int j = 0; j < ClsApplication.MaxExtenderWlink; j++)
		{
			ComboRouter1.Items.Add("Wlink Extender " + (j + 1) + " | Ind. " + (j + 16));
			ComboRouter2.Items.Add("Wlink Extender " + (j + 1) + " | Ind. " + (j + 16));
			ComboRouter3.Items.Add("Wlink Extender " + (j + 1) + " | Ind. " + (j + 16));
			ComboRouter4.Items.Add("Wlink Extender " + (j + 1) + " | Ind. " + (j + 16));
			ComboRouter5.Items.Add("Wlink Extender " + (j + 1) + " | Ind. " + (j + 16));
			ComboRouter6.Items.Add("Wlink Extender " + (j + 1) + " | Ind. " + (j + 16));
		}
	}

	private void SetForm()
	{
	}

	/// <summary>
	/// A combo is enabled only when every earlier combo has an extender chosen, so the route is
	/// filled in order without gaps.
	/// </summary>
	private void SetComboExtender()
	{
		ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;
		ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
		ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
		ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
		ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
	}

	/// <summary>
	/// Selects the table entry for a known code, for example 6795 gives index 0; an unknown code
	/// clears the selection and is shown as text, which DatiCorretti then parses on its
	/// SelectedIndex -1 path.
	/// </summary>
	private void SetComboWlinkId(ushort Value)
	{
		int selectedIndex = -1;
		for (int i = 0; i < WlinkCodes.Length; i++)
		{
			if (WlinkCodes[i] == Value)
			{
				selectedIndex = i;
				break;
			}
		}
		if (selectedIndex != -1)
		{
			ComboIdWlink.SelectedIndex = selectedIndex;
			return;
		}
		ComboIdWlink.SelectedIndex = -1;
		ComboIdWlink.Text = Convert.ToString(Value);
	}

	/// <summary>
	/// Decodes the status header, with multi-byte fields little-endian. For example, buf[9]=0x30
	/// and buf[8]=0x39 give 12345, shown as 12.345 V.
	/// </summary>
	private void SetInfoData(byte[] buf)
	{
		if (buf == null)
		{
			return;
		}
		Device = (ClsApplication.enumPeriferiche)buf[2];
		Fw = buf[3];
		Rev = buf[4];
		// Fw 1 with Rev 5 is shown as "1.05".
		string version = Fw + "." + Rev.ToString().PadLeft(2, '0');
		byte slot = buf[5];
		int voltage = (buf[9] << 8) | buf[8];
		int temp = (buf[11] << 8) | buf[10];
		uint oreLavoro = (uint)((buf[15] << 24) | (buf[14] << 16) | (buf[13] << 8) | buf[12]);
		// Integer division: 50 hours gives 2 days.
		uint giorniLavoro = oreLavoro / 24u;
		uint comunicazioniInviate = (uint)((buf[19] << 24) | (buf[18] << 16) | (buf[17] << 8) | buf[16]);
		uint comunicazioniNonConfermate = (uint)((buf[23] << 24) | (buf[22] << 16) | (buf[21] << 8) | buf[20]);
		// Values are decoded on the calling thread and only the control updates go through the
		// dispatcher, because this runs from a pod event.
		Application.Current.Dispatcher.Invoke(delegate
		{
			SetForm();
			ListBoxStato.Items.Clear();
			ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
			ListBoxStato.Items.Add("Versione: " + version);
			ListBoxStato.Items.Add("Batteria: " + ((float)voltage / 1000f) + " V");
			ListBoxStato.Items.Add("Temperatura interna: " + temp + " °C");
			ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro);
			ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro);
			string str = "-";
			string str2 = "-";
			// Bits 0 and 2 mark whether RF slots 1 and 2 are present, and bits 1 and 3 choose band
			// 8 over band 4; for example, slot 0x07 gives "banda 8" and "banda 4".
			if ((slot & 1) != 0)
			{
				str = "banda " + (((slot & 2) != 0) ? "8" : "4");
			}
			if ((slot & 4) != 0)
			{
				str2 = "banda " + (((slot & 8) != 0) ? "8" : "4");
			}
			ListBoxStato.Items.Add("RFPort slot 1: " + str);
			ListBoxStato.Items.Add("RFPort slot 2: " + str2);
			TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
			TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();
		});
	}

	private void SetDataFromProgramming()
	{
		SetComboWlinkId(Det.IdSistema);
		TxtIdPeriferica.Text = Det.IdPeriferica.ToString();
		// Reselects the channel stored by an earlier sync whose address matches this peripheral
		// ID.
		ClsInfoPeriferica clsInfoPeriferica = LstPeriferiche.Find((ClsInfoPeriferica x) => x.Address == Det.IdPeriferica);
		if (clsInfoPeriferica != null)
		{
			ComboCanale.SelectedIndex = clsInfoPeriferica.index;
		}
		TxtTempoDisplay.Text = Det.TempoDisplay.ToString();
		// Bit mapping (1 solo, 2 tamper excluded, 4 proxy excluded) mirrors the one DatiCorretti
		// builds.
		ChkTamperEscluso.IsChecked = (Det.Flags & 2) != 0;
		ChkProxyEscluso.IsChecked = (Det.Flags & 4) != 0;
		ChkSoloMode.IsChecked = (Det.Flags & 1) != 0;
		if (Det.Routers[0] == 0)
		{
			ComboRouter1.SelectedIndex = 0;
		}
		else
		{
			// Converts an extender address back to a combo index, for example 18 - 15 = 3, which
			// is "Wlink Extender 3 | Ind. 18".
			ComboRouter1.SelectedIndex = Det.Routers[0] - 15;
		}
		if (Det.Routers[1] == 0)
		{
			ComboRouter2.SelectedIndex = 0;
		}
		else
		{
			ComboRouter2.SelectedIndex = Det.Routers[1] - 15;
		}
		if (Det.Routers[2] == 0)
		{
			ComboRouter3.SelectedIndex = 0;
		}
		else
		{
			ComboRouter3.SelectedIndex = Det.Routers[2] - 15;
		}
		if (Det.Routers[3] == 0)
		{
			ComboRouter4.SelectedIndex = 0;
		}
		else
		{
			ComboRouter4.SelectedIndex = Det.Routers[3] - 15;
		}
		if (Det.Routers[4] == 0)
		{
			ComboRouter5.SelectedIndex = 0;
		}
		else
		{
			ComboRouter5.SelectedIndex = Det.Routers[4] - 15;
		}
		if (Det.Routers[5] == 0)
		{
			ComboRouter6.SelectedIndex = 0;
		}
		else
		{
			ComboRouter6.SelectedIndex = Det.Routers[5] - 15;
		}
		// Byte 46 of the non-LAN programming image selects the protocol label, which is shown only
		// when that byte is non-zero.
		LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(Det.GetProgramming(IsLan: false)[46]);
		if (Det.GetProgramming(IsLan: false)[46] != 0)
		{
			LbWlinkProtocol.Visibility = Visibility.Visible;
		}
		else
		{
			LbWlinkProtocol.Visibility = Visibility.Collapsed;
		}
	}

	/// <summary>
	/// Checks run in order and stop at the first failure, but values already accepted stay written
	/// to Det, so a failed check can leave Det partly updated.
	/// </summary>
	public bool DatiCorretti()
	{
		if (ComboIdWlink.SelectedIndex == -1)
		{
			if (ClsApplication.CheckValueLimits(ComboIdWlink.Text, 1000, 65535))
			{
				Det.IdSistema = Convert.ToUInt16(ComboIdWlink.Text);
			}
			else
			{
				ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", imgWarning: false);
				return false;
			}
		}
		else
		{
			Det.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];
		}
		if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
		{
			ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]");
			return false;
		}
		Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
		if (!ClsApplication.CheckValueLimits(TxtTempoDisplay.Text, 1, 300))
		{
			ClsApplication.ShowMessage("Tempo display non valido [1 - 300 secondi]");
			return false;
		}
		Det.TempoDisplay = Convert.ToUInt16(TxtTempoDisplay.Text);
		ushort value = 0;
		if (ChkTamperEscluso.IsChecked.GetValueOrDefault() == true)
		{
			value = (ushort)(value | 2u);
		}
		if (ChkProxyEscluso.IsChecked.GetValueOrDefault() == true)
		{
			value = (ushort)(value | 4u);
		}
		if (ChkSoloMode.IsChecked.GetValueOrDefault() == true)
		{
			value = (ushort)(value | 1u);
		}
		Det.Flags = value;
		// A router is kept only when the previous one is set, so a gap drops everything after it;
		// for example, indices 2, 0, 3 give 17, 0, 0.
		Det.Routers[0] = ((ComboRouter1.SelectedIndex != 0) ? ((byte)(ComboRouter1.SelectedIndex + 15)) : ((byte)0));
		Det.Routers[1] = ((ComboRouter2.SelectedIndex != 0 && Det.Routers[0] != 0) ? ((byte)(ComboRouter2.SelectedIndex + 15)) : ((byte)0));
		Det.Routers[2] = ((ComboRouter3.SelectedIndex != 0 && Det.Routers[1] != 0) ? ((byte)(ComboRouter3.SelectedIndex + 15)) : ((byte)0));
		Det.Routers[3] = ((ComboRouter4.SelectedIndex != 0 && Det.Routers[2] != 0) ? ((byte)(ComboRouter4.SelectedIndex + 15)) : ((byte)0));
		Det.Routers[4] = ((ComboRouter5.SelectedIndex != 0 && Det.Routers[3] != 0) ? ((byte)(ComboRouter5.SelectedIndex + 15)) : ((byte)0));
		Det.Routers[5] = ((ComboRouter6.SelectedIndex != 0 && Det.Routers[4] != 0) ? ((byte)(ComboRouter6.SelectedIndex + 15)) : ((byte)0));
		return true;
	}

	/// <summary>
	/// Called from pod event handlers as well, so the changes go through the dispatcher.
	/// </summary>
	private void EnableButtons(bool enable)
	{
		Application.Current.Dispatcher.Invoke(delegate
		{
			BtLeggi.IsEnabled = enable;
			BtScrivi.IsEnabled = enable;
			BtDisconnetti.IsEnabled = enable;
		});
	}

	private void BtLeggi_Click(object sender, RoutedEventArgs e)
	{
		// Buttons stay disabled until UsbPodCompletedDevice re-enables them.
		EnableButtons(enable: false);
		IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
		ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.TERMINAL_ADDRESSED, false);
	}

	private void BtScrivi_Click(object sender, RoutedEventArgs e)
	{
		if (DatiCorretti())
		{
			EnableButtons(enable: false);
			// Writes to IdInUse, which is the ID taken from the last successful read.
			ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.TERMINAL_ADDRESSED, Det.GetProgramming(IsLan: false));
		}
	}

	private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
	{
		EnableButtons(enable: false);
		ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.TERMINAL_ADDRESSED);
	}

	private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
	{
		if (new FrmImpostazioniUSBPod().ShowDialog().GetValueOrDefault())
		{
			LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink;
		}
	}

	private void BtRigenera_Click(object sender, RoutedEventArgs e)
	{
		// Random.Next excludes its upper bound, so the result is 512 to 65534, which is inside the
		// range that DatiCorretti accepts.
		TxtIdPeriferica.Text = Convert.ToString(new Random().Next(512, 65535));
	}

	private void BtSincronizza_Click(object sender, RoutedEventArgs e)
	{
		if (Det == null)
		{
			return;
		}
		if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
		{
			ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]");
			return;
		}
		ushort num = Convert.ToUInt16(TxtIdPeriferica.Text);
		ushort prgWlinkSiteCode = ClsApplication.PrgWlinkSiteCode;
		int selectedIndex = ComboCanale.SelectedIndex;
		// DeviceType 0 marks a free slot, which is filled directly; an occupied slot is replaced
		// only after the user confirms.
		if (LstPeriferiche[selectedIndex].DeviceType == 0)
		{
			SetComboWlinkId(prgWlinkSiteCode);
			LstPeriferiche[selectedIndex].DeviceType = (byte)Device;
			LstPeriferiche[selectedIndex].Address = num;
			LstPeriferiche[selectedIndex].index = selectedIndex;
			// Raises the event with the updated list entry as sender.
			this.SincronizzaDispositivo(LstPeriferiche[selectedIndex], EventArgs.Empty);
		}
		else if (MessageBox.Show("Una periferica è già presente, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
		{
			SetComboWlinkId(prgWlinkSiteCode);
			LstPeriferiche[selectedIndex].DeviceType = (byte)Device;
			LstPeriferiche[selectedIndex].Address = num;
			LstPeriferiche[selectedIndex].index = selectedIndex;
			this.SincronizzaDispositivo(LstPeriferiche[selectedIndex], EventArgs.Empty);
		}
	}

	/// <summary>
	/// Accepts only device type 39.
	/// </summary>
	private bool PerifericaCorretta(byte device)
	{
		if (device != 39)
		{
			return false;
		}
		return true;
	}

	private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
	{
		ClsApplication.HideProgress();
		EnableButtons(enable: true);
		// The pod passes its command result as the sender.
		ClsUsbPod.UsbPodCmdData usbPodCmdData = (ClsUsbPod.UsbPodCmdData)sender;
		if (usbPodCmdData.Error != 0)
		{
			ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + usbPodCmdData.Error + ")");
			Application.Current.Dispatcher.Invoke(delegate
			{
				ListBoxStato.Items.Clear();
			});
		}
		else if (usbPodCmdData.LastCommand == 166)
		{
			IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
			ClsApplication.ShowMessage("Disconnessione inviata", imgWarning: false);
		}
		else
		{
			// The device type is checked for every successful result other than disconnect; on a
			// mismatch, the actions that depend on a good read are turned off.
			if (!PerifericaCorretta(usbPodCmdData.TipoPeriferica))
			{
				ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto");
				Application.Current.Dispatcher.Invoke(delegate
				{
					BtScrivi.IsEnabled = false;
					BtDisconnetti.IsEnabled = false;
					BtRigenera.IsEnabled = false;
					BtSincronizza.IsEnabled = false;
				});
				return;
			}
			// Only command 161 carries a programming buffer to load; other results stop here.
			if (usbPodCmdData.LastCommand != 161)
			{
				return;
			}
			if (usbPodCmdData.BufferReceived == null)
			{
				ClsApplication.ShowMessage("Connessione con dispositivo non riuscita");
				return;
			}
			if (usbPodCmdData.CommunicationHeader != null)
			{
				SetInfoData(usbPodCmdData.CommunicationHeader);
			}
			Application.Current.Dispatcher.Invoke(delegate
			{
				BtScrivi.IsEnabled = true;
				BtDisconnetti.IsEnabled = true;
				BtRigenera.IsEnabled = true;
				BtSincronizza.IsEnabled = true;
			});
			// The read is committed in this order: the target ID, then the image in Det, then the
			// form refresh on the UI thread.
			IdInUse = usbPodCmdData.IdInUse;
			Det.SetProgramming(usbPodCmdData.BufferReceived, IsLan: false);
			Application.Current.Dispatcher.Invoke(delegate
			{
				SetDataFromProgramming();
			});
		}
	}

	private void UsbPod_UsbPodProgress(object sender, EventArgs e)
	{
		// The progress indicator is shown while data moves, and it is hidden on connect, on
		// disconnect and when a command completes.
		ClsApplication.ShowProgress("USBPod", "Trasferimento dati in corso...");
	}

	private void UsbPod_UsbPodDisconnected(object sender, EventArgs e)
	{
		ClsApplication.HideProgress();
	}

	private void UsbPod_UsbPodConnected(object sender, EventArgs e)
	{
		ClsApplication.HideProgress();
	}

	private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// Recomputes which extender combos are enabled whenever any router selection changes.
		SetComboExtender();
	}
}
