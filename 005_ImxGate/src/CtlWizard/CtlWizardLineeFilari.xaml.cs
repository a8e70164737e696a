/*
 * Wizard page listing one line-programming control per wired line and leading on to the Wlink
 * crypto page. On load it fills PnlLinee and enables Next; Prev pops this page from the shared
 * Grid and Next pushes the crypto page onto it.
 */
using ImxGate.Cls;
using ImxGate.CtlVari;
using System.Windows;
using System.Windows.Controls;
using static ImxGate.Cls.ClsApplication;

namespace ImxGate.CtlWizard
{
    /// <summary>
    /// Logica di interazione per CtlWizardLineeFilari.xaml
    /// </summary>
    public partial class CtlWizardLineeFilari : UserControl
    {
        private Grid Parent = new ();
        private int CodeNum;

        public CtlWizardLineeFilari (ref Grid parent)
        {
            Parent = parent;
            InitializeComponent();
        }

        private void UserControl_Loaded (object sender, RoutedEventArgs e)
        {
            setLineeInForm ();
            BtNext.IsEnabled = true;

        }

        private void BtPrev_Click (object sender, RoutedEventArgs e)
        {
            Parent.Children.RemoveAt (Parent.Children.Count - 1);
        }

        private void BtNext_Click (object sender, RoutedEventArgs e)
        {
            var ctl = new CtlWizardCryptoWlink (ref Parent);
            Parent.Children.Add (ctl);
        }

        private void setLineeInForm ()
        {
            // Indexes run from 0 to Centrale.MaxLineeFilari minus one, so 8 lines give eight
            // controls, each built with its own line index.
            for (int i = 0; i < Centrale.MaxLineeFilari; i++)
            {
                CtlLineaProg ctl = new CtlLineaProg (i);
                PnlLinee.Children.Add (ctl);
            }
        }
    }
}
