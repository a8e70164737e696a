/*
 * Help window that adds live-help mouse-up handling to itself on load, removes it on unload, and
 * closes when the close button is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TorvaVo;

namespace ImxGate
{
    /// <summary>
    /// Logica di interazione per frmaiuto.xaml
    /// </summary>
    public partial class FrmAiuto : System.Windows.Window
    {
        private Properties.Settings set = new Properties.Settings();
        public event EventHandler ImpostazioniModificate;

        public FrmAiuto()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Paired with the removal in Window_Unloaded, so the handler does not outlive the
            // window.
            Cls.ClsLiveHelp.AddHelpEventMouseUp(this);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
           Cls.ClsLiveHelp.RemoveHelpEventMouseUp(this);
        }

        private void BtChiudi_Click(object sender, RoutedEventArgs e)
        {
           this.Close();
        }

    }

}
