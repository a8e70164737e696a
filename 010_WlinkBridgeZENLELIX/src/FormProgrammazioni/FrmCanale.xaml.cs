/*
 * Edits one channel's output choice and door flag in the shared panel programming. Two channels
 * share each byte of UsciteCanali and FlagsCanali: an even index uses the low nibble and an odd
 * index uses the high nibble. The controls are filled when the window loads. Saving writes them
 * back into the shared arrays before closing with a true DialogResult, and cancelling closes
 * without writing anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WlinkBridgeZENLELIX.FormProgrammazioni
{
    public partial class FrmCanale : Window
    {
        private bool FormLoaded;
        /// <summary>
        /// Channel index. It selects byte C / 2, and its parity picks which nibble of that byte
        /// belongs to this channel.
        /// </summary>
        public int C;
        private byte TempDeviceSelected;

        #region Inizializzazione
        public FrmCanale(int IndexCanale = 0)
        {
            InitializeComponent();
            C = IndexCanale;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadDataFromProgramming();
            FormLoaded = true;
        }

        private void LoadDataFromProgramming()
        {
            try
            {
                // For example, C = 3 selects byte 1, high nibble, so UsciteCanali[1] = 0x52 gives
                // output index 5. If an exception is thrown, the controls keep their defaults.
                if (C % 2 == 0)
                {
                    ComboUscita.SelectedIndex = Cls.ClsApplication.Centrale.prog.UsciteCanali[C / 2] & 0x0f;
                    ChkPorta.IsChecked = (Cls.ClsApplication.Centrale.prog.FlagsCanali[C / 2] & 0x0f) == (byte)1;
                }
                else
                {
                    ComboUscita.SelectedIndex = (Cls.ClsApplication.Centrale.prog.UsciteCanali[C / 2] & 0xf0) >> 4;
                    ChkPorta.IsChecked = (Cls.ClsApplication.Centrale.prog.FlagsCanali[C / 2] & 0xf0) >> 4 == (byte)1;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Controlli

        private void BtSalvaCanale_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti())
                return;

            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Writes straight into the shared programming, so saving happens here rather than in the
        /// caller; it returns true in every case.
        /// </summary>
        private bool DatiCorretti()
        {
            if (C % 2 == 0)
            {
                // Clearing only this channel's nibble before OR-ing keeps the neighbouring
                // channel's value. For example, 0x52 with index 7 becomes 0x57, so SelectedIndex
                // must stay within 0..15 to fit.
                Cls.ClsApplication.Centrale.prog.UsciteCanali[C / 2] &= 0xf0;
                Cls.ClsApplication.Centrale.prog.UsciteCanali[C / 2] |= (byte)ComboUscita.SelectedIndex;

                Cls.ClsApplication.Centrale.prog.FlagsCanali[C / 2] &= 0xf0;
                Cls.ClsApplication.Centrale.prog.FlagsCanali[C / 2] |= (byte)(ChkPorta.IsChecked.Value ? 1 : 0);
            }
            else
            {
                // Same steps for the high nibble: 0x52 with index 7 becomes 0x72.
                Cls.ClsApplication.Centrale.prog.UsciteCanali[C / 2] &= 0x0f;
                Cls.ClsApplication.Centrale.prog.UsciteCanali[C / 2] |= (byte)((byte)ComboUscita.SelectedIndex << 4);

                Cls.ClsApplication.Centrale.prog.FlagsCanali[C / 2] &= 0x0f;
                Cls.ClsApplication.Centrale.prog.FlagsCanali[C / 2] |= (byte)((ChkPorta.IsChecked.Value ? 1 : 0) << 4);
            } 
            return true;
        }

        #endregion
    }
}
