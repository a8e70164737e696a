/*
 * Edits the power section of the shared programming in ClsApplication.Centrale.prog: the
 * mains-loss delay and three output sets. ReloadData copies prog into the text boxes on load and
 * on each ProgrammingRequestEvent. That event is handled only between Loaded and Unloaded.
 * DatiCorretti parses the delay back into prog and returns false on an invalid value. Output sets
 * do not go through it; they are stored as soon as they are picked.
 */
using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina Alimentazioni: ritardo della segnalazione di assenza rete e uscite attivate da
    /// assenza rete, batteria insufficiente e batterie delle periferiche.
    /// </summary>
    public partial class CtlPrgAlimentazioni : UserControl
    {
        public CtlPrgAlimentazioni()
        {
            InitializeComponent();
        }

        private void CtlPrgAlimentazioni_Loaded(object sender, RoutedEventArgs e)
        {
            // Attached before the first reload, so no event raised after that reload is missed.
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ReloadData();
        }

        private void CtlPrgAlimentazioni_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }

        public void ReloadData()
        {
            TxtRitardoAssenzaRete.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgRitardoAssenzaRete);
            TxtUsciteAssenzaRete.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteAssenzaRete);
            TxtUsciteInsufBatteria.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteInsufBatteria);
            TxtUsciteBatteriePeriferiche.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteBatteriePeriferiche);
        }

        public bool DatiCorretti()
        {
            // The limits equal the ushort range of PrgRitardoAssenzaRete, and prog changes only
            // when the check passes.
            if (ClsApplication.CheckValueLimits(TxtRitardoAssenzaRete.Text, 0, 65535))
                ClsApplication.Centrale.prog.PrgRitardoAssenzaRete = Convert.ToUInt16(TxtRitardoAssenzaRete.Text);
            else
            {
                ClsApplication.ShowMessage("Ritardo assenza rete non valido [0 - 65535]", false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Le uscite si scelgono solo con FrmSelezioneUscite, che le scrive subito nella
        /// programmazione, come nella pagina Comunicatore.
        /// </summary>
        private void TxtUscite_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any sender other than the first two boxes falls to the last branch. The field is
            // passed by ref so the choice is stored straight into prog.
            if (sender == TxtUsciteAssenzaRete)
                ClsApplication.SelezionaUscite(TxtUsciteAssenzaRete, ref ClsApplication.Centrale.prog.PrgUsciteAssenzaRete);
            else if (sender == TxtUsciteInsufBatteria)
                ClsApplication.SelezionaUscite(TxtUsciteInsufBatteria, ref ClsApplication.Centrale.prog.PrgUsciteInsufBatteria);
            else
                ClsApplication.SelezionaUscite(TxtUsciteBatteriePeriferiche, ref ClsApplication.Centrale.prog.PrgUsciteBatteriePeriferiche);
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // Invoke runs the reload on the UI thread that owns the text boxes and blocks the
            // raising thread until the reload ends.
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }
    }
}
