using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina Alimentazioni. L'immagine di programmazione non ha campi di alimentazione: la pagina
    /// mostra la data di installazione della batteria letta dalla centrale (temp.BatteryDate*).
    /// </summary>
    public partial class CtlPrgAlimentazioni : UserControl
    {
        public CtlPrgAlimentazioni()
        {
            InitializeComponent();
        }

        private void CtlPrgAlimentazioni_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.BatteryDateEvent += Centrale_BatteryDateEvent;
            ReloadData();
        }

        private void CtlPrgAlimentazioni_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.BatteryDateEvent -= Centrale_BatteryDateEvent;
        }

        public void ReloadData()
        {
            // Month 0 means the panel has not sent the date.
            if (ClsApplication.Centrale.temp.BatteryDateMonth == 0)
                LbDataBatteria.Content = "-";
            else
                LbDataBatteria.Content = ClsApplication.Centrale.temp.BatteryDateMonth.ToString().PadLeft(2, '0') + " / " + ClsApplication.Centrale.temp.BatteryDateYear;
        }

        public bool DatiCorretti()
        {
            return true;
        }

        private void Centrale_BatteryDateEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }
    }
}
