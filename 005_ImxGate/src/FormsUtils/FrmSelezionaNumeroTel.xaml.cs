/*
 * Dialog that lists sixteen phone-number slots, each showing the name and number from
 * ClsApplication, and returns the chosen slot index through Value once the caller has checked
 * DialogResult.
 */
namespace ImxGate.FormsUtils
{
    public partial class FrmSelezionaNumeroTel
    {
        bool FormLoaded = false;
        public int Value
        {
            get
            {
                // With no selection, Value returns 0, which cannot be told apart from choosing the
                // first slot.
                if (comboBox.SelectedIndex == -1) return 0;
                return comboBox.SelectedIndex;
            }
        }
        public FrmSelezionaNumeroTel()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            comboBox.Items.Clear();
            // Each item's position equals the slot index passed to both lookups, which is what
            // Value relies on.
            for (int qa = 0; qa < 16; qa++)
            {
                System.Windows.Controls.ComboBoxItem q = new();
                q.Content = new System.Windows.Controls.Label() { Content = ImxGate.Cls.ClsApplication.GetNomeNumeroTelefonico(qa) + ": " + ImxGate.Cls.ClsApplication.GetNumeroTelefonico(qa) };
                comboBox.Items.Add(q);
            }
            comboBox.SelectedIndex = 0;
            FormLoaded = true;
        }

        private void BtConferma_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
