/*
 * Edits one radio channel. Window_Loaded copies every stored value of channel C into the boxes,
 * combos and check boxes. BtSalva validates the text fields, then writes everything back and
 * closes with DialogResult true. Masks travel through the boxes' Tag via ClsCampi, names go
 * through ClsApplication setters that fit them to their fixed lengths, and the eight attribute
 * check boxes pack into one byte. The device type is only shown and is not written back. Cancel
 * closes with false and leaves the programming untouched.
 */
using Solo.Cls;
using Solo.FormsUtils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Solo.FormProgrammazioni
{
    /// <summary>
    /// Edits every field of one radio channel of the Solo Lite programming.
    /// </summary>
    public partial class FrmCanaleFull : Window
    {
        /// <summary>
        /// Zero-based channel index used for every array access; the title shows C + 1.
        /// </summary>
        protected int C;

        /// <summary>
        /// Channel attribute bits 0 to 7, in PrgCanaleAttributi order.
        /// </summary>
        private CheckBox[] Attributi;

        public FrmCanaleFull(int Canale)
        {
            InitializeComponent();
            C = Canale;
            Attributi = new CheckBox[] { ChkMesaggioIngresso, ChkDisattivaRitardiParziale, ChkAllarmeSilenzioso, ChkEsclusioneInAccensione,
                ChkControlloTerminali, ChkNonMostrareApertura, ChkNoEsclusioneTimer, ChkAutoripristinoEsclusione };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SoloLite.Programmazione p = ClsApplication.Centrale.prog;
            Title = "Programmazione canale " + (C + 1);
            TxtNomeCanale.Text = ClsApplication.GetChannelName(C).Replace("\0", "").Trim();
            // The device byte is cast to enumPeriferiche and shown as its name with underscores
            // turned into spaces. A value with no enum name shows as a number.
            TxtDispositivo.Text = ((iMX.Utils.enumPeriferiche)p.PrgCanaleDispositivo[C]).ToString().Replace("_", " ");
            TxtIndirizzo.Text = Convert.ToString(p.PrgCanaleIndirizzo[C]);
            ClsCampi.MostraMaschera(TxtGruppi, p.PrgCanaleGruppi[C]);
            // A stored index past the combo's items falls back to the first item. For example, 9
            // with four items shows item 0, and saving then stores 0.
            ComboAttivazione.SelectedIndex = p.PrgCanaleAttivazione[C] < ComboAttivazione.Items.Count ? p.PrgCanaleAttivazione[C] : 0;
            ComboStato.SelectedIndex = p.PrgCanaleStato[C] < ComboStato.Items.Count ? p.PrgCanaleStato[C] : 0;
            ClsCampi.MostraMaschera(TxtUsciteAllarme, p.PrgCanaleUscita[C]);
            TxtTempoUscita.Text = Convert.ToString(p.PrgCanaleTempoUscita[C]);
            TxtTempoIngresso.Text = Convert.ToString(p.PrgCanaleTempoIngresso[C]);

            TxtAutoEsclusione.Text = Convert.ToString(p.PrgCanaleAutoesclusione[C]);
            TxtInibizione.Text = Convert.ToString(p.PrgCanaleInibizione[C]);
            TxtSupervisione.Text = Convert.ToString(p.PrgCanaleSupervisione[C]);
            ClsCampi.MostraMaschera(TxtUsciteTamperMask, p.PrgCanaleUscitaTamper[C]);
            ClsCampi.MostraMaschera(TxtUscitePreallarme, p.PrgCanaleUscitaPreallarme[C]);
            ClsCampi.MostraMaschera(TxtUsciteCortesia, p.PrgCanaleUscitaCortesia[C]);
            ClsCampi.MostraMaschera(TxtUsciteAllarmeParziale, p.PrgCanaleUscitaParziale[C]);
            ChkAllarmeParziale.IsChecked = p.PrgCanaleAllarmeParziale[C] == 1;
            for (int i = 0; i < 8; i++)
                Attributi[i].IsChecked = (p.PrgCanaleAttributi[C] & (1 << i)) != 0;
            byte[] nome = new byte[16];
            // Contact names are rows of a two-dimensional byte array, copied out 16 bytes at a
            // time into one reused buffer.
            for (int i = 0; i < 16; i++) nome[i] = p.PrgCanaleNomeC1[C, i];
            TxtC1Nome.Text = iMX.Utils.BytesToString(nome).Replace("\0", "").Trim();
            for (int i = 0; i < 16; i++) nome[i] = p.PrgCanaleNomeC2[C, i];
            TxtC2Nome.Text = iMX.Utils.BytesToString(nome).Replace("\0", "").Trim();
            ClsCampi.MostraMaschera(TxtC1Gruppi, p.PrgCanaleGruppiC1[C]);
            ClsCampi.MostraMaschera(TxtC2Gruppi, p.PrgCanaleGruppiC2[C]);
        }

        private void TxtMaschera_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ClsCampi.SelezionaMaschera(sender);
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Every value is checked before the programming changes, so a rejected value leaves
            // the channel as it was and the dialog open.
            int indirizzo, tUscita, tIngresso, autoEscl, inibizione, supervisione;
            // Names are limited to 32 characters for the channel and 16 for each contact, matching
            // the lengths the setters are given below.
            if (!ClsApplication.CheckStringLength(TxtNomeCanale.Text, 32, 0)) { ClsApplication.ShowMessage("Nome canale troppo lungo [32]", true); return; }
            if (!ClsApplication.CheckStringLength(TxtC1Nome.Text, 16, 0) || !ClsApplication.CheckStringLength(TxtC2Nome.Text, 16, 0)) { ClsApplication.ShowMessage("Nome contatto troppo lungo [16]", true); return; }
            // The limits match the width of each target field, so the byte and ushort casts below
            // never truncate; for example, 300 as Tempo di uscita is refused.
            if (!ClsCampi.LeggiValore(TxtIndirizzo, "Indirizzo", 0, 65535, out indirizzo)) return;
            if (!ClsCampi.LeggiValore(TxtTempoUscita, "Tempo di uscita", 0, 255, out tUscita)) return;
            if (!ClsCampi.LeggiValore(TxtTempoIngresso, "Tempo di ingresso", 0, 255, out tIngresso)) return;
            if (!ClsCampi.LeggiValore(TxtAutoEsclusione, "Autoesclusione", 0, 255, out autoEscl)) return;
            if (!ClsCampi.LeggiValore(TxtInibizione, "Inibizione", 0, 65535, out inibizione)) return;
            if (!ClsCampi.LeggiValore(TxtSupervisione, "Supervisione", 0, 255, out supervisione)) return;

            SoloLite.Programmazione p = ClsApplication.Centrale.prog;
            ClsApplication.SetChannelName(C, ClsApplication.AdjustStringLength(TxtNomeCanale.Text, 32));
            ClsApplication.SetChannelNameC1(C, ClsApplication.AdjustStringLength(TxtC1Nome.Text, 16));
            ClsApplication.SetChannelNameC2(C, ClsApplication.AdjustStringLength(TxtC2Nome.Text, 16));
            p.PrgCanaleIndirizzo[C] = (ushort)indirizzo;
            // Mask values come from each box's Tag, set either by Window_Loaded or by the
            // selection dialog.
            p.PrgCanaleGruppi[C] = ClsCampi.Maschera(TxtGruppi);
            // An empty selection (-1) is stored as 0.
            p.PrgCanaleAttivazione[C] = (byte)Math.Max(0, ComboAttivazione.SelectedIndex);
            p.PrgCanaleStato[C] = (byte)Math.Max(0, ComboStato.SelectedIndex);
            p.PrgCanaleUscita[C] = ClsCampi.Maschera(TxtUsciteAllarme);
            p.PrgCanaleTempoUscita[C] = (byte)tUscita;
            p.PrgCanaleTempoIngresso[C] = (byte)tIngresso;
            p.PrgCanaleAutoesclusione[C] = (byte)autoEscl;
            p.PrgCanaleInibizione[C] = (ushort)inibizione;
            p.PrgCanaleSupervisione[C] = (byte)supervisione;
            p.PrgCanaleUscitaTamper[C] = ClsCampi.Maschera(TxtUsciteTamperMask);
            p.PrgCanaleUscitaPreallarme[C] = ClsCampi.Maschera(TxtUscitePreallarme);
            p.PrgCanaleUscitaCortesia[C] = ClsCampi.Maschera(TxtUsciteCortesia);
            p.PrgCanaleUscitaParziale[C] = ClsCampi.Maschera(TxtUsciteAllarmeParziale);
            // Stored as 1 when checked and 0 otherwise.
            p.PrgCanaleAllarmeParziale[C] = (byte)(ChkAllarmeParziale.IsChecked == true ? 1 : 0);
            // Rebuilt from zero, so an unchecked box clears its bit.
            byte attributi = 0;
            for (int i = 0; i < 8; i++)
                if (Attributi[i].IsChecked == true)
                    attributi |= (byte)(1 << i);
            p.PrgCanaleAttributi[C] = attributi;
            p.PrgCanaleGruppiC1[C] = ClsCampi.Maschera(TxtC1Gruppi);
            p.PrgCanaleGruppiC2[C] = ClsCampi.Maschera(TxtC2Gruppi);

            // Tells the caller that opened the dialog modally that the channel changed.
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
