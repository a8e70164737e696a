using System.Windows;

namespace Solo.FormProgrammazioni
{
    /// <summary>
    /// The channel dialog of the easy mode: the same window as FrmCanaleFull with only the
    /// basic fields shown; the hidden ones keep their programmed values when saving.
    /// </summary>
    public class FrmCanale : FrmCanaleFull
    {
        public FrmCanale(int Canale) : base(Canale)
        {
            PnlAvanzate.Visibility = Visibility.Collapsed;
        }
    }
}
