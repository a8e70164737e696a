/*
 * Modal colour chooser built on a HandyControl ColorPicker: the constructor stores the starting
 * colour, Loaded pushes it into the picker, and Confirmed or Canceled closes the window with
 * DialogResult true or false. Callers read Colore afterwards, and after a cancel it still holds
 * the starting colour.
 */
using HandyControl.Data;
using System;
using System.Windows;
using System.Windows.Media;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmColore.xaml
    /// </summary>
    public partial class FrmColore : Window
    {
        private Color valore;
        public Color Colore
        {
            get
            {
                return valore;
            }

            set
            {
                valore = value;
            }
        }

        public FrmColore(Color currentColor)
        {
            InitializeComponent();
            valore = currentColor;
        }

        private void ColorPicker_Confirmed(object sender, HandyControl.Data.FunctionEventArgs<System.Windows.Media.Color> e)
        {
            // Takes the colour from the picker's SelectedBrush rather than from the event
            // arguments.
            valore = ColorPicker.SelectedBrush.Color;
            this.DialogResult = true;
            this.Close();
        }

        private void ColorPicker_Canceled(object sender, EventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ColorPicker.SelectedBrush = new SolidColorBrush(valore);
        }
    }
}
