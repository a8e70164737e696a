/*
 * Shows a dialog for editing one e-mail recipient: its address and the event types that trigger a
 * message. On load it shows the contact's address and sets six checkboxes from the Eventi bits. On
 * save it rebuilds Eventi, encodes the address into a 64-byte buffer, and stores both into the
 * SMTP arrays of ClsApplication.Centrale.prog at row c.Indice. IndirizzoEmail on the contact
 * object is not changed by saving.
 */
using System.Windows;
using ImxGate.Cls;
using iMX;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmContattoEmail.xaml
    /// </summary>
    public partial class FrmContattoEmail : Window
    {
        /// <summary>
        /// Recipient being edited; Indice is the row used in PrgSmtpEmails and PrgSmtpMotiviInvio.
        /// </summary>
        private ClsApplication.ClsEmailContacts c;
        public FrmContattoEmail(ClsApplication.ClsEmailContacts contatto)
        {
            InitializeComponent();
            c = contatto;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Carica i dati correnti
            TxtContatto.Text = c.IndirizzoEmail;
            // Uses the same six-bit event layout as the contact-ID dialog (0x01 alarms through
            // 0x20 exclusions).
            ChkAllarmi.IsChecked = (c.Eventi & 0x01) != 0;
            ChkTecnici.IsChecked = (c.Eventi & 0x02) != 0;
            ChkStato.IsChecked = (c.Eventi & 0x04) != 0;
            ChkAllarmeRapina.IsChecked = (c.Eventi & 0x08) != 0;
            ChkAlimentazioni.IsChecked = (c.Eventi & 0x10) != 0;
            ChkEsclusioni.IsChecked = (c.Eventi & 0x20) != 0;
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            //Calcola il codice di invio
            c.Eventi = 0;
            if (ChkAllarmi.IsChecked == true) c.Eventi |= 0x01;
            if (ChkTecnici.IsChecked == true) c.Eventi |= 0x02;
            if (ChkStato.IsChecked == true) c.Eventi |= 0x04;
            if (ChkAllarmeRapina.IsChecked == true) c.Eventi |= 0x08;
            if (ChkAlimentazioni.IsChecked == true) c.Eventi |= 0x10;
            if (ChkEsclusioni.IsChecked == true) c.Eventi |= 0x20;
            string eMail = ClsApplication.AdjustStringLength(TxtContatto.Text, 64, true);
            byte[] ind;
            byte motivoinvio;
            ind = new byte[64];
            motivoinvio = c.Eventi;
            // This overload writes into the preallocated 64-byte buffer from offset 0, so the
            // array copied below always has 64 elements.
            Utils.StringToBytes(ref ind, 0, eMail);
            for (int i = 0; i < 64; i++)
            {
                ClsApplication.Centrale.prog.PrgSmtpEmails[c.Indice, i] = ind[i];
            }
            // The combined event mask becomes the reason-to-send byte for this recipient.
            ClsApplication.Centrale.prog.PrgSmtpMotiviInvio[c.Indice] = motivoinvio;
            DialogResult = true;
            this.Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
