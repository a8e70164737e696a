/*
 * Edits one Wlink siren slot of the programming: its name, Wlink ID, repeater path and device
 * type, all held in arrays indexed by the number passed to the constructor. Loading fills the
 * fields and maps the stored type to a combo position. Saving checks the ID and path ranges,
 * writes each value back and maps the combo position back to a type. The two switches must stay
 * mirror images so that a saved type reloads into the same combo position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ImxGate.Cls;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmProgrammaSirenaWlink.xaml
    /// </summary>
    public partial class FrmProgrammaSirenaWlink : Window
    {
        /// <summary>
        /// Slot index into the PrgWlinkSirene arrays and the siren-name storage.
        /// </summary>
        private int o;
        private bool formLoaded = false;
        public FrmProgrammaSirenaWlink(int Index)
        {
            InitializeComponent();

            o = Index;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Surrounding spaces are trimmed and NUL characters removed from the stored name
            // before it is shown.
            TxtNome.Text = ImxGate.Cls.ClsApplication.GetWlinkSirenName(o).Trim().Replace("\0","");
            TxtId.Text = Convert.ToString(ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[o]);
            TxtPercorso.Text = Convert.ToString(ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSirenePaths[o]);

            // Combo positions 1 to 4 are the four Wlink siren types; any other stored value,
            // including an unregistered slot, shows as position 0.
            switch ((ImxGate.Cls.ClsApplication.enumPeriferiche)ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSireneTipo[o])
            {
                case ClsApplication.enumPeriferiche.EVO_WLINK:
                    this.ComboTipo.SelectedIndex = 1;
                    break;

                case ClsApplication.enumPeriferiche.FLY_WLINK:
                    this.ComboTipo.SelectedIndex = 2;
                    break;

                case ClsApplication.enumPeriferiche.VOX_WLINK:
                    this.ComboTipo.SelectedIndex = 3;
                    break;

                case ClsApplication.enumPeriferiche.BEEP_WLINK:
                    this.ComboTipo.SelectedIndex = 4;
                    break;

                default:
                    this.ComboTipo.SelectedIndex = 0;
                    break;
            }

            formLoaded = true;
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
			///////////////////////////////////////
			/// salvataggi su centrale
			///////////////////////////////////////
			
			string nomeSirena = ClsApplication.AdjustStringLength(TxtNome.Text, 24, true);
			// The name is written first, so it is kept even when the ID or path check below
			// rejects the input and returns.
			ImxGate.Cls.ClsApplication.SetWlinkSirenName(o, nomeSirena);

			// IDs run from 0x200 to 0xFFFF, that is 512 to 65535, within the UInt16 conversion. On
			// failure the ID box gets focus and nothing after this point is saved.
			if (!ImxGate.Cls.ClsApplication.CheckValueLimits(TxtId.Text, 0x200, 0xFFFF)) { ImxGate.Cls.ClsApplication.ShowMessage("Id Wlink non valido [512 - 65535]", true); TxtId.Focus(); return; } else { ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[o] = Convert.ToUInt16(TxtId.Text); }

			// The path accepts 0 to 16 and is stored as a byte; if this check fails, the ID has
			// already been stored.
			if (!ImxGate.Cls.ClsApplication.CheckValueLimits(TxtPercorso.Text, 0, 16)) { ImxGate.Cls.ClsApplication.ShowMessage("Percorso di inoltro non valido [0 - 16]", true); TxtPercorso.Focus(); return; } else { ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSirenePaths[o] = Convert.ToByte(TxtPercorso.Text); }

            // Position 0, or any unexpected position, stores NON_REGISTRATO. For example, a slot
            // loaded with an unknown type shows position 0 and is saved back as NON_REGISTRATO.
            switch (this.ComboTipo.SelectedIndex)
            {
                case 1:
                    ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSireneTipo[o] = (int)ClsApplication.enumPeriferiche.EVO_WLINK;
                    break;

                case 2:
                    ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSireneTipo[o] = (int)ClsApplication.enumPeriferiche.FLY_WLINK;
                    break;

                case 3:
                    ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSireneTipo[o] = (int)ClsApplication.enumPeriferiche.VOX_WLINK;
                    break;

                case 4:
                    ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSireneTipo[o] = (int)ClsApplication.enumPeriferiche.BEEP_WLINK;
                    break;

                default:
                    ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSireneTipo[o] = (int) ClsApplication.enumPeriferiche.NON_REGISTRATO;
                    break;
            }
            
            // Reached only when both range checks have passed.
            this.DialogResult = true;
            this.Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            // Cancel stores nothing itself; values already written by an earlier save attempt that
            // stopped at a range check stay in the programming.
            this.DialogResult = false;
            this.Close();
        }
    }
}
