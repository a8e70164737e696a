/*
 * Dialog that edits one system timer event, the slot chosen by the index passed to the
 * constructor, in ClsApplication.Centrale.prog. LoadData runs when the window loads. It decodes
 * the stored minute-of-week value into a day, hour and minute, and reads that slot's group mask
 * and on/off flag into the controls. On save, DatiCorretti validates the fields, re-encodes them
 * and writes all three arrays back before the window closes with DialogResult true. The formLoaded
 * flag stops the combo box handler from acting while LoadData fills the controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ImxGate.Cls;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmEventoTimer.xaml
    /// </summary>
    public partial class FrmEventoTimer : Window
    {
        /// <summary>
        /// Index of the event slot, used with the same index in all three program arrays.
        /// </summary>
        int evt;
        bool formLoaded =false;
        /// <summary>
        /// Working copy of the group mask; the selection dialog changes it, and it is written back
        /// only by DatiCorretti.
        /// </summary>
        byte gruppiTimer;

        public FrmEventoTimer(int EvtIndex)
        {
            InitializeComponent();
            evt = EvtIndex;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
            formLoaded = true;
        }

        private void LoadData()
        {
            byte Giorno = 0;
            byte Ora = 0;
            byte Minuti = 0;

            //converto le impostazioni dell'evento
            UInt16 evtTmr = ClsApplication.Centrale.prog.PrgEventoTimerSistema[evt];
            // 0xFFFF marks a disabled event; any other value is day*1440 + hour*60 + minute, e.g.
            // 3000 gives day 2 (remainder 120), hour 2, minute 0.
            if (evtTmr != 0xFFFF)
            {
                Giorno = (byte)(evtTmr / 1440);    //divido per il num di minuti di un giorno
                evtTmr = (UInt16)(evtTmr % 1440);

                Ora = (byte)(evtTmr / 60);      //divido per 60 minuti
                Minuti = (byte)(evtTmr % 60);
                EnableForm(true);
            }
            else
            {
                // Index 7 is the combo box entry for a disabled event, the same range that
                // comboBox_SelectionChanged treats as disabled.
                Giorno = 7;     //evento disabilitato
                Ora = 0;
                Minuti = 0;
                EnableForm(false);
            }

            // Setting SelectedIndex here raises SelectionChanged, but formLoaded is still false,
            // so the enabled state comes from the EnableForm calls above.
            comboBox.SelectedIndex = Giorno;
            TxtOre.Text = Ora.ToString().PadLeft(2, '0');
            TxtMin.Text = Minuti.ToString().PadLeft(2, '0');

            gruppiTimer = ClsApplication.Centrale.prog.PrgGruppiTimerSistema[evt];
            TxtGruppi.Text = ClsApplication.GetGruppiString(gruppiTimer, false);

            if (ClsApplication.Centrale.prog.PrgTimerOnOff[evt] == 0)
                RbSpegnimento.IsChecked = true;
            else
                RbAccensione.IsChecked = true;
        }

        /// <summary>
        /// The combo box is left enabled so the user can switch a disabled event back on.
        /// </summary>
        private void EnableForm(bool value)
        {
            TxtOre.IsEnabled = value;   
            TxtMin.IsEnabled = value;
            TxtGruppi.IsEnabled = value;
            RbAccensione.IsEnabled = value;
            RbSpegnimento.IsEnabled = value;
        }


        /// <summary>
        /// Public and with side effects: on success it writes straight into the shared program
        /// arrays, so the data is committed even before the dialog closes.
        /// </summary>
        public bool DatiCorretti()
        {
            if (!ClsApplication.CheckValueLimits(TxtOre.Text, 0, 23))
            {
                ClsApplication.ShowMessage("Orario non valido", false);
                return false;
            }

            if (!ClsApplication.CheckValueLimits(TxtMin.Text, 0, 59))
            {
                ClsApplication.ShowMessage("Orario non valido", false);
                return false;
            }

            //composizione dati
            UInt16 evtTmr = 0;
            // Day indexes 0 to 6 encode a time; the largest value, 6*1440 + 23*60 + 59 = 10079,
            // fits in UInt16. Any other index, including -1, stores 0xFFFF.
            if (comboBox.SelectedIndex >=0 && comboBox.SelectedIndex <= 6)
            {
                UInt16 h = Convert.ToUInt16(TxtOre.Text);
                UInt16 m = Convert.ToUInt16(TxtMin.Text);

                //i valori sono già limitati
                evtTmr = (UInt16)(comboBox.SelectedIndex * 1440);
                evtTmr += (UInt16)(h * 60);
                evtTmr += m;
            }
            else //evento disabilitato
                evtTmr = 0xFFFF;

            ClsApplication.Centrale.prog.PrgEventoTimerSistema[evt] = evtTmr;
            ClsApplication.Centrale.prog.PrgGruppiTimerSistema[evt] = gruppiTimer;

            if (RbAccensione.IsChecked == true)
                ClsApplication.Centrale.prog.PrgTimerOnOff[evt] = 1;
            else      
                ClsApplication.Centrale.prog.PrgTimerOnOff[evt] = 0;


            return true;
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti())
                return; //errore

            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The read-only group text box works as a button; the mask changes only if the
            // selection dialog is confirmed.
            FormsUtils.FrmSelezioneGruppi gr = new FormsUtils.FrmSelezioneGruppi(gruppiTimer);
            gr.ShowDialog();
            if (gr.DialogResult == true)
            {
                gruppiTimer = gr.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(gr.Gruppi, false);
            }
        }


        //Modifica evento per abilitazione/disabilitazione form dati
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the call raised while LoadData sets SelectedIndex.
            if (!formLoaded) return;
            int sel = comboBox.SelectedIndex;

            if (sel == -1 || sel >= 7)
                EnableForm(false);
            else
                EnableForm(true);
        }
    }
}
