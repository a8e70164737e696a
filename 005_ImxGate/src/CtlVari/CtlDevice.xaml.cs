/*
 * A selectable card for one channel, built from the channel's zero-based index. It fills its
 * labels with the one-based channel number, the peripheral type and the trimmed channel name, all
 * read from the central programming data. A single click toggles a highlighted border and raises
 * CtlSelected, and a double click raises CtlProgramming, so the host reacts to both. Deseleziona
 * lets the host clear the highlight from outside.
 */
using HandyControl.Controls;
using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UsbPod;
using static UsbPod.ClsUsbPod;

namespace ImxGate.CtlVari
{
    /// <summary>
    /// Interaction logic for CtlDevice.xaml
    /// </summary>
    /// 
    public partial class CtlDevice : UserControl
    {
        // dati agg UI
        public int Indice = 0;
        public bool Selezionato = false;

        // gesture
        public event EventHandler CtlSelected;
        public event EventHandler CtlProgramming;

        /// <summary>
        /// ChIndex is zero-based and indexes PrgCanaleDispositivo and the channel names, so it must
        /// lie within those arrays.
        /// </summary>
        public CtlDevice(int ChIndex)        
        {
            InitializeComponent();

            // memorizzo l'indice dela card del device
            Indice = ChIndex;
        }

        /// <summary>
        /// Runs on load and, being public, can be called again to refresh the card; e.g. index 0 is
        /// shown as channel 1. A stored value with no named enumPeriferiche member is shown as its
        /// number.
        /// </summary>
        public void SetData()
        {
            // num terminal
            LbCanaleNumero.Content = Indice + 1;

            //aggiorno la periferica (wls, ric rf, terminale rf, ecc..)
            LbCanalePeriferica.Content = ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[Indice]).ToString();

            // aggiorno il nome
            TxtCanaleNome.Text = ClsApplication.GetChannelName(Indice).Trim();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetData();
        }

        public void Deseleziona()
        {
            Selezionato = false;
            Card.BorderBrush = (Brush)FindResource("BorderBrush");
            Card.BorderThickness = new System.Windows.Thickness(1);
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The second click of a double click has ClickCount 2, so only the first click toggles
            // the selection, and the double click then raises CtlProgramming without undoing it.
            if (e.ClickCount <= 1)
            {
                // gestisco la selezione
                Selezionato = !Selezionato;
                if (Selezionato)
                {
                    Card.BorderBrush = (Brush)FindResource("TitleBrush");
                    Card.BorderThickness = new System.Windows.Thickness(2);
                }
                else
                {
                    Card.BorderBrush = (Brush)FindResource("BorderBrush");
                    Card.BorderThickness = new System.Windows.Thickness(1);
                }

                // Raised without a null check, so a handler must be attached before the first
                // click.
                CtlSelected(this, EventArgs.Empty);
            }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CtlProgramming(this, EventArgs.Empty);
        }
    }
}
