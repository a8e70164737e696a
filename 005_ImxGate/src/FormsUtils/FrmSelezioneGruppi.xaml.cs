/*
 * Shows a dialog that edits an eight-bit group mask through eight checkboxes, one per group. The
 * caller passes the current mask to the constructor. Window_Loaded labels each checkbox with its
 * group name and ticks it from the matching bit. The save handler rebuilds the mask and closes
 * with DialogResult true, and the caller then reads the result from Gruppi.
 */
namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmSelezioneGruppi.xaml
    /// </summary>
    public partial class FrmSelezioneGruppi
    {
        /// <summary>
        /// Bit n (0x01 &lt;&lt; n) belongs to checkbox ChkG(n+1) and to group name index n; for
        /// example 0x05 ticks ChkG1 and ChkG3 and leaves the rest clear.
        /// </summary>
        private byte _gruppi;

        public byte Gruppi { get { return _gruppi; } }

        public FrmSelezioneGruppi(byte Groups)
        {
            InitializeComponent();
            _gruppi = Groups;
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ChkG1.Content = Cls.ClsApplication.GetGroupName(0);
            ChkG2.Content = Cls.ClsApplication.GetGroupName(1);
            ChkG3.Content = Cls.ClsApplication.GetGroupName(2);
            ChkG4.Content = Cls.ClsApplication.GetGroupName(3);
            ChkG5.Content = Cls.ClsApplication.GetGroupName(4);
            ChkG6.Content = Cls.ClsApplication.GetGroupName(5);
            ChkG7.Content = Cls.ClsApplication.GetGroupName(6);
            ChkG8.Content = Cls.ClsApplication.GetGroupName(7);


            ChkG1.IsChecked = (_gruppi & 0x01) != 0;
            ChkG2.IsChecked = (_gruppi & 0x02) != 0;
            ChkG3.IsChecked = (_gruppi & 0x04) != 0;
            ChkG4.IsChecked = (_gruppi & 0x08) != 0;
            ChkG5.IsChecked = (_gruppi & 0x10) != 0;
            ChkG6.IsChecked = (_gruppi & 0x20) != 0;
            ChkG7.IsChecked = (_gruppi & 0x40) != 0;
            ChkG8.IsChecked = (_gruppi & 0x80) != 0;
        }

        private void BtSalva_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Starting from zero means only boxes ticked now end up set. IsChecked is a nullable
            // bool, so only an explicit true counts.
            _gruppi = 0;
            if (ChkG1.IsChecked == true) _gruppi |= 0x01;
            if (ChkG2.IsChecked == true) _gruppi |= 0x02;
            if (ChkG3.IsChecked == true) _gruppi |= 0x04;
            if (ChkG4.IsChecked == true) _gruppi |= 0x08;
            if (ChkG5.IsChecked == true) _gruppi |= 0x10;
            if (ChkG6.IsChecked == true) _gruppi |= 0x20;
            if (ChkG7.IsChecked == true) _gruppi |= 0x40;
            if (ChkG8.IsChecked == true) _gruppi |= 0x80;


            this.DialogResult = true;
            this.Close();
        }

        private void BtAnnulla_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cancel leaves _gruppi as it was passed to the constructor, so Gruppi still returns
            // the original mask.
            this.DialogResult = false;
            this.Close();
        }
    }
}
