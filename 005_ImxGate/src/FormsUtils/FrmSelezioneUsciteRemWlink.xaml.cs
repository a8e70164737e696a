/*
 * Edits a 16-bit output mask with one check box per bit, where bit n belongs to ChkOut(n+1). The
 * constructor stores the starting mask and Window_Loaded turns each bit into a check state before
 * SetForm labels the boxes. On save the mask is rebuilt from the check boxes, exposed through
 * Output, and the dialog closes with DialogResult true. On cancel the mask is left as passed in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ImxGate.Cls;

namespace ImxGate.FormsUtils
{
    public partial class FrmSelezioneUsciteRemWlink : Window
    {
        /// <summary>
        /// Mask shared by load and save, so it holds the input value until BtSalva_Click overwrites
        /// it.
        /// </summary>
        private UInt16 _out = 0;

        /// <summary>
        /// Read by the caller after the dialog closes; if the dialog was cancelled it still equals
        /// the constructor argument.
        /// </summary>
        public UInt16 Output { get { return _out; } }

        public FrmSelezioneUsciteRemWlink(UInt16 Outputs)
        {
            InitializeComponent();
            _out = Outputs;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each box tests its own bit, so a mask of 0x0005 checks ChkOut1 and ChkOut3 only.
            ChkOut1.IsChecked = ((_out & 0x01) != 0);
            ChkOut2.IsChecked = ((_out & 0x02) != 0);
            ChkOut3.IsChecked = ((_out & 0x04) != 0);
            ChkOut4.IsChecked = ((_out & 0x08) != 0);
            ChkOut5.IsChecked = ((_out & 0x10) != 0);
            ChkOut6.IsChecked = ((_out & 0x20) != 0);
            ChkOut7.IsChecked = ((_out & 0x40) != 0);
            ChkOut8.IsChecked = ((_out & 0x80) != 0);
            ChkOut9.IsChecked = ((_out & 0x100) != 0);
            ChkOut10.IsChecked = ((_out & 0x200) != 0);
            ChkOut11.IsChecked = ((_out & 0x400) != 0);
            ChkOut12.IsChecked = ((_out & 0x800) != 0);
            ChkOut13.IsChecked = ((_out & 0x1000) != 0);
            ChkOut14.IsChecked = ((_out & 0x2000) != 0);
            ChkOut15.IsChecked = ((_out & 0x4000) != 0);
            ChkOut16.IsChecked = ((_out & 0x8000) != 0);
            // Runs after the check states are set and changes only the box labels, not their
            // state.
            SetForm();

        }

        private void SetForm()
        {
            var serial = ClsApplication.Centrale.head.IdDispositivo;

            // Label indexes are zero-based and one lower than the box number, so ChkOut1 is
            // labelled with index 0.
            ChkOut1.Content = ClsApplication.GetRemOutputString(0);
            ChkOut2.Content = ClsApplication.GetRemOutputString(1);
            ChkOut3.Content = ClsApplication.GetRemOutputString(2);
            ChkOut4.Content = ClsApplication.GetRemOutputString(3);
            ChkOut5.Content = ClsApplication.GetRemOutputString(4);
            ChkOut6.Content = ClsApplication.GetRemOutputString(5);
            ChkOut7.Content = ClsApplication.GetRemOutputString(6);
            ChkOut8.Content = ClsApplication.GetRemOutputString(7);
            ChkOut9.Content = ClsApplication.GetRemOutputString(8);
            ChkOut10.Content = ClsApplication.GetRemOutputString(9);
            ChkOut11.Content = ClsApplication.GetRemOutputString(10);
            ChkOut12.Content = ClsApplication.GetRemOutputString(11);
            ChkOut13.Content = ClsApplication.GetRemOutputString(12);
            ChkOut14.Content = ClsApplication.GetRemOutputString(13);
            ChkOut15.Content = ClsApplication.GetRemOutputString(14);
            ChkOut16.Content = ClsApplication.GetRemOutputString(15);

        }


        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Starting from 0 clears the bits of unchecked boxes instead of keeping old ones; for
            // example, with only boxes 1 and 16 checked the result is 0x8001.
            _out = 0;
            // Comparing with true treats an indeterminate (null) state as unchecked.
            if (ChkOut1.IsChecked == true)
            { _out |= 0x01; }
            if (ChkOut2.IsChecked == true)
            { _out |= 0x02; }
            if (ChkOut3.IsChecked == true)
            { _out |= 0x04; }
            if (ChkOut4.IsChecked == true)
            { _out |= 0x08; }
            if (ChkOut5.IsChecked == true)
            { _out |= 0x10; }
            if (ChkOut6.IsChecked == true)
            { _out |= 0x20; }
            if (ChkOut7.IsChecked == true)
            { _out |= 0x40; }
            if (ChkOut8.IsChecked == true)
            { _out |= 0x80; }
            if (ChkOut9.IsChecked == true)
            { _out |= 0x100; }
            if (ChkOut10.IsChecked == true)
            { _out |= 0x200; }
            if (ChkOut11.IsChecked == true)
            { _out |= 0x400; }
            if (ChkOut12.IsChecked == true)
            { _out |= 0x800; }
            if (ChkOut13.IsChecked == true)
            { _out |= 0x1000; }
            if (ChkOut14.IsChecked == true)
            { _out |= 0x2000; }
            if (ChkOut15.IsChecked == true)
            { _out |= 0x4000; }
            if (ChkOut16.IsChecked == true)
            { _out |= 0x8000; }
            // Tells the caller to read Output; the rebuilt mask is already in _out at this point.
            DialogResult = true;
            Close();
        }
        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            // _out is not touched here, so Output returns the mask given to the constructor.
            DialogResult = false;
            Close();
        }
    }
}
