/*
 * Dialog that edits only the Wlink system ID, either picked from the same 26 predefined codes as
 * the connection settings or typed as a number. On load the combo is filled, then SetData selects
 * the code that matches ClsApplication.TipoConnessione.IdSistemaWlink, or shows the stored number
 * as text. Confirming writes the ID to TipoConnessione and to Centrale.head.RadioId and closes
 * with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Solo.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmImpostazioniUSBPod.xaml
    /// </summary>
    public partial class FrmImpostazioniUSBPod : Window
    {
        bool FormLoaded = false;

        public FrmImpostazioniUSBPod()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            comboBox.Items.Clear();
            // Item i shows the letter and decimal code at i, so the selected index picks
            // WlinkCodes[i] on confirm.
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem Item = new ComboBoxItem();
                Item.Content = new Label() { Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]) };
                comboBox.Items.Add(Item);
            }

            SetData();
            FormLoaded = true;
        }
        /// <summary>
        /// Must stay parallel to WlinkLetter; one combo index selects from both.
        /// </summary>
        private ushort[] WlinkCodes = new ushort[26] { 0x1A8B, 0x5C9A, 0x2C4E, 0xDB19, 0x6CE7, 0x27BE, 0x7C9D, 0x642C, 0x4BE3, 0x5DA1, 0x6B4D, 0x9CA1, 0x7DCF, 0x6EAC, 0x92CE, 0xB3E8, 0xC9EA, 0x2DBA, 0xCE5B, 0x85EF, 0x6DEA, 0xA8B6, 0xB2C3, 0xC4D7, 0xD8B1, 0x5DA8 };
        private string[] WlinkLetter = new string[26] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };

        /// <summary>
        /// The first matching code is selected; an ID not in the table leaves no selection and puts
        /// the number in the combo text so it can be confirmed again as a typed value.
        /// </summary>
        private void SetData()
        {
            int index = -1;
            for (int index_code = 0; index_code < WlinkCodes.Length; index_code++)
            {
                if (WlinkCodes[index_code] ==  ClsApplication.TipoConnessione.IdSistemaWlink)
                {
                    index = index_code;
                    break;
                }
            }

            if (index != -1)
            {
                comboBox.SelectedIndex = index;
            }
            else
            {
                comboBox.SelectedIndex = -1;
                comboBox.Text = Convert.ToString(ClsApplication.TipoConnessione.IdSistemaWlink);
            }
        }

        private void BtConferma_Click(object sender, RoutedEventArgs e)
        {
            bool OK = false;

            
            if (comboBox.SelectedIndex == -1)
            {
                // Typed IDs must be 1000–65535 here, narrower than the 0–65535 allowed in the
                // connection settings; 999, for example, is rejected. Predefined entries are not
                // range-checked.
                if (ClsApplication.CheckValueLimits(comboBox.Text, 1000, 65535))
                {
                    ClsApplication.TipoConnessione.IdSistemaWlink = Convert.ToUInt16(comboBox.Text);
                    OK = true;
                }
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                }
            }
            else
            {
                ClsApplication.TipoConnessione.IdSistemaWlink = WlinkCodes[comboBox.SelectedIndex];
                OK = true;
            }

            // OK is false only after a rejected typed value, so the dialog stays open for
            // correction.
            if (OK)
            {
                ClsApplication.Centrale.head.RadioId = ClsApplication.TipoConnessione.IdSistemaWlink;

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
