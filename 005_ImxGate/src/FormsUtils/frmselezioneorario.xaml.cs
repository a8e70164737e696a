/*
 * Edits a time of day held as minutes after midnight through an hour combo and a minute combo. The
 * constructor takes the current value, and Window_Loaded fills the combos and selects the matching
 * hour and minute. Save writes the chosen time back, while reset stores 0xFFFF instead. The caller
 * reads Orario after a true DialogResult.
 */
using System;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmSelezioneOrario.xaml
    /// </summary>
    public partial class FrmSelezioneOrario
    {
        public ushort Orario { get { return _orario; } }

        private ushort _orario = 0xFFFF;
        public FrmSelezioneOrario(ushort value)
        {
            InitializeComponent();
            _orario = value;
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SetCombo();

            // For example, 570 gives hh 9 and mm 30, which select the items "09" and "30".
            int hh = _orario / 60;
            int mm = _orario % 60;


            // Only 0 to 1439 is a valid time; any larger value, 0xFFFF included, shows as 00:00.
            if(_orario < 1440)
            {
                ComboOra.SelectedIndex = hh;
                ComboMinuti.SelectedIndex = mm;
            }
            else
            {
                ComboOra.SelectedIndex = 0;
                ComboMinuti.SelectedIndex = 0;
            }


        }

        private void SetCombo()
        {
            // Items are added in numeric order, so each SelectedIndex equals the hour or minute it
            // shows; the leading zero only affects display.
            for (int ii = 0; ii < 24; ii++)
            {
                var i = Convert.ToString(ii);
                if (ii < 10)
                {
                    i = "0" + i;
                }
                ComboOra.Items.Add(i);
            }
            for (int ii = 0; ii < 60; ii++)
            {
                var i = Convert.ToString(ii);

                if (ii < 10)
                {
                    i = "0" + i;
                }
                ComboMinuti.Items.Add(i);

            }
        }


        private void BtSalva_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int Ora = ComboOra.SelectedIndex;
            int Minuti = ComboMinuti.SelectedIndex;

            // The largest possible result, 23 * 60 + 59 = 1439, fits easily in a ushort.
            _orario = (ushort) (Ora * 60 + Minuti);

            this.DialogResult = true;
            this.Close();
        }

        private void BtAnnulla_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void BtReset_CLick(object sender, System.Windows.RoutedEventArgs e)
        {
            _orario = 0xFFFF;
            this.DialogResult = true;
            this.Close();
        }
    }
}
