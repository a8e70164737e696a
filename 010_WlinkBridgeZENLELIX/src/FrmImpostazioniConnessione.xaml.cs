/*
 * Code-behind for a dialog that picks the Wlink system ID, either from a fixed table of lettered
 * codes or as free text in the combo box. On load it fills the combo, then selects the entry
 * matching TipoConnessione.IdSistemaWlink, or writes the number as text when it is not in the
 * table. On confirm it takes the table code or the validated typed value, copies it into
 * Centrale.head.RadioId and saves the settings before closing with DialogResult true. Cancel
 * closes with false and changes nothing.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using TorvaVo;
using WlinkBridgeZENLELIX.Cls;
using static WlinkBridgeZENLELIX.Cls.ClsApplication;
using WlinkBridgeZENLELIX.Properties;

namespace WlinkBridgeZENLELIX
{
    public partial class FrmImpostazioniConnessione
    {
        bool FormLoaded = false;
        Settings set = new Settings();
        uint CODE_PROXY_MASK = 0xE0000000;

        /// <summary>
        /// Parallel to WlinkCodes: entry i's letter labels WlinkCodes[i], so the two arrays must
        /// keep the same length and order.
        /// </summary>
        private readonly string[] WlinkLetter = new string[] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        private readonly ushort[] WlinkCodes = new ushort[] { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

        Style? LbProxyBaseStyle;
        public FrmImpostazioniConnessione()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The combo must be filled before SetData, because SetComboWlinkId selects by item index.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Loadcombo();
            SetForm();
            SetData();
            FormLoaded = true;
        }

        /// <summary>
        /// Builds one item per code, shown as letter plus number, e.g. index 0 becomes "A - 6795";
        /// the item's position equals the code's index in WlinkCodes.
        /// </summary>
        private void Loadcombo()
        {
            ComboIdWlink.IsEnabled = true;
            ComboIdWlink.Items.Clear();
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem c = new();
                Label lab = new()
                {
                    Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i])
                };
                c.Content = lab.Content;
                ComboIdWlink.Items.Add(c);
            }
        }
        private void SetForm()
        {
            ComboIdWlink.IsEnabled = true;
        }
        /// <summary>
        /// Linear search for the first table entry equal to Value; on a match the combo selects
        /// that index, otherwise it clears the selection and shows the raw number as text, e.g.
        /// 1234 appears as "1234".
        /// </summary>
        private void SetComboWlinkId(ushort Value)
        {
            int index = -1;
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                if (WlinkCodes[i] == Value)
                {
                    index = i;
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
            SetComboWlinkId(TipoConnessione.IdSistemaWlink);
        }

        /// <summary>
        /// SelectedIndex -1 means the user typed a value rather than choosing a table entry.
        /// </summary>
        private void BtConferma_Click(object sender, RoutedEventArgs e)
        {
            if (ComboIdWlink.SelectedIndex == -1)
            {
                if (CheckValueLimits(ComboIdWlink.Text, 0, 65535))
                {
                    // Parsing happens only after CheckValueLimits accepts the text for 0..65535;
                    // the connection type is set to RADIO_WLINK only on this typed-value path.
                    TipoConnessione.IdSistemaWlink = ushort.Parse(ComboIdWlink.Text, CultureInfo.InvariantCulture);
                    TipoConnessione.TipoConnessione = EnumTipoConnessione.RADIO_WLINK;
                }
                else
                {
                    // Returning here leaves IdSistemaWlink, RadioId and the settings untouched and
                    // the dialog open.
                    ShowMessage("ID Wlink non valido [0 - 65535]", false);
                    return;
                }
            }
            else
            {
                TipoConnessione.IdSistemaWlink = WlinkCodes[ComboIdWlink.SelectedIndex];
            }
            // Runs for both branches, so the header radio ID always matches the ID just chosen
            // before the settings are saved.
            Centrale.head.RadioId = TipoConnessione.IdSistemaWlink;
            set.Save();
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
