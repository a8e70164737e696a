/*
 * Shows the panel's WLINK protocol in a combo and its site code as a read-only label, both read
 * from ClsApplication.Centrale.prog. ReloadData rebuilds the combo from the fixed list plus any
 * value read from the panel that the list lacks. DatiCorretti writes the chosen item's Tag back to
 * PrgWlinkProtocol. While loaded, the page reloads each time ProgrammingRequestEvent fires.
 */
using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina Radio: protocollo WLINK della centrale (0 standard, 0x40 Micrologic, 0x41 ESD; un
    /// altro valore letto dalla centrale resta come voce in più). Il codice impianto WLINK si
    /// imposta nella pagina Generale e qui è solo mostrato.
    /// </summary>
    public partial class CtlPrgWlink : UserControl
    {
        /// <summary>
        /// This order is the combo's order; a stored value missing here becomes an extra item at
        /// the end.
        /// </summary>
        static readonly ushort[] Protocolli = { 0, 0x40, 0x41 };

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
            ushort protocollo = ClsApplication.Centrale.prog.PrgWlinkProtocol;
            LbIdWlink.Content = Convert.ToString(ClsApplication.Centrale.prog.PrgWlinkSiteCode);
            ComboProtocollo.Items.Clear();
            foreach (ushort p in Protocolli)
                ComboProtocollo.Items.Add(new ComboBoxItem { Content = p == 0 ? "STANDARD WLINK PROTOCOL" : ClsApplication.GetWlinkProtocol(p), Tag = p });
            // Example: a stored 0x42 is not among the three, so a fourth item tagged 0x42 is added
            // and selected, and saving writes 0x42 back unchanged.
            if (Array.IndexOf(Protocolli, protocollo) < 0)
                ComboProtocollo.Items.Add(new ComboBoxItem { Content = ClsApplication.GetWlinkProtocol(protocollo), Tag = protocollo });
            foreach (ComboBoxItem item in ComboProtocollo.Items)
                if ((ushort)item.Tag == protocollo)
                    item.IsSelected = true;
        }

        public bool DatiCorretti()
        {
            ComboBoxItem item = (ComboBoxItem)ComboProtocollo.SelectedItem;
            if (item != null)
                ClsApplication.Centrale.prog.PrgWlinkProtocol = (ushort)item.Tag;
            return true;
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // Invoke runs the rebuild on the UI thread that owns the combo, and blocks the raising
            // thread until it ends.
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }
    }
}
