/*
 * Shows the six hops of one repeater path as text boxes and writes them back to
 * ClsApplication.Centrale.prog only when Salva finds every hop valid. Annulla closes with
 * DialogResult false and writes nothing.
 */
using Solo.Cls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Solo.FormsUtils
{
    /// <summary>
    /// Edits the six hops of one repeater path (PrgWlinkRepeaterPaths[index, 0..5]). A hop is 0
    /// (unused) or a value from 16 to 80.
    /// </summary>
    public partial class FrmPercorsoInoltro : Window
    {
        /// <summary>
        /// Row of PrgWlinkRepeaterPaths this window edits. It is zero-based, while the title shows
        /// it one-based.
        /// </summary>
        private int index;

        public FrmPercorsoInoltro(int Index)
        {
            InitializeComponent();
            index = Index;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Percorso di inoltro " + (index + 1);
            // Salva reads the hops back by position, so these boxes must stay the first six
            // children of PnlSalti, box i holding hop i.
            for (int i = 0; i < 6; i++)
                PnlSalti.Children.Add(new TextBox() { Width = 50, Margin = new Thickness(3), Text = Convert.ToString(ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[index, i]) });
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Every hop is checked before any is written.
            for (int i = 0; i < 6; i++)
            {
                string t = ((TextBox)PnlSalti.Children[i]).Text;
                // Only the exact text "0" passes the second test as the unused hop. Any other text
                // must pass CheckValueLimits for 16 to 80.
                if (!ClsApplication.CheckValueLimits(t, 16, 80) && t != "0")
                {
                    ClsApplication.ShowMessage("Valore percorso non valido: [0, 16->80]", true);
                    return;
                }
            }
            // The row is written only after all six hops passed, so a rejected hop leaves the
            // stored path unchanged.
            for (int i = 0; i < 6; i++)
                ClsApplication.Centrale.prog.PrgWlinkRepeaterPaths[index, i] = Convert.ToByte(((TextBox)PnlSalti.Children[i]).Text);
            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
