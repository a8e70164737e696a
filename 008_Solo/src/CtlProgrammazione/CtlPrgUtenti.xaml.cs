/*
 * Edits the user codes. ReloadData fills a grid with one row per slot up to MaxUtenti. Selecting a
 * row stores its position in Indice and loads the edit fields from the programming arrays at that
 * position. BtApplica validates the name, the code and every field in Campi before writing
 * anything, then reloads; BtCancella frees the slot. Each Campo reads and writes through Indice
 * when it is called, not when it is built, so the same array always serves the currently selected
 * code.
 */
using Solo.Cls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Solo.FormsUtils.ClsCampi;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// The 32 user codes: a grid, and below it the fields of the selected code. A free slot
    /// holds 0xFFFFFFFF.
    /// </summary>
    public partial class CtlPrgUtenti : UserControl
    {
        /// <summary>
        /// Grid row. The String properties format the raw code, group mask and output mask for
        /// display.
        /// </summary>
        internal class ClsUtenteGrid
        {
            public int Index { get; set; }
            public int Numero { get { return Index + 1; } }
            public string Nome { get; set; }
            public uint Codice { get; set; }
            public byte Gruppi { get; set; }
            public byte Uscite { get; set; }
            public string StringCodice { get { return ClsApplication.GetStringFromCodice(Codice); } }
            public string StringGruppi { get { return ClsApplication.GetGruppiString(Gruppi); } }
            public string StringUscite { get { return ClsApplication.GetUsciteString(Uscite); } }
        }

        private List<ClsUtenteGrid> ListUtenti = new List<ClsUtenteGrid>();
        /// <summary>
        /// Stays -1 until a row is selected; BtApplica and BtCancella do nothing while it is
        /// negative.
        /// </summary>
        private int Indice = -1;
        private Campo[] Campi;

        public CtlPrgUtenti()
        {
            InitializeComponent();
            // The first six fields have no name, so they are mask boxes edited through the
            // selection dialogs. The rest are numbers checked against the limits given here; for
            // example, 300 in Giorni permesso is rejected.
            Campi = new Campo[]
            {
                new Campo(TxtGruppi, () => ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[Indice], v => ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[Indice] = (byte)v),
                new Campo(TxtGruppiParziale1, () => ClsApplication.Centrale.prog.PrgCodiceGruppiParziale1[Indice], v => ClsApplication.Centrale.prog.PrgCodiceGruppiParziale1[Indice] = (byte)v),
                new Campo(TxtGruppiParziale2, () => ClsApplication.Centrale.prog.PrgCodiceGruppiParziale2[Indice], v => ClsApplication.Centrale.prog.PrgCodiceGruppiParziale2[Indice] = (byte)v),
                new Campo(TxtUscite, () => ClsApplication.Centrale.prog.PrgCodiceUscite[Indice], v => ClsApplication.Centrale.prog.PrgCodiceUscite[Indice] = (byte)v),
                new Campo(TxtUsciteTastoParziale1, () => ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale1[Indice], v => ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale1[Indice] = (byte)v),
                new Campo(TxtUsciteTastoParziale2, () => ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale2[Indice], v => ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale2[Indice] = (byte)v),
                // The 32 bits of the access level are shown as a signed number, so every value
                // (the code type in the top bits included) is read back as it was.
                new Campo(TxtLivelloAccesso, "Livello di accesso", int.MinValue, int.MaxValue, () => unchecked((int)ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[Indice]), v => ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[Indice] = unchecked((uint)v)),
                new Campo(TxtGiorniPermesso, "Giorni permesso", 0, 255, () => ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[Indice], v => ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[Indice] = (byte)v),
                new Campo(TxtGiorniBlocco, "Giorni blocco", 0, 255, () => ClsApplication.Centrale.prog.PrgCodiceGiorniBlocco[Indice], v => ClsApplication.Centrale.prog.PrgCodiceGiorniBlocco[Indice] = (byte)v),
                new Campo(TxtAttivoDa, "Attivo da", 0, 65535, () => ClsApplication.Centrale.prog.PrgCodiceAttivoDa[Indice], v => ClsApplication.Centrale.prog.PrgCodiceAttivoDa[Indice] = (ushort)v),
                new Campo(TxtAttivoA, "Attivo a", 0, 65535, () => ClsApplication.Centrale.prog.PrgCodiceAttivoA[Indice], v => ClsApplication.Centrale.prog.PrgCodiceAttivoA[Indice] = (ushort)v),
                new Campo(TxtFlags, "Opzioni", 0, 65535, () => ClsApplication.Centrale.prog.PrgCodiceFlags[Indice], v => ClsApplication.Centrale.prog.PrgCodiceFlags[Indice] = (ushort)v),
            };
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadData();
        }

        public void ReloadData()
        {
            ListUtenti = new List<ClsUtenteGrid>();
            for (int i = 0; i < ClsApplication.Centrale.MaxUtenti; i++)
            {
                ListUtenti.Add(new ClsUtenteGrid()
                {
                    Index = i,
                    Nome = ClsApplication.GetCodiceName(i).Replace("\0", "").Trim(),
                    Codice = ClsApplication.Centrale.prog.PrgCodiceNumero[i],
                    Gruppi = ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[i],
                    Uscite = ClsApplication.Centrale.prog.PrgCodiceUscite[i]
                });
            }
            GridUtenti.ItemsSource = ListUtenti;
            GridUtenti.Items.Refresh();
            // Reselects the edited row after the list is replaced, so the row is shown selected
            // again with its stored values.
            if (Indice >= 0)
                GridUtenti.SelectedIndex = Indice;
        }

        private void GridUtenti_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClsUtenteGrid riga = (ClsUtenteGrid)GridUtenti.SelectedItem;
            if (riga == null) return;
            Indice = riga.Index;
            TxtNome.Text = riga.Nome;
            // A free slot shows an empty code box instead of its formatted value.
            TxtCodice.Text = riga.Codice == 0xFFFFFFFF ? "" : riga.StringCodice;
            // Mostra calls each Campo getter, which now reads at the new Indice.
            Mostra(Campi);
            PnlModifica.IsEnabled = true;
        }

        private void TxtMaschera_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SelezionaMaschera(sender);
        }

        private void BtApplica_Click(object sender, RoutedEventArgs e)
        {
            if (Indice < 0) return;
            if (!ClsApplication.CheckStringLength(TxtNome.Text, 16, 0)) { ClsApplication.ShowMessage("Nome troppo lungo [16]", true); return; }
            // A radio code (learned by a remote) is kept as it is unless a new code is typed.
            uint codice = ClsApplication.Centrale.prog.PrgCodiceNumero[Indice];
            // The code is revalidated only when the text differs from the stored code. Saving a
            // row with its own unchanged code therefore does not trip the duplicate check.
            if (TxtCodice.Text != ClsApplication.GetStringFromCodice(codice))
            {
                // Accepts 4 to 8 characters that also pass the numeric limit check; for example,
                // 123 is too short and 123456789 is too long.
                if (!ClsApplication.CheckStringLength(TxtCodice.Text, 8, 4) || !ClsApplication.CheckValueLimits(TxtCodice.Text, 0, int.MaxValue))
                {
                    ClsApplication.ShowMessage("Codice non valido [4 - 8 cifre]", true);
                    return;
                }
                codice = ClsApplication.GetCodiceFromString(TxtCodice.Text);
                // A new code that CodicePresente reports as already in use is refused, and nothing
                // is saved.
                if (ClsApplication.CodicePresente(codice))
                {
                    ClsApplication.ShowMessage("Codice già utilizzato", true);
                    return;
                }
            }
            // Salva writes the fields only when all of them pass. On failure the code and name
            // below are not written either, so the slot stays as it was.
            if (!Salva(Campi)) return;
            ClsApplication.Centrale.prog.PrgCodiceNumero[Indice] = codice;
            // The name is fitted to the 16-character slot before it is stored.
            ClsApplication.SetCodiceName(Indice, ClsApplication.AdjustStringLength(TxtNome.Text, 16));
            ReloadData();
        }

        private void BtCancella_Click(object sender, RoutedEventArgs e)
        {
            if (Indice < 0) return;
            // Only the code number and the group mask are reset; the other fields of the slot keep
            // their values.
            ClsApplication.Centrale.prog.PrgCodiceNumero[Indice] = 0xFFFFFFFF;
            ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[Indice] = 0;
            ReloadData();
        }
    }
}
