using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina Varie: scadenza della manutenzione (PrgServiceTimeout), da cui il test principale
    /// sottrae il contatore della centrale per mostrare i giorni rimasti.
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
            TxtServiceTimeout.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgServiceTimeout);
        }

        public bool DatiCorretti()
        {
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
    }
}
