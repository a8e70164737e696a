/*
 * Lets the user pick the connection type (radio link or cloud) and edit the user code, the Wlink
 * system ID and the cloud UID and password, all held in the shared ClsApplication.TipoConnessione.
 * On load the radio buttons are set from the stored type, the ID combo is filled, fields are
 * enabled to match the type, and the stored values are copied into the controls. FormLoaded is set
 * only after that, so the Checked handlers can then refresh the enabled fields. Confirming copies
 * the values back, pushes type, ID and password into Centrale.head, saves the user code to
 * settings and closes with DialogResult true; cancelling closes with false.
 */
using HandyControl.Tools.Extension;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static Solo.Cls.ClsApplication;
using Solo.Cls;
using System.Text;

namespace Solo.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmImpostazioniConnessione.xaml
    /// </summary>
    public partial class FrmImpostazioniConnessione : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded finishes, so Checked events raised while the window
        /// loads, or while Window_Loaded sets IsChecked, do not call SetForm early.
        /// </summary>
        bool FormLoaded = false;
        System.Windows.Style LbProxyBaseStyle = null;

        /// <summary>
        /// Used only to persist the last user code when the dialog is confirmed.
        /// </summary>
        Solo.Properties.Settings set = new Solo.Properties.Settings();

        private uint CODE_PROXY_MASK = 0xe0000000;

        public FrmImpostazioniConnessione()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the stored type matches neither button, neither is checked, and confirming then
            // leaves the type as it was.
            RbRadioWlink.IsChecked = (TipoConnessione.TipoConnessione == EnumTipoConnessione.RADIO_WLINK);
            RbZENLELIXCloud.IsChecked = (TipoConnessione.TipoConnessione == EnumTipoConnessione.ZENLELIX_CLOUD);
            
            // The combo must be filled before SetData, because SetData selects an item by index.
            Loadcombo();
            SetForm();
            SetData();

            FormLoaded = true;
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }
        private void Loadcombo()
        {
            ComboIdWlink.IsEnabled = (RbRadioWlink.IsChecked == true);

            ComboIdWlink.Items.Clear();
            // Item i shows WlinkLetter[i] followed by the decimal value of WlinkCodes[i], so a
            // combo index maps straight back to WlinkCodes on confirm.
            for(int i=0;i<WlinkCodes.Length;i++)
            {
                ComboBoxItem Item = new ComboBoxItem();
                Item.Content = new Label() { Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]) };
                ComboIdWlink.Items.Add(Item);
            }
        }
        private void SetForm()
        {
            ComboIdWlink.IsEnabled = (RbRadioWlink.IsChecked == true);
            TxtUID.IsEnabled = (RbZENLELIXCloud.IsChecked == true);
            TxtPassword.IsEnabled = (RbZENLELIXCloud.IsChecked == true);
        }
        /// <summary>
        /// Kept parallel to WlinkLetter: both arrays must have the same length and order, since one
        /// combo index selects from both.
        /// </summary>
        private ushort[] WlinkCodes = new ushort[26] { 0x1A8B, 0x5C9A, 0x2C4E, 0xDB19, 0x6CE7, 0x27BE, 0x7C9D, 0x642C, 0x4BE3, 0x5DA1, 0x6B4D, 0x9CA1, 0x7DCF, 0x6EAC, 0x92CE, 0xB3E8, 0xC9EA, 0x2DBA, 0xCE5B, 0x85EF, 0x6DEA, 0xA8B6, 0xB2C3, 0xC4D7, 0xD8B1, 0x5DA8 };
        private string[] WlinkLetter = new string[26] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        /// <summary>
        /// The first code equal to Value is selected; an ID not in the table clears the selection
        /// and writes the number into the combo's editable text, which BtConferma_Click then
        /// parses.
        /// </summary>
        private void SetComboWlinkId(ushort Value)
        {
            int index = -1;
            for (int index_code = 0; index_code < WlinkCodes.Length; index_code++)
            {
                if (WlinkCodes[index_code] == Value)
                {
                    index = index_code;
                    break;
                }
            }

            if (index != -1)
            {
                ComboIdWlink.SelectedIndex = index;
            }
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }
        private void SetData()
        {

            TxtCodiceUtente.Password = TipoConnessione.CodiceUtente;
            SetComboWlinkId(TipoConnessione.IdSistemaWlink);

            TxtUID.Text = TipoConnessione.UID;
            // Any null characters are stripped before the password is shown.
            TxtPassword.Text = TipoConnessione.UIDPassword.Replace("\0", "");
        }

        private void BtConferma_Click(object sender, RoutedEventArgs e)
        {
            
            // With neither button checked, the stored type is not changed.
            if (RbRadioWlink.IsChecked == true)
            {
                TipoConnessione.TipoConnessione = EnumTipoConnessione.RADIO_WLINK;
            }
            if (RbZENLELIXCloud.IsChecked == true)
            {
                TipoConnessione.TipoConnessione = EnumTipoConnessione.ZENLELIX_CLOUD;
            }

            TipoConnessione.CodiceUtente = TxtCodiceUtente.Password;
            TipoConnessione.UID = TxtUID.Text;
            TipoConnessione.UIDPassword = TxtPassword.Text;
           
            // No selection means a typed ID, which must pass CheckValueLimits for 0–65535 before
            // Convert.ToUInt16. On failure a message is shown and the dialog stays open, though
            // type, user code, UID and password have already been written to TipoConnessione
            // above.
            if (ComboIdWlink.SelectedIndex == -1)
            {
                if (ClsApplication.CheckValueLimits(ComboIdWlink.Text, 0, 65535))
                {
                    TipoConnessione.IdSistemaWlink = Convert.ToUInt16(ComboIdWlink.Text);
                }
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [0 - 65535]", false);
                    return;
                }
            }
            else
            {
                TipoConnessione.IdSistemaWlink = WlinkCodes[ComboIdWlink.SelectedIndex];
            }

            Centrale.head.ConnectionType = (byte)TipoConnessione.TipoConnessione;
            Centrale.head.RadioId = TipoConnessione.IdSistemaWlink;
            // The password goes through AdjustStringLength with length 26 and is then turned into
            // ASCII bytes for the header.
            Centrale.head.CheckPassword = Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(TxtPassword.Text, 26, true));

            // Only the user code goes to application settings; everything else lives in
            // TipoConnessione and Centrale.head.
            set.LastCode = TxtCodiceUtente.Password;
            set.Save();

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Each of the Checked handlers has the same body: once the form is loaded, re-run SetForm
        /// so the enabled fields follow the selected type.
        /// </summary>
        private void RbWired_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded) return;
            SetForm();
        }

        private void RbRadioWlink_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded) return;
            SetForm();
        }

        private void RbIP_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded) return;
            SetForm();
        }

        private void RbZENLELIXCloud_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded) return;
            SetForm();
        }

        /// <summary>
        /// Cancelling writes nothing back to TipoConnessione or Centrale.head.
        /// </summary>
        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
