/*
 * Lets the user pick a peripheral type and opens a modal configuration window for it, passing the
 * shared channel list LstCanaliCaricati by ref. There are two families of windows with two sync
 * paths. Wlink windows get Frm_SincronizzaDispositivo attached to their own SincronizzaDispositivo
 * event for as long as ShowDialog runs. Rs windows are handed to RsDeviceController.SetInterface,
 * and their sync arrives through RsDeviceController.SincronizzaDevice, which is attached in
 * Window_Loaded and detached in Window_Closed. Both paths end in Frm_SincronizzaDispositivo, which
 * re-raises the channel as AggiornamentoDati for whoever owns this window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TorvaVo.Cls;
using static TorvaVo.Cls.ClsApplication;
namespace TorvaVo
{
	/// <summary>
	/// Logica di interazione per FrmSceltaPeriferica.xaml
	/// </summary>
	public partial class FrmSceltaPeriferica : Window
	{
		/// <summary>
		/// Raised with the synchronised ClsInfoCanale as sender and EventArgs.Empty as arguments,
		/// so subscribers must cast sender to read the channel.
		/// </summary>
		public event EventHandler AggiornamentoDati;
		/// <summary>
		/// Starts as an empty list. The second constructor replaces it with the caller's own list
		/// reference, so channels changed by the dialogs are visible to the caller through that
		/// same instance.
		/// </summary>
		public List<ClsInfoCanale> LstCanaliCaricati = new();
		public FrmSceltaPeriferica()
		{
			InitializeComponent();
		}

		public FrmSceltaPeriferica(List<ClsInfoCanale> ListInfoCanale)
		{
			InitializeComponent();
			this.LstCanaliCaricati = ListInfoCanale;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The RS windows' "Sincronizza" reaches the caller through RsDeviceController.
			RsDeviceController.SincronizzaDevice += Frm_SincronizzaDispositivo;
			// A zero IdSistemaWlink is replaced by PrgWlinkSiteCode before any dialog can be
			// opened, and a non-zero value is left as it is.
			if (TipoConnessione.IdSistemaWlink == 0)
			{
				TipoConnessione.IdSistemaWlink = PrgWlinkSiteCode;

			}
			// For a GATE device only the Wlink panel stays visible and takes the height below its
			// top margin. For example, a Height of 600 with Margin.Top 100 gives 600 - 100 - 20 =
			// 480 for the scroll viewer, the grid row and PnlWlink.
			if (TipoCentrale(IdDispositivo) == EnumTipoDevice.GATE)
			{
				//nascondo lrs detector e lista pannelli rs
				PnlRs.Visibility = Visibility.Collapsed;
				LbRsDetector.Visibility = Visibility.Collapsed;
				//scvieew occupa tutto
				ScrollViewWlink.Height = this.Height - ScrollViewWlink.Margin.Top - 20;
				// The grid row and the panel are given the same height as the scroll viewer, so
				// the row does not clip the enlarged list.
				RowDivider.Height = new GridLength(ScrollViewWlink.Height);
				PnlWlink.Height = ScrollViewWlink.Height;
			}
			else
			{

				// For every other device type both panels are sized to their ItemHeight.
				PnlWlink.Height = PnlWlink.ItemHeight;
				PnlRs.Height = PnlRs.ItemHeight;
			}

		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// Detaches the handler added in Window_Loaded, so RsDeviceController no longer
			// references this window or forwards sync events after it has closed.
			RsDeviceController.SincronizzaDevice -= Frm_SincronizzaDispositivo;

		}

		/// <summary>
		/// Runs on every resize, whatever the device type, and sets both panels back to their
		/// ItemHeight. This also overrides the heights computed for GATE in Window_Loaded.
		/// </summary>
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			PnlWlink.Height = PnlWlink.ItemHeight;
			PnlRs.Height = PnlRs.ItemHeight;
		}


		private void Frm_SincronizzaDispositivo(object sender, EventArgs e)
		{
			// A null sender is ignored. Any other sender is cast directly, so a sender that is not
			// a ClsInfoCanale throws InvalidCastException here.
			if (sender == null) return;
			ClsInfoCanale oInfo = (ClsInfoCanale)sender;
			// With no subscriber to AggiornamentoDati the channel is simply dropped.
			AggiornamentoDati?.Invoke(oInfo, EventArgs.Empty);
		}
		#region Periferiche WLINK
		private void BtWlink_Mistral_Click(object sender, RoutedEventArgs e)
		{

			// Each Wlink handler uses the same order: construct, subscribe, ShowDialog,
			// unsubscribe. ShowDialog blocks until the dialog closes, so sync events are forwarded
			// only while it is open. Passing the field by ref lets the dialog's constructor
			// replace the list this field points to, not only change its contents.
			FormPerifericheWlink.FrmWlinkSensoreInterno frm = new FormPerifericheWlink.FrmWlinkSensoreInterno(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
			frm.ShowDialog();
			// Detaching after the dialog closes stops a later event from that form reaching this
			// window.
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;

		}


		private void BtWlink_Ghibli_Click(object sender, RoutedEventArgs e)
		{
			// Mistral, Ghibli and Orion all build FrmWlinkSensoreInterno with identical arguments,
			// so the constructor gives the dialog no way to tell which button opened it.
			FormPerifericheWlink.FrmWlinkSensoreInterno frm = new FormPerifericheWlink.FrmWlinkSensoreInterno(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Orion_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkSensoreInterno frm = new FormPerifericheWlink.FrmWlinkSensoreInterno(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Fulldoor_Click(object sender, RoutedEventArgs e)
		{
			// Fulldoor, Minidoor, Microdoor and Twinguard all open FrmWlinkContatto with the same
			// arguments.
			FormPerifericheWlink.FrmWlinkContatto frm = new FormPerifericheWlink.FrmWlinkContatto(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;
			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Minidoor_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkContatto frm = new FormPerifericheWlink.FrmWlinkContatto(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;
			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Microdoor_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkContatto frm = new FormPerifericheWlink.FrmWlinkContatto(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;
			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Sense_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkSense frm = new FormPerifericheWlink.FrmWlinkSense(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Nemo_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkNemo frm = new FormPerifericheWlink.FrmWlinkNemo(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Sirio_Click(object sender, RoutedEventArgs e)
		{
			// Sirio, Sentinel and Guardian share FrmWlinkSensoreEsterno with the same arguments.
			FormPerifericheWlink.FrmWlinkSensoreEsterno frm = new FormPerifericheWlink.FrmWlinkSensoreEsterno(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Sentinel_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkSensoreEsterno frm = new FormPerifericheWlink.FrmWlinkSensoreEsterno(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Gemini_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkGemini frm = new FormPerifericheWlink.FrmWlinkGemini(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Observer_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkObserver frm = new FormPerifericheWlink.FrmWlinkObserver(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Bora_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkBora frm = new FormPerifericheWlink.FrmWlinkBora(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Sentinelnnova_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkSentinelInnova frm = new FormPerifericheWlink.FrmWlinkSentinelInnova(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Twinguard_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkContatto frm = new FormPerifericheWlink.FrmWlinkContatto(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_Uniguard_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkUniguard frm = new FormPerifericheWlink.FrmWlinkUniguard(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}
		private void BtWlink_Vega_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkVega frm = new FormPerifericheWlink.FrmWlinkVega(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}


		private void BtWlink_Guardian_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkSensoreEsterno frm = new FormPerifericheWlink.FrmWlinkSensoreEsterno(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;
			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}

		private void BtWlink_GuardianObs_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheWlink.FrmWlinkGuardianObs frm = new FormPerifericheWlink.FrmWlinkGuardianObs(ref this.LstCanaliCaricati);
			frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo ;

			frm.ShowDialog();
			frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
		}
		#endregion
		#region Periferiche Sensor Bus
		/// <summary>
		/// Sensor Bus windows synchronise through RsDeviceController.SincronizzaDevice, which
		/// Window_Loaded forwards to AggiornamentoDati. SetInterface must run before ShowDialog,
		/// because anything after ShowDialog runs only once the dialog has closed.
		/// </summary>
		private void BtRs_Mistral_Click(object sender, RoutedEventArgs e)
		{
			// Rs windows are not subscribed here. Their sync reaches AggiornamentoDati only while
			// the subscription made in Window_Loaded is active.
			FormPerifericheRs.FrmRsSensoreInterno frm = new FormPerifericheRs.FrmRsSensoreInterno(ref this.LstCanaliCaricati);

			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();

		}

		private void BtRs_Ghibli_Click(object sender, RoutedEventArgs e)
		{
			// Mistral, Ghibli, Vega, Sirio, Sentinel and Guardian all open FrmRsSensoreInterno
			// with identical arguments.
			FormPerifericheRs.FrmRsSensoreInterno frm = new FormPerifericheRs.FrmRsSensoreInterno(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}

		private void BtRs_Observer_Click(object sender, RoutedEventArgs e)
		{
			// Observer uses its own Rs window type, and the same ref list and SetInterface order
			// apply.
			FormPerifericheRs.FrmRsSensoreObserver frm = new FormPerifericheRs.FrmRsSensoreObserver(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}

		private void BtRs_Bora_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheRs.FrmRsBora frm = new FormPerifericheRs.FrmRsBora(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}

		private void BtRs_Vega_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheRs.FrmRsSensoreInterno frm = new FormPerifericheRs.FrmRsSensoreInterno(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}

		private void BtRs_Sirio_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheRs.FrmRsSensoreInterno frm = new FormPerifericheRs.FrmRsSensoreInterno(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}

		private void BtRs_Sentinel_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheRs.FrmRsSensoreInterno frm = new FormPerifericheRs.FrmRsSensoreInterno(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}

		private void BtRs_Gemini_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheRs.FrmRsGemini frm = new FormPerifericheRs.FrmRsGemini(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}

		private void BtRs_RsBlock_Click(object sender, RoutedEventArgs e)
		{
			// The Rs block window follows the same pattern: register with RsDeviceController, then
			// show it modally.
			FormPerifericheRs.FrmRsBlock frm = new FormPerifericheRs.FrmRsBlock(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}

		private void BtRs_Innova_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheRs.FrmRsInnova frm = new FormPerifericheRs.FrmRsInnova(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}

		private void BtRs_InnovaOutdoor_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheRs.FrmRsInnovaOutdoor frm = new FormPerifericheRs.FrmRsInnovaOutdoor(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}


		private void BtRs_Guardian_Click(object sender, RoutedEventArgs e)
		{
			FormPerifericheRs.FrmRsSensoreInterno frm = new FormPerifericheRs.FrmRsSensoreInterno(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}

		private void BtRs_SentinelInnova_Click(object sender, RoutedEventArgs e)
		{
			// The type name FrmRsSentineIRS is used as declared. It is registered and shown like
			// the other Rs windows.
			FormPerifericheRs.FrmRsSentineIRS frm = new FormPerifericheRs.FrmRsSentineIRS(ref this.LstCanaliCaricati);
			RsDeviceController.SetInterface(frm);
			frm.ShowDialog();
		}
		#endregion

	}
}
