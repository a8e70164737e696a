/*
 * Shows a topmost window with a title and an optional description, and its close button only hides
 * the window, so the same instance can be shown again and its text changed through the two
 * write-only properties.
 */
using System.Windows;
using System.Windows.Controls;



using HandyControl.Data;

namespace TorvaVo
{
    /// <summary>
    /// Logica di interazione per FrmProgressMessage.xaml
    /// </summary>
    public partial class FrmProgressMessage : Window
    {
        public FrmProgressMessage(string titolo = "", string descrizione = "")
        {
            InitializeComponent();
            Titolo = titolo;
            Descrizione = descrizione;
            this.Topmost = true;
        }

        public string Titolo
        {
            set { LbTitolo.Content = value; }
        }

        public string Descrizione
        {
            set
            {
                LbDescrizione.Content = value;
                // An empty string hides the label but keeps its layout space, because Hidden is
                // used rather than Collapsed; a null value is not equal to "", so it leaves the
                // label visible.
                if (value == "")
                    LbDescrizione.Visibility = Visibility.Hidden;
                else LbDescrizione.Visibility = Visibility.Visible;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }
}
