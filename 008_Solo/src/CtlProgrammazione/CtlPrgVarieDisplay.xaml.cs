using Solo.Cls;
using System.Windows;
using System.Windows.Controls;
using static Solo.FormsUtils.ClsCampi;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// Display and loudspeaker page: contrast, the three volumes, alarm time and options.
    /// </summary>
    public partial class CtlPrgVarieDisplay : UserControl
    {
        private Campo[] Campi;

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
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadData();
        }

        public void ReloadData()
        {
            Mostra(Campi);
        }

        public bool DatiCorretti()
        {
            return Salva(Campi);
        }
    }
}
