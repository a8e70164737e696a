/*
 * Lets the user edit an 8-bit output mask through checkboxes and hands the result back through
 * Output. Bit 0x01 is the internal speaker, 0x02 radio, and 0x04 up to 0x80 are outputs 1 to 6.
 * Window_Loaded labels and checks the boxes from the mask passed to the constructor, then SetForm
 * disables what the current Centrale lacks; BtSalva_Click rebuilds the mask from the boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate.FormsUtils
{
    public partial class FrmSelezioneUscite : Window
    {

        /// <summary>
        /// Holds the incoming mask until Save overwrites it, so Cancel leaves Output equal to the
        /// constructor argument.
        /// </summary>
        private Byte _out;
        public Byte Output
        {
            get { return _out; }
        }

        public FrmSelezioneUscite(Byte Outputs)
        {
            InitializeComponent();
            _out = Outputs;        
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ChkOut1.Content = "SR/SRA - RS - " + ImxGate.Cls.ClsApplication.GetOutputName((byte)0);
            ChkOut2.Content = ImxGate.Cls.ClsApplication.GetOutputName((byte)1);
            ChkOut3.Content = ImxGate.Cls.ClsApplication.GetOutputName((byte)2);
            ChkOut4.Content = ImxGate.Cls.ClsApplication.GetOutputName((byte)3);
            ChkOut5.Content = ImxGate.Cls.ClsApplication.GetOutputName((byte)4);
            ChkOut6.Content = ImxGate.Cls.ClsApplication.GetOutputName((byte)5);

            // Each box reflects one bit, e.g. a mask of 0x05 checks ChkInternal and ChkOut1 only.
            ChkInternal.IsChecked = (_out & 0x01) == 0x01 ? true : false;
            ChkRadio.IsChecked = (_out & 0x02) == 0x02 ? true : false;
            ChkOut1.IsChecked = (_out & 0x04) == 0x04 ? true : false;
            ChkOut2.IsChecked = (_out & 0x08) == 0x08 ? true : false;
            ChkOut3.IsChecked = (_out & 0x10) == 0x10 ? true : false;
            ChkOut4.IsChecked = (_out & 0x20) == 0x20 ? true : false;
            ChkOut5.IsChecked = (_out & 0x40) == 0x40 ? true : false;
            ChkOut6.IsChecked = (_out & 0x80) == 0x80 ? true : false;

            // Runs after the boxes are checked so that unavailable outputs get cleared even if the
            // incoming mask had them set.
            SetForm();

        }

        private void SetForm()
        {
            
            Int32 DeviceId =  ImxGate.Cls.ClsApplication.Centrale.head.IdDispositivo;
            Int32 OutMax = ImxGate.Cls.ClsApplication.Centrale.MaxUscite;

            if(!ImxGate.Cls.ClsApplication.Centrale.HaAltoparlanteInterno)
            {
                ChkInternal.IsChecked = false;
                ChkInternal.IsEnabled = false;
            }

            // Only boxes with a numeric Tag above zero are checked against MaxUscite; with
            // MaxUscite 4, a box tagged 5 is disabled and unchecked, so its bit is dropped on
            // save.
            foreach (CheckBox chk in GridChk.Children)
            {
                Int32 Out = Convert.ToInt32(chk.Tag);
                if (Out > 0)
                {
                    if (Out <= OutMax)
                    {
                        chk.IsEnabled = true;
                    }
                    else
                    {
                        chk.IsEnabled = false;
                        chk.IsChecked = false;
                    }
                }
            }
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            
            // Starting from zero means any box left unchecked, or cleared by SetForm, clears its
            // bit.
            _out = 0x0;
            if (ChkInternal.IsChecked == true) _out |= 0x01;
            if (ChkRadio.IsChecked == true) _out |= 0x02;
            if (ChkOut1.IsChecked == true) _out |= 0x04;
            if (ChkOut2.IsChecked == true) _out |= 0x08;
            if (ChkOut3.IsChecked == true) _out |= 0x10;
            if (ChkOut4.IsChecked == true) _out |= 0x20;
            if (ChkOut5.IsChecked == true) _out |= 0x40;
            if (ChkOut6.IsChecked == true) _out |= 0x80;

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
