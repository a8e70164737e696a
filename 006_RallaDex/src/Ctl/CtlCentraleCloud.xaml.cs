/*
 * Displays one cloud panel as a card with name, UID and a coloured LED for its connection state.
 * The owner sets the state with ImpostaStato and clears selection with Deseleziona. A mouse click
 * toggles Selezionato and the border colour, then raises CtlSelezione.
 */
using System.Windows.Input;
using Brushes = System.Windows.Media.Brushes;

namespace RallaDex.Ctl
{
    /// <summary>
    /// Scheda di una centrale del cloud: nome, UID e stato della connessione (0 non raggiungibile,
    /// 1 via cloud 1, 2 via cloud 2, 3 da verificare). Un clic la seleziona o la deseleziona.
    /// </summary>
    public partial class CtlCentraleCloud : System.Windows.Controls.UserControl
    {
        public event EventHandler? CtlSelezione;
        public bool Selezionato = false;
        private string _uid;
        public string UID { get { return _uid; } }

        public CtlCentraleCloud(string Nome, string UID)
        {
            InitializeComponent();
            _uid = UID;
            LbNome.Content = Nome;
            LbUID.Content = UID;
        }

        /// <summary>
        /// Any value other than 1, 2 or 3 falls to the red "Non raggiungibile" branch; for example
        /// 0 or 7.
        /// </summary>
        public void ImpostaStato(byte stato)
        {
            switch (stato)
            {
                case 1:
                    Led.Fill = Brushes.LimeGreen;
                    LbStato.Content = "Raggiungibile (cloud 1)";
                    break;
                case 2:
                    Led.Fill = Brushes.LimeGreen;
                    LbStato.Content = "Raggiungibile (cloud 2)";
                    break;
                case 3:
                    Led.Fill = Brushes.Orange;
                    LbStato.Content = "Verifica in corso";
                    break;
                default:
                    Led.Fill = Brushes.Red;
                    LbStato.Content = "Non raggiungibile";
                    break;
            }
        }

        /// <summary>
        /// Raises no CtlSelezione, so an owner can clear the other cards from its handler without
        /// receiving further events.
        /// </summary>
        public void Deseleziona()
        {
            Selezionato = false;
            Bordo.BorderBrush = Brushes.LightGray;
        }

        private void Bordo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The flag flips before the event, so a handler reads the new selection state.
            Selezionato = !Selezionato;
            Bordo.BorderBrush = Selezionato ? System.Windows.SystemColors.HighlightBrush : Brushes.LightGray;
            CtlSelezione?.Invoke(this, e);
        }
    }
}
