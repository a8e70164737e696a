/*
 * Edits the display and loudspeaker settings. Six numeric fields go through a Campo array, and
 * fifteen combos created in code choose an icon for each display key. ReloadData fills both from
 * the programming; DatiCorretti saves the fields and then, only if they all pass, the icon
 * selections.
 */
using iMX.Constants;
using Solo.Cls;
using System;
using System.Windows;
using System.Windows.Controls;
using static Solo.FormsUtils.ClsCampi;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// Display and loudspeaker page: contrast, the three volumes, alarm time and options,
    /// the icons of the display keys.
    /// </summary>
    public partial class CtlPrgVarieDisplay : UserControl
    {
        /// <summary>
        /// Numeric settings only; the key icons are handled separately through TastiIcona.
        /// </summary>
        private Campo[] Campi;
        /// <summary>
        /// One combo for each of the 15 display keys (PrgTastiIcona), listing the icon codes.
        /// </summary>
        private ComboBox[] TastiIcona = new ComboBox[15];

        public CtlPrgVarieDisplay()
        {
            InitializeComponent();
            Campi = new Campo[]
            {
                new Campo(TxtContrasto, "Contrasto", 0, 255, () => ClsApplication.Centrale.prog.PrgDisplayContrasto, v => ClsApplication.Centrale.prog.PrgDisplayContrasto = (byte)v),
                new Campo(TxtVolumeSirena, "Volume sirena", 0, 255, () => ClsApplication.Centrale.prog.PrgAltoparlanteVolumeSirena, v => ClsApplication.Centrale.prog.PrgAltoparlanteVolumeSirena = (byte)v),
                new Campo(TxtVolumeAnnunci, "Volume annunci", 0, 255, () => ClsApplication.Centrale.prog.PrgAltoparlanteVolumeAnnunci, v => ClsApplication.Centrale.prog.PrgAltoparlanteVolumeAnnunci = (byte)v),
                new Campo(TxtVolumeCortesia, "Volume cortesia", 0, 255, () => ClsApplication.Centrale.prog.PrgAltoparlanteVolumeCortesia, v => ClsApplication.Centrale.prog.PrgAltoparlanteVolumeCortesia = (byte)v),
                new Campo(TxtTempoAllarme, "Tempo allarme", 0, 65535, () => ClsApplication.Centrale.prog.PrgAltoparlanteTempoAllarme, v => ClsApplication.Centrale.prog.PrgAltoparlanteTempoAllarme = (ushort)v),
                new Campo(TxtAltoparlanteFlags, "Opzioni altoparlante", 0, 65535, () => ClsApplication.Centrale.prog.PrgAltoparlanteFlags, v => ClsApplication.Centrale.prog.PrgAltoparlanteFlags = (ushort)v),
            };
            // Each combo lists the EnumIcoDisplay names in Enum.GetNames order, and the stored
            // byte is used directly as the position in that list.
            for (int i = 0; i < TastiIcona.Length; i++)
            {
                // Combos are added to PnlTastiIcona in key order, so the first combo on screen is
                // key index 0.
                TastiIcona[i] = new ComboBox() { Margin = new Thickness(3), ItemsSource = Enum.GetNames(typeof(EnumIcoDisplay)) };
                PnlTastiIcona.Children.Add(TastiIcona[i]);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadData();
        }

        public void ReloadData()
        {
            // Mostra writes each field's current programming value into its box as text.
            Mostra(Campi);
            // A code past the icon list shows no selection and is kept when saving.
            for (int i = 0; i < TastiIcona.Length; i++)
                TastiIcona[i].SelectedIndex = ClsApplication.Centrale.prog.PrgTastiIcona[i] < TastiIcona[i].Items.Count ? ClsApplication.Centrale.prog.PrgTastiIcona[i] : -1;
        }

        public bool DatiCorretti()
        {
            // A rejected numeric field returns before any icon is written, so nothing changes.
            if (!Salva(Campi))
                return false;
            for (int i = 0; i < TastiIcona.Length; i++)
                if (TastiIcona[i].SelectedIndex >= 0)
                    ClsApplication.Centrale.prog.PrgTastiIcona[i] = (byte)TastiIcona[i].SelectedIndex;
            return true;
        }
    }
}
