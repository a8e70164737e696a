/*
 * Icon picker for Starlight displays, built in code rather than XAML. On load, LoadIcons fills
 * lstIcone with the enum value, image file and caption of each icon. VisualizzaIcone then creates
 * one 90x90 button per entry in PnlIcone and stores the enum value in each button's Tag. A click
 * reads the Tag back into Selezione, sets DialogResult true and closes the window.
 * IconaSelezionata is meaningful only when the dialog returned true. Window_Closing unhooks the
 * click handlers and empties the panel, so the generated buttons do not keep references to the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using static FendeLia.PrgStarlight;
using ImxGate.Cls;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmIconeStarlight.xaml
    /// </summary>
    public partial class FrmIconeStarlight : Window
    {
        /// <summary>
        /// Holds the enum's default value until an icon button is clicked.
        /// </summary>
        enumIconeStarlight Selezione;

        public enumIconeStarlight IconaSelezionata
        {
            get { return Selezione; }
        }

        /// <summary>
        /// The display order of the buttons follows the order in which LoadIcons adds entries here.
        /// </summary>
        List<ClsIconaStarlight> lstIcone = new List<ClsIconaStarlight>();
        public FrmIconeStarlight()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadIcons();
            VisualizzaIcone();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // The loop casts every child to Button, which holds as long as VisualizzaIcone is the
            // only code adding children to PnlIcone.
            if (PnlIcone.Children.Count > 0)
            {
                foreach (Button bt in PnlIcone.Children)
                {
                    bt.Click -= BtIcon_Click;
                }
            }
            PnlIcone.Children.Clear();
        }

        private void LoadIcons()
        {
            // Clearing first keeps the list from gaining duplicate entries if LoadIcons runs more
            // than once.
            lstIcone.Clear();
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_AIUTO, "help_64.png", "Aiuto"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_ILLUMINAZIONE, "Lampadina_accesa_64.png", "Comandi uscita"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_MEMO, "Memo_64.png", "Memoria eventi"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_OROLOGIO, "Clock_64.png", "Orologio"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_SETUP, "Setup_64.png", "Setup"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_TIMER, "Timer_64.png", "Timer"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_TACITAZIONE, "Tacitazione_64.png", "Tacitazione"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_ACQUA, "Acqua_64.png", "Allagamento"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_ALLARME, "Alarm_64.png", "Allarme"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_FUOCO, "Fuoco_64.png", "Incendio"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_GAS, "Bombola_64.png", "Gas"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_MEDICO, "Medico_64.png", "Medico"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_PISTOLA, "Agente_64.png", "Rapina"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_DIURNO_1, "Giorno1_64.png", "Giorno 1"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_DIURNO_2, "Giorno2_64.png", "Giorno 2"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_DIURNO_3, "Giorno3_64.png", "Giorno 3"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_NOTTURNO_1, "Notte1_64.png", "Notte 1"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_NOTTURNO_2, "Notte2_64.png", "Notte 2"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_NOTTURNO_3, "Notte3_64.png", "Notte 3"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_ESCLUSIONE, "Rivelatore_64.png", "Esclusione"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_GSM, "Antenna_64.png", "Comunicatore"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_ONOFF, "AutoCasa_64.png", "On - Off"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_CAMPANELLO, "Shop_64.png", "Cortesia"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_SNAPSHOT, "Snapshot.png", "Snapshot"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.ICONA_UTENTE, "Utente_64.png", "Codice utente"));
        }

        private void VisualizzaIcone()
        {
            foreach (ClsIconaStarlight icona in lstIcone)
            {
                Button b = new Button();

                StackPanel pnl = new StackPanel();
                Image img = new Image();
                Label lb = new Label();

                b.Margin = new Thickness(3);
                b.Height = 90;
                b.Width = 90;
                b.Padding = new Thickness(2);
                // The enum is boxed into Tag, and BtIcon_Click converts it back through
                // Convert.ToInt32.
                b.Tag = icona.icona;

                img.Width = 48;
                img.Height = 48;
                img.Stretch = Stretch.UniformToFill;
                // Each file name is appended to the /Img/IconeStarlight5/ folder path, so the file
                // must exist there under exactly this name.
                img.Source = ClsApplication.LoadImageFromPath("/Img/IconeStarlight5/" + icona.ImgPath);

                lb.Content = icona.Descrizione;
                lb.BorderBrush = null;
                // Copies the button background so the caption does not show a separate box inside
                // the button.
                lb.Background = b.Background;

                pnl.Orientation = Orientation.Vertical;
                pnl.Children.Add(img);
                pnl.Children.Add(lb);

                b.Content = pnl;

                b.Click += BtIcon_Click;

                PnlIcone.Children.Add(b);
            }
            // Sets the panel height to its own ItemHeight value once all buttons are added.
            PnlIcone.Height = PnlIcone.ItemHeight;
        }

        /// <summary>
        /// Handles every generated button; the sender's Tag identifies which icon was chosen.
        /// </summary>
        private void BtIcon_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            Selezione = (enumIconeStarlight)Convert.ToInt32(b.Tag);

            DialogResult = true;
            Close();
        }
    }
}
