/*
 * Lets the user edit the central's display and speaker settings, held in
 * ClsApplication.Centrale.prog: contrast, two display-on flag bits, fifteen key icon codes,
 * speaker message flags, two volumes and an alarm time. On Loaded the control subscribes to the
 * central's programming request, builds the icon lookup table and copies prog into the controls
 * and three local five-byte icon arrays. Edits stay in the controls and arrays until DatiCorretti
 * validates the alarm time and writes everything back into prog. ReloadData, also run when the
 * central raises a programming request, rereads prog and discards unsaved edits. PaginaIcone (0 to
 * 2) picks which array the five icon buttons show and edit.
 */
using ImxGate.Cls;
using ImxGate.FormsUtils;
using iMX.Constants;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using iMX;
using Image = System.Windows.Controls.Image;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgVarieDisplay.xaml
    /// </summary>
    public partial class CtlPrgVarieDisplay : UserControl
    {
        private ImxGate.Properties.Settings set = new ImxGate.Properties.Settings();
        /// <summary>
        /// The slider ValueChanged handlers return early until Loaded sets this. It is set before
        /// LoadDataFromProgramming, so slider values assigned during loading do update their
        /// labels.
        /// </summary>
        private bool FormLoaded;
        /// <summary>
        /// Maps each EnumIcoDisplay code to its image file and tooltip text. VisualizzaIcone and
        /// the icon button handlers look codes up here, so it must be filled before any icon is
        /// shown or picked.
        /// </summary>
        private List<visionIcon> lstIcone = new List<visionIcon>();
        /// <summary>
        /// Current icon page, kept in the range 0 to 2 by the page buttons. Page 0 edits Icone1,
        /// page 1 edits Icone2 and page 2 edits Icone3.
        /// </summary>
        private int PaginaIcone;
        /// <summary>
        /// Icone1, Icone2 and Icone3 are working copies of PrgTastiIcona entries 0–4, 5–9 and
        /// 10–14. Button clicks change only these copies, and DatiCorretti copies them back.
        /// </summary>
        private byte[] Icone1 = new byte [5];
        private byte[] Icone2 = new byte[5];
        private byte[] Icone3 = new byte[5];

        /// <summary>
        /// One row of the icon table: an icon code, an image file name relative to
        /// /Img/IconeVision/, and an Italian description that is shown as the button tooltip.
        /// </summary>
        internal class visionIcon
        {
            public EnumIcoDisplay icona { get; set; }
            public string ImgPath { get; set; }
            public string Descrizione { get; set; }

            public visionIcon(EnumIcoDisplay icona, string imgPath, string descrizione )
            {
                this.icona = icona;
                this.ImgPath = imgPath;
                this.Descrizione = descrizione;
            }
        }

        public CtlPrgVarieDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// LoadIcons must run before LoadDataFromProgramming, because loading ends by calling
        /// VisualizzaIcone, which looks codes up in lstIcone. With an empty table no button would
        /// get an image or tooltip.
        /// </summary>
        private void CtlPrgVarie_Loaded(object sender, RoutedEventArgs e)
        {
            ClsLiveHelp.AddHelpEventMouseUp(this);
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            this.FormLoaded = true;
            LoadIcons();
            this.LoadDataFromProgramming();
            this.SetForm();
        }

        /// <summary>
        /// Removing the handler here pairs with the += in Loaded. If the control is loaded again it
        /// holds a single subscription, and an unloaded control is no longer reloaded by the
        /// central's requests.
        /// </summary>
        private void CtlPrgVarie_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsLiveHelp.RemoveHelpEventMouseUp(this);
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }

        private void SetForm()
        {
         
        }

        /// <summary>
        /// Clearing first keeps the table free of duplicate rows when Loaded runs more than once.
        /// </summary>
        private void LoadIcons()
        {
            this.lstIcone.Clear();
            // NONE and BLOCCO have an empty file name, so their image path is just the folder
            // "/Img/IconeVision/".
            lstIcone.Add(new visionIcon(EnumIcoDisplay.NONE, "", "Nessuna"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.MEMO, "memo.png", "Memoria eventi"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.TDATE, "orologio.png", "Orologio"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.SETUP, "pc.png", "Setup"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.TIMER, "timer.png", "Timer"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.TACITAZIONE, "tacitazione.png", "Tacitazione"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.ALLAGAMENTO, "allagamento.png", "Allagamento"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.ALLARME, "allarme.png", "Allarme"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.INCENDIO, "incendio.png", "Incendio"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.GAS, "gas.png", "Gas"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.MEDICO, "medico.png", "Medico"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.RAPINA, "rapina.png", "Rapina"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.INSGIORNO1, "giorno1.png", "Giorno 1"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.INSGIORNO2, "giorno2.png", "Giorno 2"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.INSGIORNO3, "giorno3.png", "Giorno 3"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.INSNOTTE1, "notte1.png", "Notte 1"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.INSNOTTE2, "notte2.png", "Notte 2"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.INSNOTTE3, "notte3.png", "Notte 3"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.ESCLUSIONE, "statolinee.png", "Esclusione"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.BLOCCO, "", "Blocco"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.GSM, "gsm.png", "Gsm"));
            lstIcone.Add(new visionIcon(EnumIcoDisplay.CORTESIA, "cortesia.png", "Cortesia"));
        }

        /// <summary>
        /// Copies prog into the controls and the three icon arrays, then redraws the current icon
        /// page. Any exception is only logged, so controls after the failing line keep whatever
        /// they showed before.
        /// </summary>
        private void LoadDataFromProgramming()
        {
            try
            {
                this.SliderContrasto.Value = ClsApplication.Centrale.prog.PrgDisplayContrasto;

                // Bit value 4 of PrgVariFlags drives the always-on box and bit value 2 the
                // on-events box. Other bits are not shown here.
                ChkDisplayAlwaysOn.IsChecked = (ClsApplication.Centrale.prog.PrgVariFlags & 4) != 0;
                ChkDisplayOnEvents.IsChecked = (ClsApplication.Centrale.prog.PrgVariFlags & 2) != 0;

                // Reads PrgTastiIcona indexes 0 to 14 as three pages of five. A source with fewer
                // than 15 entries throws here, and the speaker fields below are then skipped.
                for (int i = 0; i < 5; i++)
                    this.Icone1[i] = ClsApplication.Centrale.prog.PrgTastiIcona[i];

                for (int i = 0; i < 5; i++)
                    this.Icone2[i] = ClsApplication.Centrale.prog.PrgTastiIcona[i + 5];

                for (int i = 0; i < 5; i++)
                    this.Icone3[i] = ClsApplication.Centrale.prog.PrgTastiIcona[i + 10];

                VisualizzaIcone();

                // Speaker flag bits 1, 2, 4 and 8 map one to one onto the four message check
                // boxes.
                ChkMessaggiFunzionali.IsChecked = (ClsApplication.Centrale.prog.PrgAltoparlanteFlags & 1) != 0;
                ChkMsgAllarme.IsChecked = (ClsApplication.Centrale.prog.PrgAltoparlanteFlags & 2) != 0;
                ChkMsgStato.IsChecked = (ClsApplication.Centrale.prog.PrgAltoparlanteFlags & 4) != 0;
                ChkMsgAnomaly.IsChecked = (ClsApplication.Centrale.prog.PrgAltoparlanteFlags & 8) != 0;
                this.SliderVolumeSirena.Value = ClsApplication.Centrale.prog.PrgAltoparlanteVolumeSirena;
                this.SliderVolumeMsg.Value = ClsApplication.Centrale.prog.PrgAltoparlanteVolumeAnnunci;
                // Shown as decimal text. DatiCorretti parses it back and checks it against
                // 0..65535.
                this.TxtTempoAllarme.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgAltoparlanteTempoAllarme);
            }
            catch (Exception ex)
            {
                // The error is only logged, with no message to the user.
                ClsApplication.SaveLogsFile("CtlPrgDisplay", "LoadDataFromProgramming", "-", ex.Message, false);
            }
        }

        /// <summary>
        /// Rereads prog into the controls, overwriting any edits that DatiCorretti has not yet
        /// saved.
        /// </summary>
        public void ReloadData()
        {
            this.LoadDataFromProgramming();
            this.SetForm();
        }

        /// <summary>
        /// Returns false, writing nothing to prog, when ClsApplication.CheckValueLimits rejects the
        /// alarm time text for the range 0..65535. Otherwise copies every control and icon array
        /// into prog and returns true. Any exception is logged and also gives false.
        /// </summary>
        public bool DatiCorretti()
        {
            try
            {
                if (!ClsApplication.CheckValueLimits(TxtTempoAllarme.Text, 0, 65535))
                {
                    ClsApplication.ShowMessage("Tempo allarme non valido", true);
                    return false;
                }

                //prepara programmazione
                if (ChkDisplayAlwaysOn.IsChecked == true)
                    ClsApplication.Centrale.prog.PrgVariFlags |= 4;
                else if ((ClsApplication.Centrale.prog.PrgVariFlags & 4) != 0)
                    ClsApplication.Centrale.prog.PrgVariFlags ^= 4;

                // Same pattern as for bit 4 just above. A checked box ORs the bit in, and an
                // unchecked one XORs it out only if it is set, so the remaining bits of
                // PrgVariFlags are kept. For example, flags 6 with the always-on box cleared
                // become 6 ^ 4 = 2.
                if (ChkDisplayOnEvents.IsChecked == true)
                    ClsApplication.Centrale.prog.PrgVariFlags |= 2;
                else if ((ClsApplication.Centrale.prog.PrgVariFlags & 2) != 0)
                    ClsApplication.Centrale.prog.PrgVariFlags ^= 2;

                // The cast truncates, so a slider value of 7.6 is stored as 7.
                ClsApplication.Centrale.prog.PrgDisplayContrasto = (byte)this.SliderContrasto.Value;

                // Writes the three working arrays back to PrgTastiIcona 0–4, 5–9 and 10–14, the
                // same mapping used when loading.
                for (int i = 0; i < 5; i++)
                    ClsApplication.Centrale.prog.PrgTastiIcona[i] = this.Icone1[i];

                for (int i = 0; i < 5; i++)
                    ClsApplication.Centrale.prog.PrgTastiIcona[i + 5] = this.Icone2[i];

                for (int i = 0; i < 5; i++)
                    ClsApplication.Centrale.prog.PrgTastiIcona[i + 10] = this.Icone3[i];

                // Unlike PrgVariFlags, the speaker flags are rebuilt from zero, so any bit other
                // than 1, 2, 4 and 8 is cleared on every save. For example, only alarm and anomaly
                // checked gives 2 | 8 = 10.
                ClsApplication.Centrale.prog.PrgAltoparlanteFlags = 0;
                if (ChkMessaggiFunzionali.IsChecked == true)
                    ClsApplication.Centrale.prog.PrgAltoparlanteFlags |= 1;
                if (ChkMsgAllarme.IsChecked == true)
                    ClsApplication.Centrale.prog.PrgAltoparlanteFlags |= 2;
                if (ChkMsgStato.IsChecked == true)
                    ClsApplication.Centrale.prog.PrgAltoparlanteFlags |= 4;
                if (ChkMsgAnomaly.IsChecked == true)
                    ClsApplication.Centrale.prog.PrgAltoparlanteFlags |= 8;
                // Both volumes are truncated to byte in the same way as the contrast.
                ClsApplication.Centrale.prog.PrgAltoparlanteVolumeSirena = (byte)this.SliderVolumeSirena.Value;
                ClsApplication.Centrale.prog.PrgAltoparlanteVolumeAnnunci = (byte)this.SliderVolumeMsg.Value;
                // A text that cannot be parsed as a ushort throws here, and the catch below
                // returns false.
                ClsApplication.Centrale.prog.PrgAltoparlanteTempoAllarme = Convert.ToUInt16(TxtTempoAllarme.Text);

                return true;
            }
            catch (Exception ex)
            {
                // When this catch runs after the checks above, the fields written before the
                // failing line are already in prog even though false is returned.
                ClsApplication.SaveLogsFile("CtlPrgDisplay", "DatiCorretti", "-", ex.Message, false);
                return false;
            }
        }

        #region Eventi
        //richiesta da client periferiche
        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // The event may be raised off the UI thread, and ReloadData touches WPF controls, so
            // it is run through the application dispatcher. Invoke is synchronous, so the raising
            // thread waits until the reload is done.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.ReloadData();
            });
        }
        #endregion

        /// <summary>
        /// Steps back one page and wraps from 0 to 2, then redraws. For example, pages go 1, 0, 2,
        /// 1 on repeated clicks.
        /// </summary>
        private void BtPageBack_Click(object sender, RoutedEventArgs e)
        {
            if (PaginaIcone > 0)
                PaginaIcone--;
            else
                PaginaIcone = 2;
            VisualizzaIcone();
        }

        /// <summary>
        /// Steps forward and wraps from 2 to 0, then redraws.
        /// </summary>
        private void BtPageNext_Click(object sender, RoutedEventArgs e)
        {
            if (PaginaIcone < 2)
                PaginaIcone++;
            else
                PaginaIcone = 0;

            VisualizzaIcone();
        }

        /// <summary>
        /// Shows on BtIcon1–BtIcon5 the images and tooltips for the five codes of the array picked
        /// by PaginaIcone. A code with no row in lstIcone leaves that button's previous image and
        /// tooltip in place, possibly from another page.
        /// </summary>
        private void VisualizzaIcone()
        {
            if (PaginaIcone == 0)
            {
                this.LbPaginaIcone.Content = "Pagina 1";
                // The enum is compared as a byte, so this matches only if the EnumIcoDisplay value
                // equals the stored byte.
                visionIcon iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone1[0]);
                if (iconFind != null)
                {
                    this.BtIcon1.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon1.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone1[1]);
                if (iconFind != null)
                {
                    this.BtIcon2.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon2.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone1[2]);
                if (iconFind != null)
                {
                    this.BtIcon3.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon3.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone1[3]);
                if (iconFind != null)
                {
                    this.BtIcon4.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon4.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone1[4]);
                if (iconFind != null)
                {
                    this.BtIcon5.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon5.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
            }
            else if (PaginaIcone == 1)
            {
                // Page 2 shows the five codes of Icone2, which is PrgTastiIcona 5–9.
                this.LbPaginaIcone.Content = "Pagina 2";
                visionIcon iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone2[0]);
                if (iconFind != null)
                {
                    this.BtIcon1.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon1.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone2[1]);
                if (iconFind != null)
                {
                    this.BtIcon2.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon2.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone2[2]);
                if (iconFind != null)
                {
                    this.BtIcon3.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon3.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone2[3]);
                if (iconFind != null)
                {
                    this.BtIcon4.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon4.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone2[4]);
                if (iconFind != null)
                {
                    this.BtIcon5.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon5.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
            }
            else if (PaginaIcone == 2)
            {
                // Page 3 shows the five codes of Icone3, which is PrgTastiIcona 10–14.
                this.LbPaginaIcone.Content = "Pagina 3";
                visionIcon iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone3[0]);
                if (iconFind != null)
                {
                    this.BtIcon1.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon1.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone3[1]);
                if (iconFind != null)
                {
                    this.BtIcon2.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon2.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone3[2]);
                if (iconFind != null)
                {
                    this.BtIcon3.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon3.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone3[3]);
                if (iconFind != null)
                {
                    this.BtIcon4.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon4.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
                iconFind = lstIcone.Find(x => (byte)x.icona == this.Icone3[4]);
                if (iconFind != null)
                {
                    this.BtIcon5.ToolTip = iconFind.Descrizione;
                    ((Image)this.BtIcon5.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + iconFind.ImgPath);
                }
            }
        }

        /// <summary>
        /// Opens the icon picker modally. On a true dialog result, it stores the chosen code in
        /// slot 0 of the current page's array and redraws. A choice not found in lstIcone is
        /// ignored. Nothing reaches prog until DatiCorretti runs.
        /// </summary>
        private void BtIcon1_Click(object sender, RoutedEventArgs e)
        {
            FrmIconeDisplay frm = new FrmIconeDisplay();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                visionIcon iconFind = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
                if (iconFind != null)
                {
                    if (PaginaIcone == 0)
                        Icone1[0] = (byte)iconFind.icona;
                    if (PaginaIcone == 1)
                        Icone2[0] = (byte)iconFind.icona;
                    if (PaginaIcone == 2)
                        Icone3[0] = (byte)iconFind.icona;
                    VisualizzaIcone();
                }
            }
        }

        /// <summary>
        /// As BtIcon1_Click, but writes slot 1 of the current page's array.
        /// </summary>
        private void BtIcon2_Click(object sender, RoutedEventArgs e)
        {
            FrmIconeDisplay frm = new FrmIconeDisplay();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                visionIcon iconFind = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
                if (iconFind != null)
                {
                    if (PaginaIcone == 0)
                        Icone1[1] = (byte)iconFind.icona;
                    if (PaginaIcone == 1)
                        Icone2[1] = (byte)iconFind.icona;
                    if (PaginaIcone == 2)
                        Icone3[1] = (byte)iconFind.icona;
                    VisualizzaIcone();
                }
            }
        }

        /// <summary>
        /// As BtIcon1_Click, but writes slot 2 of the current page's array.
        /// </summary>
        private void BtIcon3_Click(object sender, RoutedEventArgs e)
        {
            FrmIconeDisplay frm = new FrmIconeDisplay();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                visionIcon iconFind = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
                if (iconFind != null)
                {
                    if (PaginaIcone == 0)
                        Icone1[2] = (byte)iconFind.icona;
                    if (PaginaIcone == 1)
                        Icone2[2] = (byte)iconFind.icona;
                    if (PaginaIcone == 2)
                        Icone3[2] = (byte)iconFind.icona;
                    VisualizzaIcone();
                }
            }
        }

        /// <summary>
        /// As BtIcon1_Click, but writes slot 3 of the current page's array.
        /// </summary>
        private void BtIcon4_Click(object sender, RoutedEventArgs e)
        {
            FrmIconeDisplay frm = new FrmIconeDisplay();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                visionIcon iconFind = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
                if (iconFind != null)
                {
                    if (PaginaIcone == 0)
                        Icone1[3] = (byte)iconFind.icona;
                    if (PaginaIcone == 1)
                        Icone2[3] = (byte)iconFind.icona;
                    if (PaginaIcone == 2)
                        Icone3[3] = (byte)iconFind.icona;
                    VisualizzaIcone();
                }
            }
        }

        /// <summary>
        /// As BtIcon1_Click, but writes slot 4 of the current page's array.
        /// </summary>
        private void BtIcon5_Click(object sender, RoutedEventArgs e)
        {
            FrmIconeDisplay frm = new FrmIconeDisplay();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                visionIcon iconFind = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
                if (iconFind != null)
                {
                    if (PaginaIcone == 0)
                        Icone1[4] = (byte)iconFind.icona;
                    if (PaginaIcone == 1)
                        Icone2[4] = (byte)iconFind.icona;
                    if (PaginaIcone == 2)
                        Icone3[4] = (byte)iconFind.icona;
                    VisualizzaIcone();
                }
            }
        }

        /// <summary>
        /// The label shows the value rounded by the "0" format, while DatiCorretti truncates. A
        /// value of 7.6 shows as 8 but is saved as 7.
        /// </summary>
        private void SliderVolumeSirena_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            this.LbSirenaValue.Content = this.SliderVolumeSirena.Value.ToString("0");
        }

        /// <summary>
        /// The message volume label follows the same rounding as the siren label.
        /// </summary>
        private void SliderVolumeMsg_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            this.LbMsgValue.Content = this.SliderVolumeMsg.Value.ToString("0");
        }

        /// <summary>
        /// The contrast label follows the same rounding as the siren label.
        /// </summary>
        private void SliderContrasto_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            this.LbContrastoValue.Content = this.SliderContrasto.Value.ToString("0");
        }
    }
}
