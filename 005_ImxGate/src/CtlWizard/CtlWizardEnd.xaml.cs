using ImxGate.Cls;
using System.Windows;
using System.Windows.Controls;
using static ImxGate.Cls.ClsApplication;

namespace ImxGate.CtlWizard
{
    /// <summary>
    /// Logica di interazione per CtlWizardEnd.xaml
    /// </summary>
    public partial class CtlWizardEnd : UserControl
    {
        /// <summary>
        /// Shared host grid. This page sits as its last child.
        /// </summary>
        private Grid Parent = new ();

        public CtlWizardEnd (ref Grid parent)
        {
            Parent = parent;
            InitializeComponent();
        }

        private void UserControl_Loaded (object sender, RoutedEventArgs e)
        {
            BtNext.IsEnabled = true;

        }

        private void BtPrev_Click (object sender, RoutedEventArgs e)
        {
            // Removing the last child removes this page and shows the previous one again.
            Parent.Children.RemoveAt (Parent.Children.Count - 1);
        }

        private void BtNext_Click (object sender, RoutedEventArgs e)
        {

        }

        private void BtSalva_Click (object sender, RoutedEventArgs e)
        {

        }
    }
}
