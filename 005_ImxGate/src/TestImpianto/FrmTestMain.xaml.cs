using System.Windows;

namespace ImxGate.TestImpianto
{
    /// <summary>
    /// Finestra del test impianto: una scheda per ciascun controllo di TestImpianto. Ogni controllo
    /// avvia i suoi comandi al Loaded, cioè quando la sua scheda viene mostrata.
    /// </summary>
    public partial class FrmTestMain : Window
    {
        public FrmTestMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chiamata da MainWindow a ogni nuovo dato di sistema. Dopo una ricerca periferiche
        /// (NeedRefresh) la scheda principale viene ricreata, così ripete il download dei dati.
        /// </summary>
        public void AggiornaViewPrincipale()
        {
            if (!CtlPrincipale.NeedRefresh)
                return;
            CtlPrincipale = new CtlTestPrincipale();
            TabPrincipale.Content = CtlPrincipale;
        }
    }
}
