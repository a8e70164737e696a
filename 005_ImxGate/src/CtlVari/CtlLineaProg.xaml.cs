/*
 * A single editable row for one programming line, whose index selects the entries it reads and
 * writes in the Centrale.prog arrays. SetData fills the name, activation, type, groups and outputs
 * on load. Clicking the groups or outputs box opens a picker seeded with the current value, and
 * the value is written back only when the dialog is confirmed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ImxGate.Cls;

namespace ImxGate.CtlVari
{
    public partial class CtlLineaProg : UserControl
    {
        /// <summary>
        /// Index into the prog arrays; it must be a valid line index, or SetData fails on load.
        /// </summary>
        public int Indice = 0;
        public bool Selezionato = false;

        public event EventHandler CtlSelected;
        public event EventHandler CtlProgramming;

        public CtlLineaProg(int IoIndex)
        {
            InitializeComponent();
            this.Indice = IoIndex;
        }
        public void SetData()
        {
            TxtCanaleNome.Text = (ClsApplication.GetLineaName(this.Indice)).Trim();
            // The stored activation and type values are used directly as combo indexes, so their
            // order must match the combo items.
            ComboAttivazione.SelectedIndex = ClsApplication.Centrale.prog.PrgLineaAttivazione[this.Indice];
            ComboTipo.SelectedIndex = ClsApplication.Centrale.prog.PrgLineaTipo[this.Indice];
            TxtGruppi.Text = ClsApplication.GetGruppiString(ClsApplication.Centrale.prog.PrgLineaGruppi[this.Indice], false);
            TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(ClsApplication.Centrale.prog.PrgLineaUscita[this.Indice]);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetData();
        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var myFrmSelGruppi = new ImxGate.FormsUtils.FrmSelezioneGruppi(ClsApplication.Centrale.prog.PrgLineaGruppi[Indice]);
            myFrmSelGruppi.ShowDialog();
            // On cancel both the stored groups and the text stay unchanged.
            if (myFrmSelGruppi.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaGruppi[Indice] = myFrmSelGruppi.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(myFrmSelGruppi.Gruppi, false);
            }
        }

        private void TxtUsciteAllarme_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var myFrmSelGruppi = new ImxGate.FormsUtils.FrmSelezioneUscite(ClsApplication.Centrale.prog.PrgLineaUscita[Indice]);
            myFrmSelGruppi.ShowDialog();
            if (myFrmSelGruppi.DialogResult == true)
            {
                ClsApplication.Centrale.prog.PrgLineaUscita[Indice] = myFrmSelGruppi.Output;
                TxtUsciteAllarme.Text = ClsApplication.GetUsciteString(myFrmSelGruppi.Output);
            }
        }
    }
}
