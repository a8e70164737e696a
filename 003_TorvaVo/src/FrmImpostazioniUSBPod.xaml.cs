/*
 * Lets the user pick or type a Wlink system ID and writes it to
 * ClsApplication.TipoConnessione.IdSistemaWlink. On load the combo box gets one entry per known
 * code. SetData then selects the entry that matches the stored ID, or clears the selection and
 * shows the raw number as text when none matches. Confirm stores either the selected table code or
 * the typed number, after a range check, and closes with DialogResult true; cancel closes with
 * false.
 */
using TorvaVo.Cls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TorvaVo
{
    /// <summary>
    ///     Interaction logic for FrmImpostazioniUSBPod.xaml
    /// </summary>
    public partial class FrmImpostazioniUSBPod : Window
    {
        private bool FormLoaded = false;

        /// <summary>
        /// Paired by index with WlinkCodes: combo item ii shows WlinkLetter[ii] followed by
        /// WlinkCodes[ii], so both arrays must keep the same length and order, since the loops are
        /// bounded by WlinkCodes.Length alone.
        /// </summary>
        private string[] WlinkLetter = new string[26] {
            "A - ",
            "B - ",
            "C - ",
            "D - ",
            "E - ",
            "F - ",
            "G - ",
            "H - ",
            "I - ",
            "J - ",
            "K - ",
            "L - ",
            "M - ",
            "N - ",
            "O - ",
            "P - ",
            "Q - ",
            "R - ",
            "S - ",
            "T - ",
            "U - ",
            "V - ",
            "W - ",
            "X - ",
            "Y - ",
            "Z - " };
        private ushort[] WlinkCodes = new ushort[] {
            6795,
            23706,
            11342,
            56089,
            27879,
            10174,
            31901,
            25644,
            19427,
            23969,
            27469,
            40097,
            32207,
            28332,
            37582,
            46056,
            51690,
            11706,
            52827,
            34287,
            28138,
            43190,
            45763,
            50391,
            55473,
            23976 };

        public FrmImpostazioniUSBPod()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Cleared first so the list holds exactly one item per code and combo indexes line up
            // with WlinkCodes indexes, which SetData and BtConferma_Click rely on.
            comboBox.Items.Clear();

            for (int ii = 0; ii < WlinkCodes.Length; ii++)
            {
                ComboBoxItem comboitem = new ComboBoxItem();
                comboitem.Content = new Label() { Content = WlinkLetter[ii] + Convert.ToString(WlinkCodes[ii]) };

                comboBox.Items.Add(comboitem);
            }

            // Runs after the items exist, because selecting an index needs the filled list.
            SetData();

            FormLoaded = true;
        }
        private void SetData()
        {
            int idx = -1;
            for (int ii = 0; ii < WlinkCodes.Length; ii++)
            {
                if (WlinkCodes[ii] == ClsApplication.TipoConnessione.IdSistemaWlink)
                {
                    idx = ii;
                    break;
                }
            }

            // For example, the third code in the table matches index 2 and selects that item,
            // while an ID not in the table, such as 5000, leaves nothing selected and puts "5000"
            // in the combo text.
            if (idx != -1)
            {
                comboBox.SelectedIndex = idx;
            }
            else
            {
                comboBox.SelectedIndex = -1;
                comboBox.Text = Convert.ToString(ClsApplication.TipoConnessione.IdSistemaWlink);
            }
        }

        private void BtConferma_Click(object sender, RoutedEventArgs e)
        {
            bool ok = false;
            // With no item selected the value comes from the typed text, which must pass
            // CheckValueLimits with 1000–65535 before Convert.ToUInt16 runs; a selected item maps
            // straight to its table code by index.
            if (comboBox.SelectedIndex == -1)
            {
                if (ClsApplication.CheckValueLimits(comboBox.Text, 1000, 65535))
                {
                    ClsApplication.TipoConnessione.IdSistemaWlink = Convert.ToUInt16(comboBox.Text);
                    ok = true;
                }
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                }
            }
            else
            {
                ClsApplication.TipoConnessione.IdSistemaWlink = WlinkCodes[comboBox.SelectedIndex];
                ok = true;
            }

            // When the typed value is rejected the dialog stays open so the user can correct it.
            if (ok)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
