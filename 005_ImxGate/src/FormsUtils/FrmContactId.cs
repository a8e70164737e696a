/*
 * Shows a dialog for editing one contact-ID reporting entry and writes the edits back into the
 * panel programming held by ClsApplication.Centrale.prog. Window_Loaded fills the controls from
 * the ClsContactId passed to the constructor. BtSalva_Click checks the port, rebuilds the event
 * and flag bitmasks, and copies every field into the prog arrays at row c.Index. Only Events and
 * Flags are also updated on the contact object itself. Callers read DialogResult to know whether a
 * save happened.
 */
using ImxGate.Cls;
using iMX;
using System;
using System.Windows;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmContactId.xaml
    /// </summary>
    public partial class FrmContactId : Window
    {
        /// <summary>
        /// Contact being edited; its Index selects the row written in every prog array on save.
        /// </summary>
        private ClsApplication.ClsContactId c;
        public FrmContactId(ClsApplication.ClsContactId contatto)
        {
            InitializeComponent();
            c = contatto;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Informazioni del server
            TxtServer.Text = Utils.BytesToString(c.LancomServer).Replace('\0', ' ').Trim();
            TxtPort.Text = Convert.ToString(c.Porta);
            // The combo box item order must match the numeric protocol values, because the index
            // is stored directly as the protocol byte on save.
            comboBox.SelectedIndex = (int)c.Protocol;
            TxtIdContact.Text = Utils.BytesToString(c.IdContact).Replace('\0', ' ').Trim();
            // Bit 0x01 of Flags marks this entry as the backup server.
            ChkServerBackup.IsChecked = (c.Flags & 0x01) != 0;
            //Opzioni
            ChkAllarmi.IsChecked = (c.Events & 0x01) != 0;
            ChkTecnici.IsChecked = (c.Events & 0x02) != 0;
            ChkStato.IsChecked = (c.Events & 0x04) != 0;
            ChkAllarmeRapina.IsChecked = (c.Events & 0x08) != 0;
            ChkAlimentazioni.IsChecked = (c.Events & 0x10) != 0;
            ChkEsclusioni.IsChecked = (c.Events & 0x20) != 0;
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            //Controlla i limiti
            if (!ClsApplication.CheckValueLimits(TxtPort.Text, 0, 65535)) return;
            //Ottiene le opitioni
            c.Events = 0;
            if (ChkAllarmi.IsChecked == true) { c.Events |= 0x01; }
            if (ChkTecnici.IsChecked == true) { c.Events |= 0x02; }
            if (ChkStato.IsChecked == true) { c.Events |= 0x04; }
            if (ChkAllarmeRapina.IsChecked == true) { c.Events |= 0x08; }
            if (ChkAlimentazioni.IsChecked == true) { c.Events |= 0x10; }
            if (ChkEsclusioni.IsChecked == true) { c.Events |= 0x20; }
            ClsApplication.Centrale.prog.PrgLancom_events[c.Index] = c.Events;
            //Flags
            c.Flags = 0;
            if (ChkServerBackup.IsChecked == true) { c.Flags |= 0x01; }
            ClsApplication.Centrale.prog.PrgLancom_server_flags[c.Index] = c.Flags;
            // The loop below copies exactly 64 bytes, so the converted text must supply at least
            // that many.
            string IP = ClsApplication.AdjustStringLength(TxtServer.Text, 64, true);
            byte[] ind = new byte[64];
            ind = Utils.StringToBytes(IP);
            for (int i = 0; i < 64; i++)
            {
                ClsApplication.Centrale.prog.PrgLancom_server[c.Index, i] = ind[i];
            }
            ClsApplication.Centrale.prog.PrgLancom_protocol[c.Index] = (byte)comboBox.SelectedIndex;
            // Relies on the earlier 0–65535 check, which is the full UInt16 range.
            ClsApplication.Centrale.prog.PrgLancom_port[c.Index] = Convert.ToUInt16(TxtPort.Text);
            // The ID field is fixed at 6 bytes, and all six are copied into the row.
            byte[] Id = Utils.StringToBytes(ClsApplication.AdjustStringLength(TxtIdContact.Text, 6, true));

            for (int i = 0; i < 6; i++)
            {
                ClsApplication.Centrale.prog.PrgLancom_id_contact[c.Index, i] = Id[i];
            }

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
