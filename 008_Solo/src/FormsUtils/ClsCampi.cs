using Solo.Cls;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Solo.FormsUtils
{
    /// <summary>
    /// What the pages and dialogs share to show and edit programming fields: a mask box keeps
    /// its byte in Tag and shows it as GetGruppiString (boxes named "...Gruppi...") or
    /// GetUsciteString, and opens the matching selection dialog when clicked; a number box is
    /// read back only when its text lies within its limits.
    /// </summary>
    public static class ClsCampi
    {
        public static void MostraMaschera(TextBox t, byte valore)
        {
            t.Tag = valore;
            t.Text = t.Name.Contains("Gruppi") ? ClsApplication.GetGruppiString(valore) : ClsApplication.GetUsciteString(valore);
        }

        public static byte Maschera(TextBox t)
        {
            return t.Tag == null ? (byte)0 : (byte)t.Tag;
        }

        /// <summary>
        /// Opens the group or output selection for the box; a cancel leaves it unchanged.
        /// </summary>
        public static void SelezionaMaschera(object sender)
        {
            TextBox t = (TextBox)sender;
            if (t.Name.Contains("Gruppi"))
            {
                FrmSelezioneGruppi frm = new FrmSelezioneGruppi(Maschera(t));
                if (frm.ShowDialog() == true)
                    MostraMaschera(t, frm.Gruppi);
            }
            else
            {
                FrmSelezioneUscite frm = new FrmSelezioneUscite(Maschera(t));
                if (frm.ShowDialog() == true)
                    MostraMaschera(t, frm.Output);
            }
        }

        /// <summary>
        /// False, with a message naming the field and its limits, when the text is not a number
        /// from min to max.
        /// </summary>
        public static bool LeggiValore(TextBox t, string nome, int min, int max, out int valore)
        {
            valore = 0;
            if (!ClsApplication.CheckValueLimits(t.Text, min, max))
            {
                ClsApplication.ShowMessage(nome + " non valido [" + min + " - " + max + "]", true);
                t.Focus();
                return false;
            }
            valore = Convert.ToInt32(t.Text);
            return true;
        }
            /// <summary>
        /// One field of a page: its box, its limits (a mask box ignores them) and how it is read
        /// from and written to the programming.
        /// </summary>
        public class Campo
        {
            public TextBox Txt;
            public string Nome;
            public int Min;
            public int Max;
            public Func<int> Leggi;
            public Action<int> Scrivi;

            public Campo(TextBox txt, string nome, int min, int max, Func<int> leggi, Action<int> scrivi)
            {
                Txt = txt; Nome = nome; Min = min; Max = max; Leggi = leggi; Scrivi = scrivi;
            }

            /// <summary>
            /// A mask box: its byte is edited through the selection dialogs.
            /// </summary>
            public Campo(TextBox txt, Func<int> leggi, Action<int> scrivi) : this(txt, null, 0, 255, leggi, scrivi)
            {
            }
        }

        public static void Mostra(IEnumerable<Campo> campi)
        {
            foreach (Campo c in campi)
            {
                if (c.Nome == null)
                    MostraMaschera(c.Txt, (byte)c.Leggi());
                else
                    c.Txt.Text = Convert.ToString(c.Leggi());
            }
        }

        /// <summary>
        /// Checks every field first and writes them only when all are within their limits, so a
        /// rejected value changes nothing.
        /// </summary>
        public static bool Salva(IEnumerable<Campo> campi)
        {
            List<int> valori = new List<int>();
            foreach (Campo c in campi)
            {
                int v;
                if (c.Nome == null)
                    v = Maschera(c.Txt);
                else if (!LeggiValore(c.Txt, c.Nome, c.Min, c.Max, out v))
                    return false;
                valori.Add(v);
            }
            int i = 0;
            foreach (Campo c in campi)
                c.Scrivi(valori[i++]);
            return true;
        }
    }
}
