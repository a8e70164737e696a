namespace RallaDex.Ctl
{
    /// <summary>
    /// Riquadro a grandezza piena: lo stesso riquadro di CtlFileProgrammaMini, più grande.
    /// </summary>
    public class CtlFileProgramma : CtlFileProgrammaMini
    {
        public CtlFileProgramma(string Nome, int Tipo, string Percorso) : base(Nome, Tipo, Percorso)
        {
            Width = 150;
            Height = 170;
            Margin = new System.Windows.Thickness(5);
        }
    }
}
