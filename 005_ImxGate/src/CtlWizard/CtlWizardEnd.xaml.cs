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

        /// <summary>
        /// Ends the wizard as its first page's close button does (CloseWizard: MainWindow shows the
        /// general page again).
        /// </summary>
        private void BtNext_Click (object sender, RoutedEventArgs e)
        {
            ((ImxGate.CtlVari.CtlWizardWlink)Parent.Children[0]).BtCloseWizard_Click (sender, e);
        }

        /// <summary>
        /// The pages wrote into ClsApplication.Centrale as they went; Save hands it to the main
        /// window's Save (the file, or Save as when there is none).
        /// </summary>
        private void BtSalva_Click (object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).SalvaProgramma_Click (sender, e);
        }
    }
}
