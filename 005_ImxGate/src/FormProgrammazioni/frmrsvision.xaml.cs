/*
 * Edits the stored settings of one terminal, chosen by index T, in a WPF dialog. The stored block
 * is loaded into a PrgVision working copy and shown in combos, a contrast slider, checkboxes and
 * three pages of five icon buttons. Window_Loaded builds the icon catalogue before loading the
 * data, because drawing the icon buttons looks each stored code up in that catalogue. Icon buttons
 * open FrmIconeVision and write the chosen code into the visible page's array. Saving copies the
 * controls back into the working copy and serializes it into the central programming, while group
 * changes are written to PrgGruppiTerminali[T] as soon as the group picker is confirmed.
 */
using FrmSelezioneGruppi = ImxGate.FormsUtils.FrmSelezioneGruppi;
using FendeLia;
using ImxGate.Cls;
using ImxGate.FormsUtils;
using TorvaVo;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ImxGate.FormProgrammazioni
{
	/// <summary>
	/// Logica per frmRsVision.xaml
	/// </summary>
	public partial class FrmRsVision : Window
	{
		/// <summary>
		/// Pairs an icon code with its image file name under /Img/IconeVision/ and a tooltip text;
		/// several entries have an empty ImgPath, so the path built for them ends at the folder.
		/// </summary>
		internal class visionIcon
		{
			public PrgVision.enumVisionIcone icona { get; set; }
			public string ImgPath { get; set; }
			public string Descrizione { get; set; }
			public visionIcon(PrgVision.enumVisionIcone icona,string imgPath, string descrizione)
			{
				this.icona = icona;
				this.ImgPath = imgPath;
				this.Descrizione = descrizione;
			}
		}
		/// <summary>
		/// Stays false until both loads in Window_Loaded finish, so SliderContrasto_ValueChanged
		/// ignores slider changes made before then; LoadDataFromProgramming writes the contrast
		/// label itself.
		/// </summary>
		private bool FormLoaded = false;
		/// <summary>
		/// Working copy edited by every handler; it reaches the central programming only through
		/// SetVisionProgramming in BtSalvaCanale_Click.
		/// </summary>
		private PrgVision vision = new PrgVision(null);
		/// <summary>
		/// Terminal index used for the settings block, the terminal name and the PrgGruppiTerminali
		/// entry.
		/// </summary>
		public int T = 0;
		private List<visionIcon> lstIcone= new List<visionIcon>();
		/// <summary>
		/// Visible icon page, kept in 0..2 by the page buttons: 0 maps to Icone1, 1 to Icone2, 2 to
		/// Icone3.
		/// </summary>
		private int PaginaIcone=0;
		public FrmRsVision(int IndexTerminale=0)
		{
			InitializeComponent();



			T = IndexTerminale;
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			ClsLiveHelp.AddHelpEventMouseUp(this);

			// Must run before LoadDataFromProgramming: with an empty catalogue, VisualizzaIcone
			// finds no code and leaves every button as the XAML made it.
			LoadIcons();
			LoadDataFromProgramming();
			FormLoaded = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
			ClsLiveHelp.RemoveHelpEventMouseUp(this);
		}

        private void LoadIcons()
        {
			// Clearing keeps repeated calls from appending a second copy of the catalogue.
			lstIcone.Clear();
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.NESSUNA_ICONA, "", "Nessuna"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_AIUTO, "", "Aiuto"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_ILLUMINAZIONE, "", "Illuminazione"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_IRRIGAZIONE, "", "Irrigazione"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_MEMO, "memo.png", "Memoria eventi"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_OROLOGIO, "orologio.png", "Orologio"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_RISCALDAMENTO, "", "Riscaldamento"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_SETUP, "pc.png", "Setup"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_TIMER, "timer.png", "Timer"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_TACITAZIONE, "tacitazione.png", "Tacitazione"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_SBLOCCO, "", "Sblocco"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_RETURN, "", "Return"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_ACQUA, "allagamento.png", "Allagamento"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_ALLARME, "allarme.png", "Allarme"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_FUOCO, "incendio.png", "Incendio"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_GAS, "gas.png", "Gas"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_MEDICO, "medico.png", "Medico"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_PISTOLA, "rapina.png", "Rapina"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_DIURNO_1, "giorno1.png", "Giorno 1"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_DIURNO_2, "giorno2.png", "Giorno 2"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_DIURNO_3, "giorno3.png", "Giorno 3"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_NOTTURNO_1, "notte1.png", "Notte 1"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_NOTTURNO_2, "notte2.png", "Notte 2"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_NOTTURNO_3, "notte3.png", "Notte 3"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_ESCLUSIONE, "statolinee.png", "Esclusione"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_BLOCCO, "", "Blocco"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_GSM, "gsm.png", "Gsm"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_ONOFF, "", "On - Off"));
			lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_CAMPANELLO, "cortesia.png", "Cortesia"));
		}

		private void LoadDataFromProgramming()
		{
			try
			{
				// Fills the working copy from the terminal's stored block; every control below
				// reads from it.
				vision.SetProgramming(ClsApplication.Centrale.prog.GetVisionProgramming(T));


				TxtNome.Text= ClsApplication.GetTerminalName(T);

				TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgGruppiTerminali[T],false);

				ComboLingua.SelectedIndex = vision.Lingua;
				ComboTipoSuono.SelectedIndex = vision.TipoBeep;
				ComboIlluminazioneContinua.SelectedIndex= vision.ContinuaDisplay;
				SliderContrasto.Value = vision.Contrasto;
				LbContrastoValue.Content = vision.Contrasto;
				// A flag is set when OR-ing its bit leaves Flags1 unchanged. For example, Flags1 =
				// 0x05 with bit 0x04 gives 0x05 | 0x04 = 0x05, so the box is ticked; with bit 0x02
				// it gives 0x07, so it is not. "Disabilita tamper" is ticked when TAMPER_ON is clear.
				ChkTamper.IsChecked= vision.Flags1 != (vision.Flags1 | (byte)PrgVision.enumVisionFlags.TAMPER_ON);
				ChkStatoSuLed.IsChecked = vision.Flags1 == (vision.Flags1 | (byte)PrgVision.enumVisionFlags.LED_STATE_ON);
				ChkAllarmeSuLed.IsChecked=vision.Flags1== (vision.Flags1 | (byte)PrgVision.enumVisionFlags.LED_SECTOR_ALARM);
				ChkBloccoTastiera.IsChecked= vision.Flags1 == (vision.Flags1 | (byte)PrgVision.enumVisionFlags.KEYBOARD_LOCK);
				ChkSpegnimentoLedPower.IsChecked= vision.Flags1 == (vision.Flags1 | (byte)PrgVision.enumVisionFlags.POWER_OFF_LED);
				// The courtesy flag is tested against Flags2, not Flags1, with the same
				// unchanged-after-OR check.
				ChkCortesia.IsChecked= vision.Flags2 == (vision.Flags2 | (byte)PrgVision.enumVisionFlags.CORTESIA);

				// Draws whichever page PaginaIcone points at; on first load that is page 0.
				VisualizzaIcone();
			}
			catch (Exception ex)
			{
				// Any exception is logged and swallowed, so controls set before the failing step
				// keep the loaded values, the rest keep their XAML defaults, and FormLoaded still
				// becomes true.
				ClsApplication.SaveLogsFile("FrmRsVision", "LoadDataFromProgramming", "-", ex.Message, false);
			}
		}

        /// <summary>
        /// Copies the controls into the working copy and always returns true. The terminal name is
        /// written to the application straight away, fitted to 24 characters by AdjustStringLength.
        /// </summary>
        private bool DatiCorretti()
		{

			ClsApplication.SetTerminalName(T, ClsApplication.AdjustStringLength(TxtNome.Text,24,true));
			vision.Lingua= (byte)ComboLingua.SelectedIndex;
			vision.TipoBeep = (byte)ComboTipoSuono.SelectedIndex;
			vision.ContinuaDisplay= (byte)ComboIlluminazioneContinua.SelectedIndex;
			// The cast drops the fraction of the slider value, e.g. 7.8 is stored as 7, matching
			// the label text.
			vision.Contrasto = (byte)SliderContrasto.Value;
			// Flags1 is rebuilt from zero, so any bit of the loaded value that no checkbox
			// represents is dropped on save. Adding acts as an OR only while the flag values share
			// no bits, and each is added at most once.
			byte Flag1 = 0;
			
			// Inverse of the load: an unticked "disable tamper" box sets TAMPER_ON, so an unset
			// checkbox (null) also sets it.
			if (ChkTamper.IsChecked != true)
            {
				Flag1 += (byte)PrgVision.enumVisionFlags.TAMPER_ON;
            }
			if (ChkStatoSuLed.IsChecked==true)
            {
				Flag1 += (byte)PrgVision.enumVisionFlags.LED_STATE_ON;
            }
			if (ChkAllarmeSuLed.IsChecked==true)
            {
				Flag1 += (byte)PrgVision.enumVisionFlags.LED_SECTOR_ALARM;
			}
			if (ChkBloccoTastiera.IsChecked==true)
            {
				Flag1 += (byte)PrgVision.enumVisionFlags.KEYBOARD_LOCK;
            }
			if (ChkSpegnimentoLedPower.IsChecked==true)
            {
				Flag1 += (byte)PrgVision.enumVisionFlags.POWER_OFF_LED;
            }
			vision.Flags1 = Flag1;

			// Flags2 holds only the courtesy bit; any other bit it carried is cleared.
			byte Flag2 = 0;
			if (ChkCortesia.IsChecked==true)
            {
				Flag2 += (byte)PrgVision.enumVisionFlags.CORTESIA;
            }
			vision.Flags2 = Flag2;

			return true;
		}

		private void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
        {
			if (!DatiCorretti())
				return;

			// DatiCorretti must run first so the serialized block holds the current control
			// values, not the ones loaded at startup.
			ClsApplication.Centrale.prog.SetVisionProgramming(T, vision.GetProgramming());
			// Setting DialogResult on a modal window already closes it; the caller sees true only
			// on this path.
			this.DialogResult=true;
			this.Close();
		}

		private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
			// Leaves the working copy unsaved, but the terminal name is untouched here and group
			// changes made with the group picker have already been stored.
			this.DialogResult = false;
			this.Close();
		}

		private void SliderContrasto_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
			if (!FormLoaded)
				return;

			// Shows the whole part of the new value, as the save path stores it.
			LbContrastoValue.Content = Convert.ToString((int)e.NewValue);
        }

        private void BtPageBack_Click(object sender, RoutedEventArgs e)
        {
			// Going back from page 0 wraps to the last page (2).
			if(PaginaIcone>0)
            {
				PaginaIcone--;
			}else
            {
				PaginaIcone = 2;
            }
			VisualizzaIcone();
		}

        private void BtPageNext_Click(object sender, RoutedEventArgs e)
        {
			// Going forward from page 2 wraps to page 0.
			if (PaginaIcone < 2)
			{
				PaginaIcone++;
			}
			else
			{
				PaginaIcone=0;
			}
			VisualizzaIcone();
		}

		/// <summary>
		/// For the current page, looks up slots 0–4 of Icone1, Icone2 or Icone3 in lstIcone and
		/// sets each button's tooltip and image. A code missing from the catalogue leaves that
		/// button as it was, possibly still showing another page's icon. Each array must hold at
		/// least five entries, and each button's Content must be an Image for the cast.
		/// </summary>
		private void VisualizzaIcone()
        {
			if (PaginaIcone == 0)
			{
				LbPaginaIcone.Content = "Pagina 1";

				// Find compares the enum cast to byte with the stored byte and returns the first
				// match, or null.
				var ico = lstIcone.Find(x => (byte)x.icona == vision.Icone1[0]);
				if (ico != null)
				{
					BtIcon1.ToolTip = ico.Descrizione;
					((Image)BtIcon1.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/"+ico.ImgPath);
				}

				ico = lstIcone.Find(x => (byte)x.icona == vision.Icone1[1]);
				if (ico != null)
				{
					BtIcon2.ToolTip = ico.Descrizione;
					((Image)BtIcon2.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
				}

				ico = lstIcone.Find(x => (byte)x.icona == vision.Icone1[2]);
				if (ico != null)
				{
					BtIcon3.ToolTip = ico.Descrizione;
					((Image)BtIcon3.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
				}

				ico = lstIcone.Find(x => (byte)x.icona == vision.Icone1[3]);
				if (ico != null)
				{
					BtIcon4.ToolTip = ico.Descrizione;
					((Image)BtIcon4.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
				}

				ico = lstIcone.Find(x => (byte)x.icona == vision.Icone1[4]);
				if (ico != null)
				{
					BtIcon5.ToolTip = ico.Descrizione;
					((Image)BtIcon5.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
				}
			}
			else
            {
				// Pages 1 and 2 repeat the page-0 logic on Icone2 and Icone3.
				if (PaginaIcone == 1)
				{
					LbPaginaIcone.Content = "Pagina 2";

					var ico = lstIcone.Find(x => (byte)x.icona == vision.Icone2[0]);
					if (ico != null)
					{
						BtIcon1.ToolTip = ico.Descrizione;
						((Image)BtIcon1.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
					}

					ico = lstIcone.Find(x => (byte)x.icona == vision.Icone2[1]);
					if (ico != null)
					{
						BtIcon2.ToolTip = ico.Descrizione;
						((Image)BtIcon2.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
					}

					ico = lstIcone.Find(x => (byte)x.icona == vision.Icone2[2]);
					if (ico != null)
					{
						BtIcon3.ToolTip = ico.Descrizione;
						((Image)BtIcon3.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
					}

					ico = lstIcone.Find(x => (byte)x.icona == vision.Icone2[3]);
					if (ico != null)
					{
						BtIcon4.ToolTip = ico.Descrizione;
						((Image)BtIcon4.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
					}

					ico = lstIcone.Find(x => (byte)x.icona == vision.Icone2[4]);
					if (ico != null)
					{
						BtIcon5.ToolTip = ico.Descrizione;
						((Image)BtIcon5.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
					}
				}
				else if (PaginaIcone == 2)
				{
					LbPaginaIcone.Content = "Pagina 3";

					var ico = lstIcone.Find(x => (byte)x.icona == vision.Icone3[0]);
					if (ico != null)
					{
						BtIcon1.ToolTip = ico.Descrizione;
						((Image)BtIcon1.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
					}

					ico = lstIcone.Find(x => (byte)x.icona == vision.Icone3[1]);
					if (ico != null)
					{
						BtIcon2.ToolTip = ico.Descrizione;
						((Image)BtIcon2.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
					}

					ico = lstIcone.Find(x => (byte)x.icona == vision.Icone3[2]);
					if (ico != null)
					{
						BtIcon3.ToolTip = ico.Descrizione;
						((Image)BtIcon3.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
					}

					ico = lstIcone.Find(x => (byte)x.icona == vision.Icone3[3]);
					if (ico != null)
					{
						BtIcon4.ToolTip = ico.Descrizione;
						((Image)BtIcon4.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
					}

					ico = lstIcone.Find(x => (byte)x.icona == vision.Icone3[4]);
					if (ico != null)
					{
						BtIcon5.ToolTip = ico.Descrizione;
						((Image)BtIcon5.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + ico.ImgPath);
					}
				}
			}
		}

        /// <summary>
        /// Opens the picker modally; only on OK with a code found in the catalogue does it write
        /// slot 0 of the visible page's array, then redraws. A cancelled picker or an unknown code
        /// changes nothing.
        /// </summary>
        private void BtIcon1_Click(object sender, RoutedEventArgs e)
        {
			var frm = new FrmIconeVision();
			frm.ShowDialog();
			if(frm.DialogResult==true)
            {
				// The catalogue lookup rejects picker codes it does not list; the stored value is
				// the enum cast to byte.
				var ico = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
				if (ico != null)
				{
					if (PaginaIcone == 0)
                    {
						vision.Icone1[0] = (byte)ico.icona;
					}
					if (PaginaIcone == 1)
					{
						vision.Icone2[0] = (byte)ico.icona;
					}
					if (PaginaIcone == 2)
					{
						vision.Icone3[0] = (byte)ico.icona;
					}
					VisualizzaIcone();
				}
			}
		}

        /// <summary>
        /// Same as BtIcon1_Click but writes slot 1 of the visible page's array.
        /// </summary>
        private void BtIcon2_Click(object sender, RoutedEventArgs e)
        {
			var frm = new FrmIconeVision();
			frm.ShowDialog();
			if (frm.DialogResult == true)
			{
				var ico = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
				if (ico != null)
				{
					if (PaginaIcone == 0)
					{
						vision.Icone1[1] = (byte)ico.icona;
					}
					if (PaginaIcone == 1)
					{
						vision.Icone2[1] = (byte)ico.icona;
					}
					if (PaginaIcone == 2)
					{
						vision.Icone3[1] = (byte)ico.icona;
					}
					VisualizzaIcone();
				}
			}
		}

        /// <summary>
        /// Same as BtIcon1_Click but writes slot 2 of the visible page's array.
        /// </summary>
        private void BtIcon3_Click(object sender, RoutedEventArgs e)
        {
			var frm = new FrmIconeVision();
			frm.ShowDialog();
			if (frm.DialogResult == true)
			{
				var ico = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
				if (ico != null)
				{
					if (PaginaIcone == 0)
					{
						vision.Icone1[2] = (byte)ico.icona;
					}
					if (PaginaIcone == 1)
					{
						vision.Icone2[2] = (byte)ico.icona;
					}
					if (PaginaIcone == 2)
					{
						vision.Icone3[2] = (byte)ico.icona;
					}
					VisualizzaIcone();
				}
			}
		}

        /// <summary>
        /// Same as BtIcon1_Click but writes slot 3 of the visible page's array.
        /// </summary>
        private void BtIcon4_Click(object sender, RoutedEventArgs e)
        {
			var frm = new FrmIconeVision();
			frm.ShowDialog();
			if (frm.DialogResult == true)
			{
				var ico = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
				if (ico != null)
				{
					if (PaginaIcone == 0)
					{
						vision.Icone1[3] = (byte)ico.icona;
					}
					if (PaginaIcone == 1)
					{
						vision.Icone2[3] = (byte)ico.icona;
					}
					if (PaginaIcone == 2)
					{
						vision.Icone3[3] = (byte)ico.icona;
					}
					VisualizzaIcone();
				}
			}
		}

        /// <summary>
        /// Same as BtIcon1_Click but writes slot 4 of the visible page's array.
        /// </summary>
        private void BtIcon5_Click(object sender, RoutedEventArgs e)
        {
			var frm = new FrmIconeVision();
			frm.ShowDialog();
			if (frm.DialogResult == true)
			{
				var ico = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
				if (ico != null)
				{
					if (PaginaIcone == 0)
					{
						vision.Icone1[4] = (byte)ico.icona;
					}
					if (PaginaIcone == 1)
					{
						vision.Icone2[4] = (byte)ico.icona;
					}
					if (PaginaIcone == 2)
					{
						vision.Icone3[4] = (byte)ico.icona;
					}
					VisualizzaIcone();
				}
			}
		}

        /// <summary>
        /// Any mouse press on the groups box opens the picker, started from the stored groups of
        /// terminal T.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
			var frm = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgGruppiTerminali[T]);
			frm.ShowDialog();
			if (frm.DialogResult == true)
			{
				// Stored in the central programming right away, independent of the Save and Cancel
				// buttons; the text box is refreshed from the same value.
				ClsApplication.Centrale.prog.PrgGruppiTerminali[T] = frm.Gruppi;
				TxtGruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi, false);
			}
		}
    }
}
