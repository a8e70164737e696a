/*
 * A dialog for choosing one wired line or one channel by index. The constructor flag picks which
 * list Window_Loaded fills from ClsApplication. Value gives the chosen index after Conferma or
 * Annulla has set DialogResult and closed the window.
 */
using ImxGate.Cls;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate.FormsUtils
{
    public partial class FrmSelezionaLineaCanale : Window
    {
        private bool FormLoaded;

        private bool _Linee;
        public FrmSelezionaLineaCanale(bool Linee = false)
        {
            InitializeComponent();

            _Linee = Linee;
        }
        public int Value
        {
            // Item i holds the name of line or channel i, so the selected index is the line or
            // channel index itself; no selection (-1) reads as 0.
            get { return comboBox.SelectedIndex == -1 ? 0 : comboBox.SelectedIndex; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            comboBox.Items.Clear();
            if (_Linee)
            {
                for (int i = 0; i < ClsApplication.Centrale.MaxLineeFilari; i++)
                {
                    // The Label is created only to read back the name it was given, so each item's
                    // Content is the name object from GetLineaName.
                    var item = new System.Windows.Controls.ComboBoxItem()
                    {
                        Content = new Label() { Content = ClsApplication.GetLineaName(i) }.Content
                    }; comboBox.Items.Add(item);
                }
            }
            else
            {
                for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
                {
                    var item = new System.Windows.Controls.ComboBoxItem()
                    {
                        Content = new Label() { Content = ClsApplication.GetChannelName(i) }.Content
                    }; comboBox.Items.Add(item);
                }
            }

            // Preselects the first entry, so confirming without a choice returns 0.
            comboBox.SelectedIndex = 0;
            FormLoaded = true;
        }

        private void BtConferma_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
