/*
 * Edits one wired line the same way as the channel dialog. Window_Loaded copies the stored values
 * of line L into the controls, and BtSalva checks the name and every number before writing
 * anything, then closes with DialogResult true. The attributes are typed as a single number from 0
 * to 255 rather than as separate bits.
 */
using Solo.Cls;
using Solo.FormsUtils;
using System;
using System.Windows;
using System.Windows.Input;

namespace Solo.FormProgrammazioni
{
    /// <summary>
    /// Edits one wired line of the Solo Lite programming.
    /// </summary>
    public partial class FrmLineaFull : Window
    {
        /// <summary>
        /// Zero-based line index; the title shows L + 1.
        /// </summary>
        private int L;

        public FrmLineaFull(int Linea)
        {
            InitializeComponent();
            L = Linea;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SoloLite.Programmazione p = ClsApplication.Centrale.prog;
            Title = "Programmazione linea " + (L + 1);
            TxtNomeLinea.Text = ClsApplication.GetLineaName(L);
            ClsCampi.MostraMaschera(TxtGruppi, p.PrgLineaGruppi[L]);
            // A stored index past the combo's items falls back to the first item, which saving
            // then writes as 0.
            ComboAttivazione.SelectedIndex = p.PrgLineaAttivazione[L] < ComboAttivazione.Items.Count ? p.PrgLineaAttivazione[L] : 0;
            ComboStato.SelectedIndex = p.PrgLineaStato[L] < ComboStato.Items.Count ? p.PrgLineaStato[L] : 0;
            ClsCampi.MostraMaschera(TxtUsciteAllarme, p.PrgLineaUscita[L]);
            ClsCampi.MostraMaschera(TxtUscitePreallarme, p.PrgLineaUscitaPreallarme[L]);
            TxtTempoUscita.Text = Convert.ToString(p.PrgLineaTempoUscita[L]);
            TxtTempoIngresso.Text = Convert.ToString(p.PrgLineaTempoIngresso[L]);
            TxtAutoEsclusione.Text = Convert.ToString(p.PrgLineaAutoesclusione[L]);
            TxtInibizione.Text = Convert.ToString(p.PrgLineaInibizione[L]);
            // Attributes are shown as the decimal value of the whole byte; for example, bits 0 and
            // 2 set show 5.
            TxtAttributi.Text = Convert.ToString(p.PrgLineaAttributi[L]);
        }

        private void TxtMaschera_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ClsCampi.SelezionaMaschera(sender);
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            int tUscita, tIngresso, autoEscl, inibizione, attributi;
            if (!ClsApplication.CheckStringLength(TxtNomeLinea.Text, 32, 0)) { ClsApplication.ShowMessage("Nome linea troppo lungo [32]", true); return; }
            if (!ClsCampi.LeggiValore(TxtTempoUscita, "Tempo di uscita", 0, 255, out tUscita)) return;
            if (!ClsCampi.LeggiValore(TxtTempoIngresso, "Tempo di ingresso", 0, 255, out tIngresso)) return;
            if (!ClsCampi.LeggiValore(TxtAutoEsclusione, "Autoesclusione", 0, 255, out autoEscl)) return;
            if (!ClsCampi.LeggiValore(TxtInibizione, "Inibizione", 0, 65535, out inibizione)) return;
            // Each limit matches the stored type, so the casts below keep the typed value. All
            // checks run before the first write, so a refused value leaves the line unchanged and
            // the dialog open.
            if (!ClsCampi.LeggiValore(TxtAttributi, "Attributi", 0, 255, out attributi)) return;

            SoloLite.Programmazione p = ClsApplication.Centrale.prog;
            // The name is fitted to 32 characters before it is stored.
            ClsApplication.SetLineName(L, ClsApplication.AdjustStringLength(TxtNomeLinea.Text, 32));
            p.PrgLineaGruppi[L] = ClsCampi.Maschera(TxtGruppi);
            // No selection is stored as 0.
            p.PrgLineaAttivazione[L] = (byte)Math.Max(0, ComboAttivazione.SelectedIndex);
            p.PrgLineaStato[L] = (byte)Math.Max(0, ComboStato.SelectedIndex);
            p.PrgLineaUscita[L] = ClsCampi.Maschera(TxtUsciteAllarme);
            p.PrgLineaUscitaPreallarme[L] = ClsCampi.Maschera(TxtUscitePreallarme);
            p.PrgLineaTempoUscita[L] = (byte)tUscita;
            p.PrgLineaTempoIngresso[L] = (byte)tIngresso;
            p.PrgLineaAutoesclusione[L] = (byte)autoEscl;
            p.PrgLineaInibizione[L] = (ushort)inibizione;
            p.PrgLineaAttributi[L] = (byte)attributi;

            DialogResult = true;
            Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            // Nothing has been written, so cancelling leaves the line as it was loaded.
            DialogResult = false;
            Close();
        }
    }
}
