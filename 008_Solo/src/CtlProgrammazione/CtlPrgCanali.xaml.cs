/*
 * A WPF control that shows the panel's channel programming as a grid and lets the user edit,
 * reset, copy and auto-learn channels. SetDataToList reads the shared program arrays in
 * Cls.ClsApplication.Centrale.prog into ListCanali rows, and SetGrid binds those rows to
 * GridCanali on the UI thread; nearly every action writes to the arrays and then repeats that pair
 * to refresh. The channel selected in the grid is stored in C and is the source for the copy
 * menus. FastSync runs in the background on usbPod and reports back through events that this
 * control attaches on Loaded and detaches on Unloaded. Device selection from the TorvaVo form
 * writes results back through an event that is active only while that dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using UsbPod;

namespace Solo.CtlProgrammazione
{
	/// <summary>
	/// Logica di interazione per CtlPrgCanali.xaml
	/// </summary>
	public partial class CtlPrgCanali : UserControl
	{
		/// <summary>
		/// Persisted user settings; only the "show programmed channels only" flag is read and saved
		/// here.
		/// </summary>
		private Solo.Properties.Settings set = new Solo.Properties.Settings();
		public CtlPrgCanali()
		{
			this.InitializeComponent();
			this.ListCanali = new List<ClsCanaleGrid>();
		}

		/// <summary>
		/// Rows currently bound to the grid, rebuilt in place by SetDataToList so the binding keeps
		/// pointing to the same instance.
		/// </summary>
		private List<ClsCanaleGrid> ListCanali = new List<ClsCanaleGrid>();

		/// <summary>
		/// Read-only row model for one channel: raw bytes are copied from the program arrays, and
		/// the String and Img properties turn them into text and icons for binding.
		/// </summary>
		internal class ClsCanaleGrid
		{
			public string StringDispositivo
			{
				get
				{
					// The byte is cast straight to the enum; a value with no enum member prints as
					// its number.
					iMX.Utils.enumPeriferiche prefisso = (iMX.Utils.enumPeriferiche)Dispositivo;
					if (IsIplus)
					{
						return "Iplus";
					}
					else
						return prefisso.ToString().Replace("_", " ");
				}
			}

			public string StringAttivazione
			{
				get
				{
					// Codes 0 to 4 map to labels; any other value shows "-".
					switch (Attivazione)
					{
						case 0:
							return "DIRETTA";
						case 1:
							return "RITARDATA";
						case 2:
							return "RITARDATA_A_SEGUIRE";
						case 3:
							return "24 ORE";
						case 4:
							return "RITARDATA CON RIARMO";
					}

					return "-";
				}
			}

			public string StringStato
			{
				get
				{
					// Codes 0 to 2 map to labels; any other value shows "-".
					switch (Stato)
					{
						case 0:
							return "ATTIVO";
						case 1:
							return "ESCLUSO";
						case 2:
							return "IN PROVA";
					}

					return "-";
				}
			}

			public string StringGruppi
			{
				get
				{
					return Cls.ClsApplication.GetGruppiString(Gruppi);
				}
			}

			public string StringUsciteAllarme
			{
				get
				{
					return Cls.ClsApplication.GetUsciteString(UsciteAllarme);
				}
			}

			public BitmapImage ImgDispositivo
			{
				get
				{
					// Expansion rows have no device icon.
					if (IsIplus)
						return null;
					else
						return Cls.ClsApplication.ImmaginePeriferica(Dispositivo);
				}
			}

			public BitmapImage ImgStatoLineaCanale
			{
				get
				{
					return Cls.ClsApplication.ImmagineStatoLineaCanale(Stato);
				}
			}

			public string StringIndirizzo
			{
				get
				{
					// Expansion rows are numbered in blocks of ten channels, so for example Index
					// 23 gives 23 / 10 + 1 = 3, shown as "Espansione 3".
					if (IsIplus)
					{
						return "Espansione " + Convert.ToString((UInt16)(Index / 10 + 1));
					}
					else
						return Convert.ToString(Indirizzo);
				}
			}

			/// <summary>
			/// Zero-based position in the program arrays, used to write back; Numero is the
			/// one-based number shown to the user.
			/// </summary>
			public int Index { get; set; }
			public int Numero { get; set; }
			public string Nome { get; set; }
			public byte Dispositivo { get; set; }
			public UInt16 Indirizzo { get; set; }
			public byte Attivazione { get; set; }
			public byte Stato { get; set; }
			public byte Gruppi { get; set; }
			public byte UsciteAllarme { get; set; }
			public bool IsIplus { get; set; }
		}

		/// <summary>
		/// Setting IsChecked from the saved value may raise Checked, which saves and reloads once
		/// before the reload below. FastSync handlers are attached here so the results of a sync
		/// started from this control come back to it.
		/// </summary>
		private void CtlPrgCanali1_Loaded(object sender, RoutedEventArgs e)
		{
			MnVediSoloProgrammati.IsChecked = set.FrmCanaliVisualizzaSoloProgrammati;
			Cls.ClsApplication.Centrale.usbPod.FastSyncCompleted +=
				new System.EventHandler(UsbPod_FastSyncCompleted);
			Cls.ClsApplication.Centrale.usbPod.FastSyncError +=
				new System.EventHandler(UsbPod_FastSyncError);
			SetForm();
			SetDataToList();
			SetGrid();
		}

		private void Centrale_WlinkProgrammingCommandEvent(object sender, EventArgs e)
		{
			// Marshals to the UI thread because the event may be raised from another thread.
			Application.Current.Dispatcher.Invoke(() =>
			{
				Cls.ClsApplication.ShowTimedCheck(2);
			});
		}

		/// <summary>
		/// Detaches the FastSync handlers so usbPod stops calling this control after it is
		/// unloaded; if the control loads again, Loaded attaches them again.
		/// </summary>
		private void Grid_Unloaded(object sender, RoutedEventArgs e)
		{
			Cls.ClsApplication.Centrale.usbPod.FastSyncCompleted -=
				new System.EventHandler(UsbPod_FastSyncCompleted);
			Cls.ClsApplication.Centrale.usbPod.FastSyncError -=
				new System.EventHandler(UsbPod_FastSyncError);
		}

		/// <summary>
		/// Removing each handler before adding it keeps a subscription that is already present from
		/// being doubled, so one sync result is handled only once.
		/// </summary>
		private void ReloadUsbPodData()
		{
			Cls.ClsApplication.Centrale.usbPod.FastSyncCompleted -=
				new System.EventHandler(UsbPod_FastSyncCompleted);
			Cls.ClsApplication.Centrale.usbPod.FastSyncError -=
				new System.EventHandler(UsbPod_FastSyncError);
			Cls.ClsApplication.Centrale.usbPod.FastSyncCompleted +=
				new System.EventHandler(UsbPod_FastSyncCompleted);
			Cls.ClsApplication.Centrale.usbPod.FastSyncError +=
				new System.EventHandler(UsbPod_FastSyncError);
		}

		/// <summary>
		/// Rebuilds the rows from the program arrays and rebinds them; callers must be on the UI
		/// thread because it reads the menu check state.
		/// </summary>
		public void ReloadData()
		{
			SetDataToList();
			SetGrid();
		}

		private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
		{
			// The reload reads MnVediSoloProgrammati, a UI element, so it has to run on the
			// dispatcher.
			Application.Current.Dispatcher.Invoke(() =>
			{
				SetDataToList();
				SetGrid();
			});
		}

		private void SetForm()
		{
		}

		/// <summary>
		/// Walks every channel index from 0 to MaxCanali - 1 and adds a row unless the filter hides
		/// it. Any exception is logged and leaves whatever rows were added up to that point.
		/// </summary>
		private void SetDataToList()
		{
			try
			{
				ListCanali.Clear();
				int maxCanaliEspansioni = 0;

				for (int i = 0; i < Cls.ClsApplication.Centrale.MaxCanali; i++)
				{
					bool IsIplus = false;
					bool go = true;

					// When the filter is on, a channel whose device byte is 0 counts as not
					// programmed and is skipped.
					if (MnVediSoloProgrammati.IsChecked)
					{
						if (Cls.ClsApplication.Centrale.prog.PrgCanaleDispositivo[i] == 0)
						{
							go = false;
						}
					}

					if (i < maxCanaliEspansioni * 10)
					{
						go = true;
						IsIplus = true;
					}

					if (go)
					{
						ClsCanaleGrid CanaleGrid = new ClsCanaleGrid();
						CanaleGrid.Index = i;
						CanaleGrid.Numero = i + 1;
						CanaleGrid.IsIplus = IsIplus;
						CanaleGrid.Dispositivo = Cls.ClsApplication.Centrale.prog.PrgCanaleDispositivo[i];
						CanaleGrid.Nome = Cls.ClsApplication.GetChannelName(i);

						if (IsIplus)
						{
							// Expansion rows show their block number instead of an address, so the
							// stored address is not read.
							CanaleGrid.Indirizzo = 0;
						}
						else
						{
							CanaleGrid.Indirizzo = Cls.ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i];
						}

						CanaleGrid.Attivazione = Cls.ClsApplication.Centrale.prog.PrgCanaleAttivazione[i];
						CanaleGrid.Stato = Cls.ClsApplication.Centrale.prog.PrgCanaleStato[i];
						CanaleGrid.Gruppi = Cls.ClsApplication.Centrale.prog.PrgCanaleGruppi[i];
						CanaleGrid.UsciteAllarme = Cls.ClsApplication.Centrale.prog.PrgCanaleUscita[i];
						ListCanali.Add(CanaleGrid);
					}
				}
			}
			catch (Exception ex)
			{
				Cls.ClsApplication.SaveLogsFile("CtlPrgCanali", "SetDataToList", "-", ex.Message);
			}
		}

		private void SetGrid()
		{
			// A plain List raises no change notifications, so Items.Refresh is needed for the grid
			// to redraw rows that were rebuilt in the same list instance.
			Application.Current.Dispatcher.Invoke(() =>
			{
				GridCanali.DataContext = ListCanali;
				GridCanali.ItemsSource = ListCanali;
				GridCanali.Items.Refresh();
			});
		}

		private void GridCanali_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedItem is null when the selection is cleared, for example after the items are
			// rebound.
			var obj = (ClsCanaleGrid)GridCanali.SelectedItem;
			if (obj == null) return;
			// The selected row is the source of the copy commands.
			C = obj.Index;
			if (obj.Indirizzo == 0) return;

			var IntDisp = obj.Dispositivo;
		}

		private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var obj = (ClsCanaleGrid)GridCanali.SelectedItem;

			if (obj == null)
				return;

			// Opens the editor on the row's array index, not on its displayed number.
			AperturaFinestraCanale(obj.Index);
		}

		private void BtAggiungiCanale_Click(object sender, RoutedEventArgs e)
		{
			// -1 means no free channel is left, and then no editor opens.
			var freeIndexCanale = Cls.ClsApplication.GetIndexCanaleLibero();

			if (freeIndexCanale == -1) return;

			AperturaFinestraCanale(freeIndexCanale);
		}

		private void AperturaFinestraCanale(int indexCanale)
		{
			// EASY_MODE selects the simple editor; otherwise the full editor opens on the same
			// channel index.
			if (Cls.ClsApplication.EASY_MODE == true)
			{
				FormProgrammazioni.FrmCanale frmC = new FormProgrammazioni.FrmCanale(indexCanale);
				frmC.ShowDialog();
			}
			else
			{
				FormProgrammazioni.FrmCanaleFull frmC = new FormProgrammazioni.FrmCanaleFull(indexCanale);
				frmC.ShowDialog();
			}

			// ShowDialog blocks until the editor closes, so this reload picks up whatever the
			// editor wrote to the program arrays.
			SetDataToList();
			SetGrid();
		}

		private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
		{
			// The filter options live in the button's context menu, opened on a normal click.
			BtFiltroTabella.ContextMenu.IsOpen = true;
		}

		private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
		{
			// Saving right away keeps the filter choice across sessions; Loaded reads it back.
			set.FrmCanaliVisualizzaSoloProgrammati = true;
			set.Save();
			SetDataToList();
			SetGrid();
		}

		private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
		{
			set.FrmCanaliVisualizzaSoloProgrammati = false;
			set.Save();
			SetDataToList();
			SetGrid();
		}

		private void BtFastSync_Click(object sender, RoutedEventArgs e)
		{
			// The progress display stays up until UsbPod_FastSyncCompleted or UsbPod_FastSyncError
			// hides it.
			Cls.ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
			// The stream counter is reset before each sync is started.
			Cls.ClsApplication.Centrale.usbPod.numTxStream = 0;
			Cls.ClsApplication.Centrale.usbPod.FastSync(
				Cls.ClsApplication.Centrale.prog.PrgWlinkSiteCode,
				ClsUsbPod.EnumFastSyncType.FAST_SYNC_DETECTOR, true);
		}

		private void UsbPod_FastSyncError(object sender, EventArgs e)
		{
			// A null sender carries no error details, so only a generic message is shown.
			if (sender == null)
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					Cls.ClsApplication.HideProgress();
					Cls.ClsApplication.ShowMessage("Errore UsbPod", false);
				});
			}
			else
			{
				// The sender is the command data from usbPod, and its Error byte is cast to the
				// error enum so the message shows its name.
				UsbPod.ClsUsbPod.UsbPodCmdData data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;

				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					var errore = (ClsUsbPod.EnumUsbPodError)data.Error;
					Cls.ClsApplication.HideProgress();
					Cls.ClsApplication.ShowMessage("Errore FastSync: " + errore.ToString(), true);
					// Handlers are attached again after an error so the next sync still reports to
					// this control.
					ReloadUsbPodData();
				}));
			}
		}

		private void UsbPod_FastSyncCompleted(object sender, EventArgs e)
		{
			// A completion with no data is ignored, and the progress display stays as it is.
			if (sender == null)
			{
				return;
			}
			else
			{
				UsbPod.ClsUsbPod.UsbPodCmdData data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;
				// The learned device goes into the first free channel. When none is free (-1), the
				// program is not changed and no message is shown, but the progress is still
				// hidden.
				int ChFree = Cls.ClsApplication.GetIndexCanaleLibero();
				if (ChFree > -1)
				{
					// The program arrays are written on the thread that raised the event, before
					// the UI update is sent to the dispatcher.
					Cls.ClsApplication.Centrale.prog.PrgCanaleDispositivo[ChFree] = data.TipoPeriferica;
					Cls.ClsApplication.Centrale.prog.PrgCanaleIndirizzo[ChFree] = data.IdPeriferica;
					// The default group comes from the detector type: an indoor type gives mask
					// 0x01, an outdoor type 0x02, and any other type 0x04.
					iMX.Utils.EnumTipologiaSensore TipoPeriferica = iMX.Utils.TipoDetector(data.TipoPeriferica);
					if (TipoPeriferica == iMX.Utils.EnumTipologiaSensore.INTERNO)
					{
						Cls.ClsApplication.Centrale.prog.PrgCanaleGruppi[ChFree] = 0x01;
					}
					else if (TipoPeriferica == iMX.Utils.EnumTipologiaSensore.ESTERNO)
					{
						Cls.ClsApplication.Centrale.prog.PrgCanaleGruppi[ChFree] = 0x02;
					}
					else
					{
						Cls.ClsApplication.Centrale.prog.PrgCanaleGruppi[ChFree] = 0x04;
					}
				}
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					Cls.ClsApplication.HideProgress();
					ReloadData();
					// ChFree is captured by the lambda, so the message names the channel that was
					// just filled.
					if (ChFree < 0) return; // nessuno slot libero
					var NomeCanale = Cls.ClsApplication.GetChannelName(ChFree);
					Cls.ClsApplication.ShowMessage("FastSync completato: " + NomeCanale, false);
				}));
			}
		}

		private void BtResetCanale_Click(object sender, RoutedEventArgs e)
		{
			var obj = (ClsCanaleGrid)GridCanali.SelectedItem;
			if (obj == null)
				return;
			// Resets the array entry behind the selected row, even when the filter hides other
			// rows.
			ResetDefault(obj.Index);

			SetDataToList();
			SetGrid();
		}

		/// <summary>
		/// Writes the default values for every per-channel field at the given index. Names are
		/// padded or cut by AdjustStringLength: 32 characters for the channel name, 16 for the C1
		/// and C2 contact names. For example, index 4 gets the name "Canale 5". An index outside
		/// the arrays throws, and the exception is logged.
		/// </summary>
		private void ResetDefault(int indexCanale)
		{
			try
			{
				int i = indexCanale;
				Cls.ClsApplication.SetChannelName(i, Cls.ClsApplication.AdjustStringLength("Canale " + (i + 1).ToString(), 32, true));
				Cls.ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleStato[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleDispositivo[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleGruppi[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleAttivazione[i] = 0;
				// Output and auto-exclusion defaults are 6 and inhibition is 120, not 0 like the
				// other fields.
				Cls.ClsApplication.Centrale.prog.PrgCanaleUscita[i] = 6;
				Cls.ClsApplication.Centrale.prog.PrgCanaleTempoIngresso[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleTempoUscita[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleSupervisione[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleAutoesclusione[i] = 6;
				Cls.ClsApplication.Centrale.prog.PrgCanaleInibizione[i] = 120;
				Cls.ClsApplication.SetChannelNameC1(i, Cls.ClsApplication.AdjustStringLength("Contatto C1", 16, true));
				Cls.ClsApplication.Centrale.prog.PrgCanaleGruppiC1[i] = 0;
				Cls.ClsApplication.SetChannelNameC2(i, Cls.ClsApplication.AdjustStringLength("Contatto C2", 16, true));
				Cls.ClsApplication.Centrale.prog.PrgCanaleGruppiC2[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleAttributi[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[i] = 0;
				Cls.ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[i] = 0;
			}
			catch (Exception ex)
			{
				Cls.ClsApplication.SaveLogsFile("Canali", "ResetDefault", Convert.ToString(indexCanale), ex.Message);
			}
		}

		private void Frm_RequestUpdate(object sender, EventArgs e)
		{
			ReloadData();
		}

		/// <summary>
		/// Index of the last selected channel, used as the copy source; it is 0 until a row is
		/// selected.
		/// </summary>
		private int C;

		/// <summary>
		/// Tag is upper-cased, so matching ignores case, and an unknown tag does nothing. The loop
		/// covers every channel index, including channels hidden by the filter and the source
		/// channel itself.
		/// </summary>
		private void CmsCopiaSuTutti_Click(object sender, RoutedEventArgs e)
		{
			switch (((MenuItem)sender).Tag.ToString().ToUpper())
			{
				case "GRUPPI":
					for (int i = 0; i < Cls.ClsApplication.Centrale.MaxCanali; i++)
					{
						Cls.ClsApplication.Centrale.prog.PrgCanaleGruppi[i] = Cls.ClsApplication.Centrale.prog.PrgCanaleGruppi[C];
					}
					ReloadData();
					break;
				case "USCITE":
					for (int i = 0; i < Cls.ClsApplication.Centrale.MaxCanali; i++)
					{
						Cls.ClsApplication.Centrale.prog.PrgCanaleUscita[i] = Cls.ClsApplication.Centrale.prog.PrgCanaleUscita[C];
					}
					ReloadData();
					break;
				case "FLAGS":
					for (int i = 0; i < Cls.ClsApplication.Centrale.MaxCanali; i++)
					{
						Cls.ClsApplication.Centrale.prog.PrgCanaleAttributi[i] = Cls.ClsApplication.Centrale.prog.PrgCanaleAttributi[C];
					}
					ReloadData();
					break;
				case "ATTIVAZIONE":
					for (int i = 0; i < Cls.ClsApplication.Centrale.MaxCanali; i++)
					{
						Cls.ClsApplication.Centrale.prog.PrgCanaleAttivazione[i] = Cls.ClsApplication.Centrale.prog.PrgCanaleAttivazione[C];
					}
					ReloadData();
					break;
			}
		}

		/// <summary>
		/// The target is picked before the tag is read, so cancelling the picker leaves the program
		/// unchanged.
		/// </summary>
		private void CmsCopiaSuUno_Click(object sender, RoutedEventArgs e)
		{
			MenuItem cmb = (MenuItem)sender;
			int i = ScegliCanale();
			if (i < 0) return;



			switch (((MenuItem)sender).Tag.ToString().ToUpper())
			{
				case "GRUPPI":
					Cls.ClsApplication.Centrale.prog.PrgCanaleGruppi[i] = Cls.ClsApplication.Centrale.prog.PrgCanaleGruppi[C];
					ReloadData();
					break;
				case "USCITE":
					Cls.ClsApplication.Centrale.prog.PrgCanaleUscita[i] = Cls.ClsApplication.Centrale.prog.PrgCanaleUscita[C];
					ReloadData();
					break;
				case "FLAGS":
					Cls.ClsApplication.Centrale.prog.PrgCanaleAttributi[i] = Cls.ClsApplication.Centrale.prog.PrgCanaleAttributi[C];
					ReloadData();
					break;
				case "ATTIVAZIONE":
					Cls.ClsApplication.Centrale.prog.PrgCanaleAttivazione[i] = Cls.ClsApplication.Centrale.prog.PrgCanaleAttivazione[C];
					ReloadData();
					break;
			}
		}

		/// <summary>
		/// Asks for the channel that "Copia su uno" writes to; -1 when cancelled.
		/// </summary>
		private int ScegliCanale()
		{
			ComboBox combo = new ComboBox() { Margin = new Thickness(10) };
			for (int i = 0; i < Cls.ClsApplication.Centrale.MaxCanali; i++)
				combo.Items.Add((i + 1) + " - " + Cls.ClsApplication.GetChannelName(i).Replace("\0", "").Trim());
			combo.SelectedIndex = 0;
			Button ok = new Button() { Content = "Conferma", Margin = new Thickness(10), IsDefault = true };
			Window frm = new Window() { Title = "Copia su canale", SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner, Content = new StackPanel() { Children = { combo, ok } } };
			ok.Click += (s, e) => frm.DialogResult = true;
			// Closing the window without pressing Conferma leaves DialogResult not true, so -1 is
			// returned.
			return frm.ShowDialog() == true ? combo.SelectedIndex : -1;
		}

		/// <summary>
		/// Copies theme, Wlink site code and extender count into TorvaVo's static state, which must
		/// be set before FrmSceltaPeriferica is created.
		/// </summary>
		private void InitConfigPeriferiche()
		{
			TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)Cls.ClsApplication.Theme);
			TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = Cls.ClsApplication.Centrale.prog.PrgWlinkSiteCode;
			TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = Cls.ClsApplication.Centrale.prog.PrgWlinkSiteCode;
			TorvaVo.Cls.ClsApplication.MaxExtenderWlink = Cls.ClsApplication.Centrale.MaxExtenderWlink;
			TorvaVo.Cls.ClsApplication.NumIplus = 0;
		}

		/// <summary>
		/// Builds a snapshot of every channel's device type, address and name for the device
		/// picker, with ProgrammingState set to 0 on each entry.
		/// </summary>
		private List<TorvaVo.Cls.ClsInfoCanale> GetListInfoCanale()
		{
			List<TorvaVo.Cls.ClsInfoCanale> list = new List<TorvaVo.Cls.ClsInfoCanale>();

			for (int i = 0; i < Cls.ClsApplication.Centrale.MaxCanali; i++)
			{
				TorvaVo.Cls.ClsInfoCanale info = new TorvaVo.Cls.ClsInfoCanale();
				info.Index = i;
				info.DeviceType = Cls.ClsApplication.Centrale.prog.PrgCanaleDispositivo[i];
				info.Address = Cls.ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i];
				info.Name = Cls.ClsApplication.GetChannelName(i);
				info.ProgrammingState = 0;
				list.Add(info);
			}
			return list;
		}

		private void BtSceltaPeriferica(object sender, RoutedEventArgs e)
		{
			InitConfigPeriferiche();
			TorvaVo.FrmSceltaPeriferica frmP = new TorvaVo.FrmSceltaPeriferica(GetListInfoCanale());
			// The handler is attached only while the modal dialog is open and is removed as soon
			// as ShowDialog returns.
			frmP.AggiornamentoDati += FrmP_AggiornamentoDati;
			frmP.ShowDialog();
			frmP.AggiornamentoDati -= FrmP_AggiornamentoDati;
		}

		private void FrmP_AggiornamentoDati(object sender, EventArgs e)
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				// The event's sender is the ClsInfoCanale being updated. When it is null, only a
				// reload runs; otherwise its device type and address are written back at its
				// Index.
				TorvaVo.Cls.ClsInfoCanale info = (TorvaVo.Cls.ClsInfoCanale)sender;
				if (info != null)
				{
					Cls.ClsApplication.Centrale.prog.PrgCanaleDispositivo[info.Index] = info.DeviceType;
					Cls.ClsApplication.Centrale.prog.PrgCanaleIndirizzo[info.Index] = info.Address;
				}
				ReloadData();
			});
		}
	}
}
