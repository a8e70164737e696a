/*
 * Edits one terminal picked by index: its name, its group set, and its own bit in two shared
 * masks, PrgXapeParziale and PrgBeepTerminali, each shown as a checkbox. Loading reads these
 * values from the central programming. Salva writes the name and the two bits back and closes with
 * true. The groups are stored as soon as the picker confirms them, and the live-help mouse handler
 * lives from load until closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ImxGate.Cls;
using ImxGate.FormsUtils;


namespace ImxGate.FormPerifericheRs
{
    /// <summary>
    /// Logica di interazione per FrmRsProxyReader.xaml
    /// </summary>
    public partial class FrmRsProxyReader : Window
    {

        int T = 0;  // Indice terminale
        /// <summary>
        /// IndexTerminale selects the terminal's name, its PrgGruppiTerminali entry and its bit 2^T
        /// in both masks.
        /// </summary>
        public FrmRsProxyReader(int IndexTerminale = 0)
        {
            InitializeComponent();
            T = IndexTerminale;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsLiveHelp.AddHelpEventMouseUp(this);

            CaricaDati();

        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Removes the handler that Window_Loaded added to this window.
            ClsLiveHelp.RemoveHelpEventMouseUp(this);
        }

        private void CaricaDati()
        {
            TxtNome.Text = ClsApplication.GetTerminalName(T);
            TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgGruppiTerminali[T]);

            // Math.Pow(2, T) builds the terminal's bit: T = 3 gives 8, so only bit 3 of each mask
            // is tested.
            uint TestBit = Convert.ToUInt32(Math.Pow(2, T)) & ClsApplication.Centrale.prog.PrgXapeParziale;
            uint TestBit2 = Convert.ToUInt32(Math.Pow(2, T)) & ClsApplication.Centrale.prog.PrgBeepTerminali;

            ChkParziale.IsChecked = TestBit != 0;
            ChkBeeps.IsChecked = TestBit2 != 0;

        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {

            DatiCorretti();

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Each bit is first cleared, with an XOR done only when the bit is set. It is then XOR-ed
        /// in again when its box is checked, so the result matches the checkbox whatever the
        /// earlier state. The other terminals' bits are untouched, and the method always returns
        /// true.
        /// </summary>
        private bool DatiCorretti()
        {
            ClsApplication.SetTerminalName(T, ClsApplication.AdjustStringLength(TxtNome.Text, 24, true));

            if ((ClsApplication.Centrale.prog.PrgXapeParziale & (uint)Math.Pow(2, T)) != 0)
            {
                ClsApplication.Centrale.prog.PrgXapeParziale ^= (uint)Math.Pow(2, T);
            }
            if ((ClsApplication.Centrale.prog.PrgBeepTerminali & (uint)Math.Pow(2, T)) != 0)
            {
                ClsApplication.Centrale.prog.PrgBeepTerminali ^= (uint)Math.Pow(2, T);
            }
            if (ChkParziale.IsChecked == true)
                ClsApplication.Centrale.prog.PrgXapeParziale ^= (uint)Math.Pow(2, T);

            if (ChkBeeps.IsChecked == true)
                ClsApplication.Centrale.prog.PrgBeepTerminali ^= (uint)Math.Pow(2, T);

            return true;
        }

        /// <summary>
        /// A confirmed choice is written to PrgGruppiTerminali at once, so it stays even when the
        /// window is closed with Annulla.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrmSelezioneGruppi f = new FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgGruppiTerminali[T]);
            f.ShowDialog();
            if (f.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgGruppiTerminali[T] = f.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(f.Gruppi);
            }
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
