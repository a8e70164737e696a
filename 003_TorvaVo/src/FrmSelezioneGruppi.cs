/*
 * Modal dialog that edits an eight-group bitmask. The constructor stores the incoming mask, and on
 * load each checkbox gets a group name and its checked state from one bit. Salva rebuilds the mask
 * from the checkboxes and returns true. Annulla returns false and leaves the mask untouched, so
 * the caller reads Gruppi after ShowDialog.
 */
using TorvaVo.Cls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TorvaVo
{
    /// <summary>
    /// Logica di interazione per frmSelezioneGruppi.xaml
    /// </summary>
    public partial class FrmSelezioneGruppi : Window
    {
        #region Proprietà
        
        /// <summary>
        /// Memorizza i gruppi selezionati
        /// </summary>
        private UInt32 _gruppi;

        /// <summary>
        /// Restituisce i gruppi
        /// </summary>
        public UInt32 Gruppi 
        {
            get
            {
                // After Annulla, or if the window is closed without saving, this is still the mask
                // passed to the constructor.
                return this._gruppi;
            }
        } 

        #endregion

        #region Costruttore

        /// <summary>
        /// Costruttore di default di form FrmSelezioneGruppi
        /// </summary>
        /// <param name="Groups">Gruppi del dispositivo</param>
        public FrmSelezioneGruppi(UInt32 Groups)
        {
            InitializeComponent();
            _gruppi = Groups;
        } 


        #endregion

        #region Eventi


        /// <summary>
        /// Caricamento form
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
                // GetGroupName takes a zero-based index, so ChkG1 gets name 0 and ChkG8 gets name
                // 7.
                ChkG1.Content = ClsApplication.GetGroupName(0);
                ChkG2.Content = ClsApplication.GetGroupName(1);
                ChkG3.Content = ClsApplication.GetGroupName(2);
                ChkG4.Content = ClsApplication.GetGroupName(3);
                ChkG5.Content = ClsApplication.GetGroupName(4);
                ChkG6.Content = ClsApplication.GetGroupName(5);
                ChkG7.Content = ClsApplication.GetGroupName(6);
                ChkG8.Content = ClsApplication.GetGroupName(7);
            // ChkG1 maps to bit 1 (0x02), and so on up to ChkG8 at bit 8 (0x100). For example,
            // Groups 0x0A checks ChkG1 and ChkG3.
            ChkG1.IsChecked = ((_gruppi & 0x02) == 0x02);
            ChkG2.IsChecked = ((_gruppi & 0x04) == 0x04);
            ChkG3.IsChecked = ((_gruppi & 0x08) == 0x08);
            ChkG4.IsChecked = ((_gruppi & 0x10) == 0x10);
            ChkG5.IsChecked = ((_gruppi & 0x20) == 0x20);
            ChkG6.IsChecked = ((_gruppi & 0x40) == 0x40);
            ChkG7.IsChecked = ((_gruppi & 0x80) == 0x80);
            ChkG8.IsChecked = ((_gruppi & 0x100) == 0x100);
        }
        
        /// <summary>
        /// Click su pulsante Salva
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first means only checked boxes survive, and bits outside 0x02–0x100 are
            // dropped. For example, 0x203 with only ChkG1 left checked saves 0x02. The comparison
            // with true is needed because IsChecked is a nullable bool.
            this._gruppi = 0;
            if(ChkG1.IsChecked == true) this._gruppi|= 0x02;
            if(ChkG2.IsChecked == true) this._gruppi|= 0x04;
            if(ChkG3.IsChecked == true) this._gruppi|= 0x08;
            if(ChkG4.IsChecked == true) this._gruppi|= 0x10;
            if(ChkG5.IsChecked == true) this._gruppi|= 0x20;
            if(ChkG6.IsChecked == true) this._gruppi|= 0x40;
            if(ChkG7.IsChecked == true) this._gruppi|= 0x80;
            if(ChkG8.IsChecked == true) this._gruppi|= 0x100;
            // Makes ShowDialog return true to the caller.
            this.DialogResult = true;
            this.Close();
        }
                /// <summary>
        /// Click su pulsante Annulla
        /// </summary>
        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {

            // Makes ShowDialog return false, with _gruppi unchanged.
            this.DialogResult = false;
            this.Close();

        }

        #endregion
    }
}
