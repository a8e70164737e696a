using System;
using System.Windows;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Avviso non modale della pagina Generale: la centrale non ha data di programmazione o ha la
    /// programmazione di fabbrica. "Leggi" solleva LeggiProgrammazione; la pagina esegue la lettura.
    /// </summary>
    public partial class FrmAvvisoProgrammazioneNuova : Window
    {
        public event EventHandler LeggiProgrammazione;

        public FrmAvvisoProgrammazioneNuova()
        {
            InitializeComponent();
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            LeggiProgrammazione?.Invoke(this, EventArgs.Empty);
        }

        private void BtChiudi_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
