/*
 * Edits the Wlink radio settings of the panel programming held in
 * Cls.ClsApplication.Centrale.prog: the site code, the siren supervision flag, two siren timings
 * and five output selections. On load it fills the site-code combo box, copies the stored values
 * into the controls and then enables or disables fields to match. DatiCorretti validates the typed
 * values and writes them back. Output selections are written to the programming as soon as their
 * dialog is confirmed, without waiting for DatiCorretti. ReloadData repeats the load so the form
 * can be refreshed after the programming changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgWlink.xaml
    /// </summary>
    public partial class CtlPrgWlink : UserControl
    {
        Properties.Settings set;
        /// <summary>
        /// Paired by index with WlinkCodes, so both arrays must keep the same length (26) and
        /// order; entry i of the combo box shows WlinkLetter[i] followed by WlinkCodes[i].
        /// </summary>
        string[] WlinkLetter = { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        ushort[] WlinkCodes = { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

        public CtlPrgWlink()
        {
            set = new Properties.Settings();
            InitializeComponent();
        }

        /// <summary>
        /// SetComboBox must run before LoadDataFromProgramming, because the load selects a combo
        /// box item by index and would find no items otherwise.
        /// </summary>
        private void CtlPrgWlink_Loaded(object sender, RoutedEventArgs e)
        {
            SetComboBox();
            LoadDataFromProgramming();
            SetForm();
        }

        private void CtlPrgWlink1_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clears the items first, so calling it again rebuilds the list without duplicates; for
        /// example, index 1 shows "B - 23706".
        /// </summary>
        private void SetComboBox() {
            comboBox.Items.Clear();
            for (int i=0; i < WlinkCodes.Length; i++) {
                ComboBoxItem x = new ComboBoxItem();
                x.Content = new Label { Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]) };
                comboBox.Items.Add(x);
            }       
        }

        /// <summary>
        /// The supervision timeout can only be edited while siren supervision is checked; a null
        /// (indeterminate) check state counts as unchecked.
        /// </summary>
        private void SetForm()
        {
            TxtTimeoutSupervisione.IsEnabled = ChkSupervisioneSirene.IsChecked == true;
        }

        private void LoadDataFromProgramming() {
            try {
                int foundIndex = -1;

                // Looks for the stored site code in the fixed list; the first match wins, and
                // foundIndex stays -1 when the code is not listed.
                for (int i = 0; i < WlinkCodes.Length; i++) {
                    if (WlinkCodes[i] == Cls.ClsApplication.Centrale.prog.PrgWlinkSiteCode) {
                        foundIndex = i;
                        break;
                    }                       
                }

                // An unlisted code, such as 12345, leaves no item selected and is shown as text
                // instead; DatiCorretti then reads it back from comboBox.Text.
                if (foundIndex != -1) comboBox.SelectedIndex = foundIndex;
                else {
                    comboBox.SelectedIndex = -1;
                    comboBox.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgWlinkSiteCode);
                }
               
                // Only bit 0x0004 of the flags drives the checkbox; the other bits are not shown.
                ChkSupervisioneSirene.IsChecked = (Cls.ClsApplication.Centrale.prog.PrgWlinkFlags & (0x0004)) != 0;
                TxtTempoAllarmeSirena.Text = Convert.ToString(Cls.ClsApplication.Centrale.prog.PrgRadioTempoAllarmeSirene);
                TxtTimeoutSupervisione.Text = Convert.ToString( Cls.ClsApplication.Centrale.prog.PrgRadioSupervisioneSirena);

                //Uscite
                TxtUsciteSupervisione.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgRadioUscitaSupervisioni); ;
                TxtUscitePanico.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgRadioUscitaPanico);
                TxtUsciteStato.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgRadioUscitaVariazioneStato); ;
                TxtUsciteTamper.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgRadioUscitaTamperPeriferiche);
                TxtUsciteMask.Text = Cls.ClsApplication.GetUsciteString(Cls.ClsApplication.Centrale.prog.PrgRadioUscitaMascheramento);
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, so controls set before the failure keep
                // their new values while the rest keep their old ones.
                Cls.ClsApplication.SaveLogsFile("CtlPrgWlink", "LoadDataFromProgramming", "-", e.Message);
            }
        }

        public void ReloadData()
        {
            LoadDataFromProgramming();
            SetForm();
        }
        
        /// <summary>
        /// Checks run in order and stop at the first invalid field, after showing a message; values
        /// validated before that field have already been written to the programming.
        /// </summary>
        public bool DatiCorretti()
        {
            if (Cls.ClsApplication.CheckValueLimits(TxtTempoAllarmeSirena.Text, 0, 65535))
                Cls.ClsApplication.Centrale.prog.PrgRadioTempoAllarmeSirene = Convert.ToUInt16(TxtTempoAllarmeSirena.Text);
            else
            {
                Cls.ClsApplication.ShowMessage("Tempo allarme sirena non valido [0 - 65535]", false); 
                return false;
            }

            if (Cls.ClsApplication.CheckValueLimits(TxtTimeoutSupervisione.Text, 0, 255))
                Cls.ClsApplication.Centrale.prog.PrgRadioSupervisioneSirena = Convert.ToByte(TxtTimeoutSupervisione.Text);
            else
            {
                Cls.ClsApplication.ShowMessage("Tempo supervisione sirena non valido [0 - 255]", false);
                return false;
            }

            // With no list item selected, the typed text must fall within 1000 to 65535, so 999 is
            // rejected and 12345 is stored as is.
            if (comboBox.SelectedIndex == -1)
            {
                if (Cls.ClsApplication.CheckValueLimits(comboBox.Text, 1000, 65535))
                    Cls.ClsApplication.Centrale.prog.PrgWlinkSiteCode = Convert.ToUInt16(comboBox.Text);
                else
                {
                    Cls.ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
                Cls.ClsApplication.Centrale.prog.PrgWlinkSiteCode = WlinkCodes[comboBox.SelectedIndex];

            
            // The flags are rebuilt from zero, so only bit 0x0004 is ever written; any other bits
            // previously held in PrgWlinkFlags are cleared.
            ushort tmpFlags = 0;
            if (ChkSupervisioneSirene.IsChecked == true) tmpFlags |= 0x0004;

            
            Cls.ClsApplication.Centrale.prog.PrgWlinkFlags = tmpFlags;
            return true;
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // Invoke runs ReloadData on the UI thread and waits for it, because the controls can
            // only be touched from that thread.
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }

        private void ChkSupervisioneSirene_Checked(object sender, RoutedEventArgs e)
        {
            SetForm();
        }

        private void ChkSupervisioneSirene_Unchecked(object sender, RoutedEventArgs e)
        {
            SetForm();
        }

        private void TxtUsciteSupervisione_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The dialog opens with the current selection; the programming and the text box change
            // only when it returns DialogResult true, and cancelling leaves both as they were.
            FormsUtils.FrmSelezioneUscite Form = new FormsUtils.FrmSelezioneUscite(Cls.ClsApplication.Centrale.prog.PrgRadioUscitaSupervisioni);
            Form.ShowDialog();
            if (Form.DialogResult == true)
            {
                Cls.ClsApplication.Centrale.prog.PrgRadioUscitaSupervisioni = Form.Output;
                TxtUsciteSupervisione.Text = Cls.ClsApplication.GetUsciteString(Form.Output);
            }
        }

        private void TxtUscitePanico_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same pattern as the supervision outputs, applied to the panic outputs.
            FormsUtils.FrmSelezioneUscite Form = new FormsUtils.FrmSelezioneUscite(Cls.ClsApplication.Centrale.prog.PrgRadioUscitaPanico);
            Form.ShowDialog();
            if (Form.DialogResult == true)
            {
                Cls.ClsApplication.Centrale.prog.PrgRadioUscitaPanico = Form.Output;
                TxtUscitePanico.Text = Cls.ClsApplication.GetUsciteString(Form.Output);
            }
        }

        private void TxtUsciteStato_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same pattern, applied to the state-change outputs.
            FormsUtils.FrmSelezioneUscite Form = new FormsUtils.FrmSelezioneUscite(Cls.ClsApplication.Centrale.prog.PrgRadioUscitaVariazioneStato);
            Form.ShowDialog();
            if (Form.DialogResult == true)
            {
                Cls.ClsApplication.Centrale.prog.PrgRadioUscitaVariazioneStato = Form.Output;
                TxtUsciteStato.Text = Cls.ClsApplication.GetUsciteString(Form.Output);
            }
        }

        private void TxtUsciteTamper_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same pattern, applied to the peripheral tamper outputs.
            FormsUtils.FrmSelezioneUscite Form = new FormsUtils.FrmSelezioneUscite(Cls.ClsApplication.Centrale.prog.PrgRadioUscitaTamperPeriferiche);
            Form.ShowDialog();
            if (Form.DialogResult == true)
            {
                Cls.ClsApplication.Centrale.prog.PrgRadioUscitaTamperPeriferiche = Form.Output;
                TxtUsciteTamper.Text = Cls.ClsApplication.GetUsciteString(Form.Output);
            }
        }

        private void TxtUsciteMask_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same pattern, applied to the masking outputs.
            FormsUtils.FrmSelezioneUscite Form = new FormsUtils.FrmSelezioneUscite(Cls.ClsApplication.Centrale.prog.PrgRadioUscitaMascheramento);
            Form.ShowDialog();
            if (Form.DialogResult == true)
            {
                Cls.ClsApplication.Centrale.prog.PrgRadioUscitaMascheramento = Form.Output;
                TxtUsciteMask.Text = Cls.ClsApplication.GetUsciteString(Form.Output);
            }
        }
    }
}
