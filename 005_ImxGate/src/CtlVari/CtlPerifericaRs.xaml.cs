/*
 * A WPF card for one peripheral on a bus. It stores the address, type and firmware version, and
 * writes them into its labels once the control has loaded. Mouse input becomes selection state and
 * events: a left click toggles the highlight and raises CtlSelected, and a right click makes sure
 * the card is selected, then raises CtlRightClick. A double click raises CtlProgramming unless the
 * card is marked programmed. Opzioni controls which of two status labels is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ImxGate.CtlVari
{
    /// <summary>
    /// Logica di interazione per CtlPerifericaRs.xaml
    /// </summary>
    public partial class CtlPerifericaRs : UserControl
    {
        public int Indirizzo = 0;
        public Cls.ClsApplication.enumPeriferiche Tipo;
        public string FirmwareVersion = "";
        public string FirmwareRevision = "";

        /// <summary>
        /// Backing field for Opzioni. Assign it only through the property so the status labels stay
        /// in sync.
        /// </summary>
        private EnumOptions mOpzioni = EnumOptions.NONE;

        public bool Selezionato = false;

        public enum EnumOptions
        {
            NONE,
            WARNING,
            PROGRAMMED
        }

        public event EventHandler? CtlSelected;
        public event EventHandler? CtlProgramming;
        public event EventHandler? CtlRightClick;

        public EnumOptions Opzioni
        {
            get => mOpzioni;

            // Both labels are hidden first and then at most one is shown, so WARNING and
            // PROGRAMMED never appear together and NONE shows neither.
            set
            {
                mOpzioni = value;
                LbWarning.Visibility = Visibility.Collapsed;
                LbProgrammed.Visibility = Visibility.Collapsed;
                switch (value)
                {
                    case EnumOptions.WARNING: LbWarning.Visibility = Visibility.Visible; break;
                    case EnumOptions.PROGRAMMED: LbProgrammed.Visibility = Visibility.Visible; break;
                    default: break;
                }
            }
        }
        public string Canale
        {
            set
            {
                // An empty value clears the label instead of leaving a bare "CH " prefix. For
                // example, "3" displays "CH 3".
                if (value != "")
                    LbChannel.Content = "CH " + value;
                else
                    LbChannel.Content = "";
            }
        }

        public string TooltipWarning
        {
            set => LbWarning.ToolTip = value;
        }

        /// <summary>
        /// Only stores the values. The labels are filled by SetData when the control loads, so
        /// changing the fields later needs another SetData call to be shown.
        /// </summary>
        public CtlPerifericaRs(int Address, Cls.ClsApplication.enumPeriferiche TipoPeriferica, string Fw, string Rev)
        {
            InitializeComponent();

            Indirizzo = Address;
            Tipo = TipoPeriferica;
            FirmwareVersion = Fw;
            FirmwareRevision = Rev;
        }

        public void SetData()
        {
            LbIndirizzo.Content = Indirizzo;
            // Underscores become spaces and the text is upper-cased, so an enum name "ab_cd"
            // displays as "AB CD".
            LbDevice.Content = Tipo.ToString().ToUpper().Replace("_", " ");
            // The revision is left-padded to two digits, so Fw "1" and Rev "5" show "v 1.05".
            // Longer revisions are left unchanged.
            LbVersion.Content = "v " + FirmwareVersion + "." + FirmwareRevision.PadLeft(2, '0');

            ImgCanaleDispositivo.Source = Cls.ClsApplication.ImmaginePeriferica((int)Tipo);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetData();
        }

        /// <summary>
        /// Clears the selection and restores the thin default border without raising CtlSelected.
        /// </summary>
        public void Deseleziona()
        {
            Selezionato = false;
            Card.BorderBrush = (Brush)FindResource("BorderBrush");
            Card.BorderThickness = new Thickness(1.0f);
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only single-click releases toggle. The second release of a double click has
            // ClickCount 2 and is ignored here.
            if (e.ClickCount == 1)
            {
                Selezionato = !Selezionato;
                if (Selezionato)
                {
                    Card.BorderBrush = (Brush)FindResource("TitleBrush");
                    Card.BorderThickness = new Thickness(2.0f);
                }
                else
                {
                    Card.BorderBrush = (Brush)FindResource("BorderBrush");
                    Card.BorderThickness = new Thickness(1.0f);
                }
                // Raised on both selection and deselection, so handlers must read Selezionato to
                // tell which happened.
                CtlSelected.Invoke(this, EventArgs.Empty);
            }
        }

        private void UserControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                // A right click can only select, never deselect, so an already selected card stays
                // selected before CtlRightClick fires.
                if (!Selezionato)
                {
                    Selezionato = !Selezionato;
                    Card.BorderBrush = (Brush)FindResource("TitleBrush");
                    Card.BorderThickness = new Thickness(2.0f);
                }

                CtlRightClick.Invoke(this, EventArgs.Empty);
            }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Programmed peripherals ignore the double click and do not raise CtlProgramming.
            if (Opzioni == EnumOptions.PROGRAMMED)
                return;

            CtlProgramming.Invoke(this, EventArgs.Empty);
        }
    }
}
