/*
 * Dialog that asks for a user code and accepts it only when it is 4 to 8 characters long; the
 * Confirm button and the Enter key run the same check, and after a true DialogResult the caller
 * reads the code from CodiceUtente.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ImxGate.Cls;

namespace ImxGate
{
    /// <summary>
    /// Logica di interazione per FrmRichiestaCodiceImpianto.xaml
    /// </summary>
    public partial class FrmRichiestaCodiceImpianto : Window
    {
        /// <summary>
        /// Stays null until a valid code is confirmed, so CodiceUtente is null if the dialog is
        /// closed any other way.
        /// </summary>
        private string _codice;

        public string CodiceUtente { get { return _codice; } }

        public FrmRichiestaCodiceImpianto()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TxtPsw.Focusable = true;
            TxtPsw.Focus();
        }


        private void BtConferma_Click(object sender, RoutedEventArgs e)
        {
            ValidaCampi();
        }
        
        private void TxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ValidaCampi();
            }
        }

        private void ValidaCampi()
        {
            
            // Only the length is checked and any characters pass: "1234" is accepted, while "123"
            // or "123456789" shows the error and leaves the dialog open.
            if (TxtPsw.Text.Length >= 4 && TxtPsw.Text.Length <= 8)
            {
                _codice = TxtPsw.Text;
                DialogResult = true;
                Close();
            }
            else 
            {
                MessageBox.Show("Codice utente non valido!");
            }
        }
    }
}
