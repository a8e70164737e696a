/*
 * Dialog that edits one string: the caller passes the initial text and, after DialogResult true,
 * reads the edited text back from Value.
 */
using System.Windows;

namespace ImxGate.FormsUtils
{
    /// <summary>
    ///     Interaction logic for FrmInputString.xaml
    /// </summary>
    public partial class FrmInputString : Window
    {
        public string Value { get; set; }
        public FrmInputString(string value)
        {
            InitializeComponent();
            Value = value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // NUL characters become spaces and the ends are trimmed, so a value made only of NULs
            // shows as empty.
            TxtValue.Text = Value.Replace('\0', ' ').Trim();
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only input is refused and the dialog stays open; accepted text
            // is stored untrimmed, and on cancel Value keeps the text passed in.
            if (TxtValue.Text.Trim().Length == 0)
            {
                return;
            }
            Value = TxtValue.Text;
            this.DialogResult = true;
            this.Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
