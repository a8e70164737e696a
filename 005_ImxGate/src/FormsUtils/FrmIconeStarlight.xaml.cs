using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using FendeLia.PrgStarlight;
using ImxGate.Cls;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmIconeStarlight.xaml
    /// </summary>
    public partial class FrmIconeStarlight : Window
    {
        enumIconeStarlight Selezione;

        /// <summary>
        /// Holds the enum's zero value until a button is clicked, so read it only after
        /// DialogResult is true.
        /// </summary>
        public enumIconeStarlight IconaSelezionata
        {
            get { return Selezione; }
        }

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

        /// <summary>
        /// Detaching the handlers and clearing the panel drops the links between the generated
        /// buttons and this window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            if (PnlIcone.Children.Count > 0)
            {
                // Every child is a Button, since VisualizzaIcone adds nothing else. Any other
                // child type would throw here.
                foreach (Button bt in PnlIcone.Children)
                {
                    bt.Click -= BtIcon_Click;
                }
            }
            PnlIcone.Children.Clear();
        }

        /// <summary>
        /// The order of the list is the order in which the buttons appear. Clear keeps a second
        /// call from adding duplicates.
        /// </summary>
        private void LoadIcons()
        {
            lstIcone.Clear();
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Aiuto, "help_64.png", "Aiuto"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Lampadina_accesa_64, "Lampadina_accesa_64.png", "Comandi uscita"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Memoria_eventi, "Memo_64.png", "Memoria eventi"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Orologio, "Clock_64.png", "Orologio"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Setup, "Setup_64.png", "Setup"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Timer, "Timer_64.png", "Timer"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Tacitazione, "Tacitazione_64.png", "Tacitazione"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Allagamento, "Acqua_64.png", "Allagamento"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Allarme, "Alarm_64.png", "Allarme"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Incendio, "Fuoco_64.png", "Incendio"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Gas, "Bombola_64.png", "Gas"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Medico, "Medico_64.png", "Medico"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Rapina, "Agente_64.png", "Rapina"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Giorno1, "Giorno1_64.png", "Giorno 1"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Giorno2, "Giorno2_64.png", "Giorno 2"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Giorno3, "Giorno3_64.png", "Giorno 3"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Notte1, "Notte1_64.png", "Notte 1"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Notte2, "Notte2_64.png", "Notte 2"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Notte3, "Notte3_64.png", "Notte 3"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Rivelatore, "Rivelatore_64.png", "Esclusione"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Comunicatore, "Antenna_64.png", "Comunicatore"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.On_Off, "AutoCasa_64.png", "On - Off"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Cortesia, "Shop_64.png", "Cortesia"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.Snapshot, "Snapshot.png", "Snapshot"));
            lstIcone.Add(new ClsIconaStarlight(enumIconeStarlight.CodiceUtente, "Utente_64.png", "Codice utente"));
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
                // The enum value itself goes in Tag, and BtIcon_Click turns it back with
                // Convert.ToInt32.
                b.Tag = icona.icona;

                img.Width = 48;
                img.Height = 48;
                img.Stretch = Stretch.UniformToFill;
                // Each file is looked up under /Img/IconeStarlight5/ by the name given in
                // LoadIcons.
                img.Source = ClsApplication.LoadImageFromPath("/Img/IconeStarlight5/" + icona.ImgPath);

                lb.Content = icona.Descrizione;
                lb.BorderBrush = null;
                // Copying the button background keeps the label from showing a different colour.
                lb.Background = b.Background;

                pnl.Orientation = Orientation.Vertical;
                pnl.Children.Add(img);
                pnl.Children.Add(lb);

                b.Content = pnl;

                b.Click += BtIcon_Click;

                PnlIcone.Children.Add(b);
            }
            // ItemHeight is not set in the XAML, so it is NaN and the panel keeps an automatic
            // height inside the ScrollViewer.
            PnlIcone.Height = PnlIcone.ItemHeight;
        }

        private void BtIcon_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            Selezione = (enumIconeStarlight)Convert.ToInt32(b.Tag);

            DialogResult = true;
            Close();
        }
    }
}
