/*
 * Shows and validates a fixed set of global options through one Campo array. ReloadData copies the
 * programming values into the boxes, and DatiCorretti checks every numeric box and writes all
 * fields only when each one passes. Boxes without a name hold masks of outputs or groups and
 * change only through the selection dialog opened by a click.
 */
using Solo.Cls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Solo.FormsUtils.ClsCampi;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// Various options: wrong-code attempts and outputs, panel tamper outputs, pilot and slave
    /// groups, alarm emulations.
    /// </summary>
    public partial class CtlPrgVarie : UserControl
    {
        /// <summary>
        /// Built once after InitializeComponent, because each Campo needs its box to exist; the
        /// getters and setters go to the programming each time they run.
        /// </summary>
        private Campo[] Campi;

        public CtlPrgVarie()
        {
            InitializeComponent();
            Campi = new Campo[]
            {
                new Campo(TxtProveCodicePermesse, "Tentativi codice", 0, 255, () => ClsApplication.Centrale.prog.PrgProveCodicePermesse, v => ClsApplication.Centrale.prog.PrgProveCodicePermesse = (byte)v),
                new Campo(TxtUsciteErroriCodice, () => ClsApplication.Centrale.prog.PrgUsciteErroriCodice, v => ClsApplication.Centrale.prog.PrgUsciteErroriCodice = (byte)v),
                new Campo(TxtUsciteTamperCentrale, () => ClsApplication.Centrale.prog.PrgUsciteTamperCentrale, v => ClsApplication.Centrale.prog.PrgUsciteTamperCentrale = (byte)v),
                new Campo(TxtVariFlags, "Opzioni varie", 0, 255, () => ClsApplication.Centrale.prog.PrgVariFlags, v => ClsApplication.Centrale.prog.PrgVariFlags = (byte)v),
                new Campo(TxtGruppiPilota1, () => ClsApplication.Centrale.prog.PrgGruppiPilota[0], v => ClsApplication.Centrale.prog.PrgGruppiPilota[0] = (byte)v),
                new Campo(TxtGruppiServi1, () => ClsApplication.Centrale.prog.PrgGruppiServi[0], v => ClsApplication.Centrale.prog.PrgGruppiServi[0] = (byte)v),
                new Campo(TxtGruppiPilota2, () => ClsApplication.Centrale.prog.PrgGruppiPilota[1], v => ClsApplication.Centrale.prog.PrgGruppiPilota[1] = (byte)v),
                new Campo(TxtGruppiServi2, () => ClsApplication.Centrale.prog.PrgGruppiServi[1], v => ClsApplication.Centrale.prog.PrgGruppiServi[1] = (byte)v),
                new Campo(TxtEmulazioneAllarmeGenerico, "Emulazione allarme generico", 0, 255, () => ClsApplication.Centrale.prog.PrgEmulazioneAllarmeGenerico, v => ClsApplication.Centrale.prog.PrgEmulazioneAllarmeGenerico = (byte)v),
                new Campo(TxtEmulazioneAllarmeIncendio, "Emulazione allarme incendio", 0, 255, () => ClsApplication.Centrale.prog.PrgEmulazioneAllarmeIncendio, v => ClsApplication.Centrale.prog.PrgEmulazioneAllarmeIncendio = (byte)v),
                new Campo(TxtEmulazioneAllarmeMedico, "Emulazione allarme medico", 0, 255, () => ClsApplication.Centrale.prog.PrgEmulazioneAllarmeMedico, v => ClsApplication.Centrale.prog.PrgEmulazioneAllarmeMedico = (byte)v),
                new Campo(TxtEmulazioneAllarmeAllagamento, "Emulazione allarme allagamento", 0, 255, () => ClsApplication.Centrale.prog.PrgEmulazioneAllarmeAllagamento, v => ClsApplication.Centrale.prog.PrgEmulazioneAllarmeAllagamento = (byte)v),
                new Campo(TxtEmulazioneAllarmeGas, "Emulazione allarme gas", 0, 255, () => ClsApplication.Centrale.prog.PrgEmulazioneAllarmeGas, v => ClsApplication.Centrale.prog.PrgEmulazioneAllarmeGas = (byte)v),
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

        /// <summary>
        /// Returns false, after the message shown by the first out-of-range field, with nothing
        /// written; for example, 256 in Tentativi codice stops the save.
        /// </summary>
        public bool DatiCorretti()
        {
            return Salva(Campi);
        }

        /// <summary>
        /// Wired to the mask boxes. PreviewMouseDown opens the selection dialog on the click, and a
        /// cancelled dialog keeps the old mask.
        /// </summary>
        private void TxtMaschera_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SelezionaMaschera(sender);
        }
    }
}
