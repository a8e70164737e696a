using ImxGate.Cls;
using ImxGate.FormsUtils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina Varie: tentativi di codice, uscite di errore codice e tamper centrale, scadenza
    /// della manutenzione (letta dal test principale come PrgServiceTimeout).
    /// </summary>
    public partial class CtlPrgVarie : UserControl
    {
        public CtlPrgVarie()
        {
            InitializeComponent();
        }

        private void CtlPrgVarie_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ReloadData();
        }

        private void CtlPrgVarie_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }

        public void ReloadData()
        {
            TxtProveCodice.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgProveCodicePermesse);
            TxtUsciteErroriCodice.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteErroriCodice);
            TxtUsciteTamperCentrale.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteTamperCentrale);
            TxtServiceTimeout.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgServiceTimeout);
        }

        public bool DatiCorretti()
        {
            if (ClsApplication.CheckValueLimits(TxtProveCodice.Text, 0, 255))
                ClsApplication.Centrale.prog.PrgProveCodicePermesse = Convert.ToByte(TxtProveCodice.Text);
            else
            {
                ClsApplication.ShowMessage("Tentativi codice non validi [0 - 255]", false);
                return false;
            }
            if (ClsApplication.CheckValueLimits(TxtServiceTimeout.Text, 0, 65535))
                ClsApplication.Centrale.prog.PrgServiceTimeout = Convert.ToUInt16(TxtServiceTimeout.Text);
            else
            {
                ClsApplication.ShowMessage("Scadenza manutenzione non valida [0 - 65535]", false);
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
            FrmSelezioneUscite frm = new FrmSelezioneUscite(sender == TxtUsciteErroriCodice ? prog.PrgUsciteErroriCodice : prog.PrgUsciteTamperCentrale);
            frm.ShowDialog();
            if (frm.DialogResult != true)
                return;
            if (sender == TxtUsciteErroriCodice) prog.PrgUsciteErroriCodice = frm.Output;
            else prog.PrgUsciteTamperCentrale = frm.Output;
            ((TextBox)sender).Text = ClsApplication.GetUsciteString(frm.Output);
        }
    }
}
