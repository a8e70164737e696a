/*
 * A dialog for picking a vision icon. Any button wired to BtIcon_Click stores the enum value held
 * in that button's Tag and closes the window with DialogResult true. The caller then reads the
 * choice through IconaSelezionata.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FendeLia;

namespace TorvaVo
{
    /// <summary>
    /// Logica di interazione per FrmIconeVision.xaml
    /// </summary>
    public partial class FrmIconeVision : System.Windows.Window
    {
        FendeLia.PrgVision.enumVisionIcone[] allowedIcons;
        FendeLia.PrgVision.enumVisionIcone Selezione;
        public FendeLia.PrgVision.enumVisionIcone IconaSelezionata { get => Selezione; }
        public FrmIconeVision()
        {
            InitializeComponent();
        }
        private void BtIcon_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (System.Windows.Controls.Button)sender;
            // Tag must hold something Convert.ToInt32 accepts, such as "3", and that number is
            // cast directly to the enum value.
            Selezione = (FendeLia.PrgVision.enumVisionIcone)Convert.ToInt32(bt.Tag);
            this.DialogResult = true;
            this.Close();
        }
    }
}
