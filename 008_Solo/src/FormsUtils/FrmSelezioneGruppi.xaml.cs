/*
 * Shows one checkbox per group with its programmed name, ticked from the mask given to the
 * constructor. Salva rebuilds the mask from the boxes for the caller to read through Gruppi, while
 * Annulla leaves the mask as given.
 */
using Solo.Cls;
using System.Windows;
using System.Windows.Controls;

namespace Solo.FormsUtils
{
    /// <summary>
    /// Picks groups 1 to 8 (bits 0 to 7), each shown with its programmed name.
    /// </summary>
    public partial class FrmSelezioneGruppi : Window
    {
        private byte _gruppi;
        /// <summary>
        /// The mask passed to the constructor, unless Salva rebuilt it.
        /// </summary>
        public byte Gruppi
        {
            get { return _gruppi; }
        }

        public FrmSelezioneGruppi(byte Groups)
        {
            InitializeComponent();
            _gruppi = Groups;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 8; i++)
            {
                // NUL padding is removed before trimming, so an unnamed third group shows as "3 -
                // ".
                string nome = (i + 1) + " - " + ClsApplication.GetGroupName(i).Replace("\0", "").Trim();
                PnlChk.Children.Add(new CheckBox() { Content = nome, Margin = new Thickness(3), IsChecked = (_gruppi & (1 << i)) != 0 });
            }
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Starting from zero clears every unticked group; box i sets bit i, so groups 1 and 3
            // ticked give 0x05.
            _gruppi = 0;
            for (int i = 0; i < 8; i++)
                if (((CheckBox)PnlChk.Children[i]).IsChecked == true)
                    _gruppi |= (byte)(1 << i);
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
