using ImxGate.Cls;
using ImxGate.FormsUtils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina Radio: tempi e supervisione delle sirene WLINK e uscite degli eventi radio.
    /// Il codice impianto WLINK si imposta nella pagina Generale.
    /// </summary>
    public partial class CtlPrgWlink : UserControl
    {
        public CtlPrgWlink()
        {
            InitializeComponent();
        }

        private void CtlPrgWlink_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ReloadData();
        }

        private void CtlPrgWlink_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }

        public void ReloadData()
        {
            ChkSupervisioneSirene.IsChecked = (ClsApplication.Centrale.prog.PrgWlinkFlags & 0x0004) != 0;
            TxtTempoAllarmeSirena.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgRadioTempoAllarmeSirene);
            TxtTimeoutSupervisione.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgRadioSupervisioneSirena);
            TxtUsciteSupervisione.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgRadioUscitaSupervisioni);
            TxtUscitePanico.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgRadioUscitaPanico);
            TxtUsciteStato.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgRadioUscitaVariazioneStato);
            TxtUsciteTamper.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgRadioUscitaTamperPeriferiche);
            TxtUsciteMask.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgRadioUscitaMascheramento);
        }

        public bool DatiCorretti()
        {
            if (ClsApplication.CheckValueLimits(TxtTempoAllarmeSirena.Text, 0, 65535))
                ClsApplication.Centrale.prog.PrgRadioTempoAllarmeSirene = Convert.ToUInt16(TxtTempoAllarmeSirena.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo allarme sirena non valido [0 - 65535]", false);
                return false;
            }
            if (ClsApplication.CheckValueLimits(TxtTimeoutSupervisione.Text, 0, 255))
                ClsApplication.Centrale.prog.PrgRadioSupervisioneSirena = Convert.ToByte(TxtTimeoutSupervisione.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo supervisione sirena non valido [0 - 255]", false);
                return false;
            }
            // Solo il bit 0x0004 appartiene a questa pagina; gli altri bit restano come sono.
            if (ChkSupervisioneSirene.IsChecked == true)
                ClsApplication.Centrale.prog.PrgWlinkFlags |= 0x0004;
            else
                ClsApplication.Centrale.prog.PrgWlinkFlags &= 0xFFFB;
            return true;
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }

        private void TxtUscite_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var prog = ClsApplication.Centrale.prog;
            byte valore = sender == TxtUsciteSupervisione ? prog.PrgRadioUscitaSupervisioni
                        : sender == TxtUscitePanico ? prog.PrgRadioUscitaPanico
                        : sender == TxtUsciteStato ? prog.PrgRadioUscitaVariazioneStato
                        : sender == TxtUsciteTamper ? prog.PrgRadioUscitaTamperPeriferiche
                        : prog.PrgRadioUscitaMascheramento;
            FrmSelezioneUscite frm = new FrmSelezioneUscite(valore);
            frm.ShowDialog();
            if (frm.DialogResult != true)
                return;
            if (sender == TxtUsciteSupervisione) prog.PrgRadioUscitaSupervisioni = frm.Output;
            else if (sender == TxtUscitePanico) prog.PrgRadioUscitaPanico = frm.Output;
            else if (sender == TxtUsciteStato) prog.PrgRadioUscitaVariazioneStato = frm.Output;
            else if (sender == TxtUsciteTamper) prog.PrgRadioUscitaTamperPeriferiche = frm.Output;
            else prog.PrgRadioUscitaMascheramento = frm.Output;
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
        }
    }
}
