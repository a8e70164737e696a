using ImxGate.Cls;
using ImxGate.FormsUtils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina Alimentazioni: ritardo dell'assenza rete e uscite dei guasti di alimentazione.
    /// </summary>
    public partial class CtlPrgAlimentazioni : UserControl
    {
        public CtlPrgAlimentazioni()
        {
            InitializeComponent();
        }

        private void CtlPrgAlimentazioni_Loaded(object sender, RoutedEventArgs e)
        {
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
            if (ClsApplication.CheckValueLimits(TxtRitardoAssenzaRete.Text, 0, 65535))
                ClsApplication.Centrale.prog.PrgRitardoAssenzaRete = Convert.ToUInt16(TxtRitardoAssenzaRete.Text);
            else
            {
                ClsApplication.ShowMessage("Ritardo assenza rete non valido [0 - 65535]", false);
                return false;
            }
            return true;
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }

        private void TxtUscite_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var prog = ClsApplication.Centrale.prog;
            byte valore = sender == TxtUsciteAssenzaRete ? prog.PrgUsciteAssenzaRete
                        : sender == TxtUsciteInsufBatteria ? prog.PrgUsciteInsufBatteria
                        : prog.PrgUsciteBatteriePeriferiche;
            FrmSelezioneUscite frm = new FrmSelezioneUscite(valore);
            frm.ShowDialog();
            if (frm.DialogResult != true)
                return;
            if (sender == TxtUsciteAssenzaRete) prog.PrgUsciteAssenzaRete = frm.Output;
            else if (sender == TxtUsciteInsufBatteria) prog.PrgUsciteInsufBatteria = frm.Output;
            else prog.PrgUsciteBatteriePeriferiche = frm.Output;
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
        }
    }
}
