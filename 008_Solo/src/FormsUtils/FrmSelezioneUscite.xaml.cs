using Solo.Cls;
using System.Windows;
using System.Windows.Controls;

namespace Solo.FormsUtils
{
    /// <summary>
    /// Picks the outputs of one mask: bit 0 internal siren, bit 1 radio sirens, bits 2 to 7
    /// outputs 1 to 6 (the order GetUsciteString shows).
    /// </summary>
    public partial class FrmSelezioneUscite : Window
    {
        private byte _out;
        /// <summary>
        /// The mask passed to the constructor, unless Salva rebuilt it.
        /// </summary>
        public byte Output
        {
            get { return _out; }
        }

        public FrmSelezioneUscite(byte Outputs)
        {
            InitializeComponent();
            _out = Outputs;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 8; i++)
            {
                string nome = i == 0 ? "Interno" : i == 1 ? "Radio" : ClsApplication.GetOutputName(i - 2);
                PnlChk.Children.Add(new CheckBox() { Content = nome, Margin = new Thickness(3), IsChecked = (_out & (1 << i)) != 0 });
            }
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            _out = 0;
            for (int i = 0; i < 8; i++)
                if (((CheckBox)PnlChk.Children[i]).IsChecked == true)
                    _out |= (byte)(1 << i);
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
