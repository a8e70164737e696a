/*
 * Binds six power-supply settings of ClsApplication.Centrale.prog to text boxes through a Campo
 * array built once in the constructor. Each Campo pairs a box with a getter and a setter lambda on
 * prog. Mostra reads the values into the boxes, and DatiCorretti hands the boxes to Salva and
 * returns its result. ReloadData runs on Loaded and is public, so it can refresh the boxes again
 * after prog changes.
 */
using Solo.Cls;
using Solo.FormsUtils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Solo.FormsUtils.ClsCampi;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// Power supply page: battery threshold, mains-failure delay and the outputs of the power
    /// faults.
    /// </summary>
    public partial class CtlPrgAlimentazioni : UserControl
    {
        private Campo[] Campi;

        public CtlPrgAlimentazioni()
        {
            InitializeComponent();
            // The bounds match the type each setter casts to: 255 for the byte fields and 65535
            // for the mains-failure delay, which is a ushort. The three output fields use the
            // shorter constructor, which takes no label or bounds.
            Campi = new Campo[]
            {
                new Campo(TxtBatteryVoltage, "Soglia batteria", 0, 255, () => ClsApplication.Centrale.prog.PrgBatteryVoltage, v => ClsApplication.Centrale.prog.PrgBatteryVoltage = (byte)v),
                new Campo(TxtPowerSupplyFlags, "Opzioni alimentazione", 0, 255, () => ClsApplication.Centrale.prog.PrgPowerSupplyFlags, v => ClsApplication.Centrale.prog.PrgPowerSupplyFlags = (byte)v),
                new Campo(TxtRitardoAssenzaRete, "Ritardo assenza rete", 0, 65535, () => ClsApplication.Centrale.prog.PrgRitardoAssenzaRete, v => ClsApplication.Centrale.prog.PrgRitardoAssenzaRete = (ushort)v),
                new Campo(TxtUsciteAssenzaRete, () => ClsApplication.Centrale.prog.PrgUsciteAssenzaRete, v => ClsApplication.Centrale.prog.PrgUsciteAssenzaRete = (byte)v),
                new Campo(TxtUsciteInsufBatteria, () => ClsApplication.Centrale.prog.PrgUsciteInsufBatteria, v => ClsApplication.Centrale.prog.PrgUsciteInsufBatteria = (byte)v),
                new Campo(TxtUsciteBatteriePeriferiche, () => ClsApplication.Centrale.prog.PrgUsciteBatteriePeriferiche, v => ClsApplication.Centrale.prog.PrgUsciteBatteriePeriferiche = (byte)v),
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

        private void TxtMaschera_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SelezionaMaschera(sender);
        }
    }
}
