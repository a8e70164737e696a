using Solo.Cls;
using System;
using System.Windows;
using static iMX.Utils;

namespace Solo.FormsUtils
{
    /// <summary>
    /// Edits one Wlink siren slot: model, radio id and repeater path.
    /// </summary>
    public partial class FrmProgrammaSirenaWlink : Window
    {
        private int o;
        /// <summary>
        /// Combo positions follow the markup order; 0 is "Nessuna" (type 0).
        /// </summary>
        private static readonly byte[] Tipi = { 0, (byte)enumPeriferiche.EVO_WLINK, (byte)enumPeriferiche.FLY_WLINK, (byte)enumPeriferiche.VOX_WLINK, (byte)enumPeriferiche.BEEP_WLINK };

        public FrmProgrammaSirenaWlink(int index)
        {
            InitializeComponent();
            o = index;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TxtId.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[o]);
            TxtPercorso.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgWlinkSirenePaths[o]);
            // A stored type outside the list shows as Nessuna.
            ComboTipo.SelectedIndex = Math.Max(0, Array.IndexOf(Tipi, ClsApplication.Centrale.prog.PrgWlinkSireneTipo[o]));
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Both values are checked before anything is written.
            if (!ClsApplication.CheckValueLimits(TxtId.Text, 0x200, 0xFFFF)) { ClsApplication.ShowMessage("Id Wlink non valido [512 - 65535]", true); TxtId.Focus(); return; }
            if (!ClsApplication.CheckValueLimits(TxtPercorso.Text, 0, 16)) { ClsApplication.ShowMessage("Percorso di inoltro non valido [0 - 16]", true); TxtPercorso.Focus(); return; }

            ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[o] = Convert.ToUInt16(TxtId.Text);
            ClsApplication.Centrale.prog.PrgWlinkSirenePaths[o] = Convert.ToByte(TxtPercorso.Text);
            ClsApplication.Centrale.prog.PrgWlinkSireneTipo[o] = Tipi[Math.Max(0, ComboTipo.SelectedIndex)];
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
