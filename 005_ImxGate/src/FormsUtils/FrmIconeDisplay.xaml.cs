/*
 * Dialog that lets the user pick one EnumIcoDisplay value. Each button is defined in XAML, and its
 * Tag holds the numeric enum value. A click stores that value and closes the window with
 * DialogResult true. Callers read IconaSelezionata afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using iMX.Constants;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmIconeDisplay.xaml
    /// </summary>
    public partial class FrmIconeDisplay : Window
    {
        EnumIcoDisplay[] allowedIcons;
        EnumIcoDisplay Selezione;

        public FrmIconeDisplay()
        {
            InitializeComponent();
        }

        public EnumIcoDisplay IconaSelezionata
        {
            get { return Selezione; }
        }

        private void BtIcon_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            // Convert.ToInt32 accepts the Tag whether it holds a number or its text.
            Selezione = (EnumIcoDisplay)Convert.ToInt32(b.Tag);

            DialogResult = true;
            Close();
        }
    }
}
