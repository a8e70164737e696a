/*
 * Edits the miscellaneous part of the shared programming: the service deadline, the allowed code
 * attempts, and the outputs driven by code errors and by the panel tamper. ReloadData fills the
 * boxes from Centrale.prog on load and on each ProgrammingRequestEvent, which is handled only
 * while the page is loaded. DatiCorretti parses the two numbers back into prog. Output sets are
 * stored as soon as SelezionaUscite returns.
 */
using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Pagina Varie: scadenza della manutenzione (PrgServiceTimeout), da cui il test principale
    /// sottrae il contatore della centrale per mostrare i giorni rimasti; tentativi di codice
    /// permessi e uscite attivate dagli errori di codice e dal tamper della centrale.
    /// </summary>
    public partial class CtlPrgVarie : UserControl
    {
        public CtlPrgVarie()
        {
            InitializeComponent();
        }

        private void CtlPrgVarie_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ReloadData();
        }

        private void CtlPrgVarie_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
        }

        public void ReloadData()
        {
            TxtServiceTimeout.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgServiceTimeout);
            TxtProveCodicePermesse.Text = Convert.ToString(ClsApplication.Centrale.prog.PrgProveCodicePermesse);
            TxtUsciteErroriCodice.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteErroriCodice);
            TxtUsciteTamperCentrale.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgUsciteTamperCentrale);
        }

        public bool DatiCorretti()
        {
            // The limits equal the ushort range of PrgServiceTimeout. A failure shows the message
            // and returns false before the attempts are checked.
            if (ClsApplication.CheckValueLimits(TxtServiceTimeout.Text, 0, 65535))
                ClsApplication.Centrale.prog.PrgServiceTimeout = Convert.ToUInt16(TxtServiceTimeout.Text);
            else
            {
                ClsApplication.ShowMessage("Scadenza manutenzione non valida [0 - 65535]", false);
                return false;
            }
            // Checked after the deadline, so if this check fails, PrgServiceTimeout has already
            // been written. The range 0 to 255 is the byte range.
            if (ClsApplication.CheckValueLimits(TxtProveCodicePermesse.Text, 0, 255))
                ClsApplication.Centrale.prog.PrgProveCodicePermesse = Convert.ToByte(TxtProveCodicePermesse.Text);
            else
            {
                ClsApplication.ShowMessage("Tentativi codice non validi [0 - 255]", false);
                return false;
            }
            return true;
        }

        private void TxtUscite_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Every sender other than TxtUsciteErroriCodice is treated as the tamper box. The ref
            // field lets the selection go directly into prog.
            if (sender == TxtUsciteErroriCodice)
                ClsApplication.SelezionaUscite(TxtUsciteErroriCodice, ref ClsApplication.Centrale.prog.PrgUsciteErroriCodice);
            else
                ClsApplication.SelezionaUscite(TxtUsciteTamperCentrale, ref ClsApplication.Centrale.prog.PrgUsciteTamperCentrale);
        }

        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // Invoke moves the reload onto the UI thread, which owns the text boxes, and waits for
            // it to finish.
            Application.Current.Dispatcher.Invoke(new Action(() => { ReloadData(); }));
        }
    }
}
