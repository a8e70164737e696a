/*
 * A WPF card for the test view that shows either a channel or a line, chosen by IsChannel and
 * identified by ItemIndex. On load, SetData reads the name and type from the application's
 * programming tables and sets the image. SetAlarm then switches the card between an alarm look
 * with a message and the normal look.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ImxGate.CtlVari
{
    /// <summary>
    /// Logica di interazione per CtlTestRilevatore.xaml
    /// </summary>
    public partial class CtlTestRilevatore : UserControl
    {
        /// <summary>
        /// Selects which tables SetData reads: the channel tables when true, the line tables when
        /// false.
        /// </summary>
        public bool IsChannel = false;
        public int ItemIndex;
        public int TipoLinea;
        public int TipoCanale;

        public event EventHandler? CtlSelected;
        public event EventHandler? CtlRightClick;

        public string SetTooltipWarning { set => LbAlarm.ToolTip = value; }

        public string SetAlarm
        {
            set
            {
                // Any non-null value counts as an alarm, including an empty string, which gives
                // the accent border with no visible text.
                if (value != null)
                {
                    LbAlarm.Visibility = Visibility.Visible;
                    LbAlarm.Content = value;

                    Card.BorderBrush = (Brush)FindResource("AccentBrush");
                    Card.BorderThickness = new Thickness(2.0f);
                }
                else
                {
                    // Hidden rather than Collapsed, so the label keeps its layout space and the
                    // card does not resize.
                    LbAlarm.Visibility = Visibility.Hidden;
                    LbAlarm.Content = "";

                    Card.BorderBrush = (Brush)FindResource("BorderBrush");
                    Card.BorderThickness = new Thickness(1.0f);
                }
            }
        }

        public CtlTestRilevatore(bool IsChannel, int index)
        {
            InitializeComponent();

            // The "this." prefix is required because the parameter has the same name as the field.
            this.IsChannel = IsChannel;
            ItemIndex = index;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetData();
        }

        /// <summary>
        /// ItemIndex must be a valid index into PrgCanaleDispositivo or PrgLineaTipo. This method
        /// also clears the alarm label, so calling it after SetAlarm hides that message.
        /// </summary>
        public void SetData()
        {
            if (IsChannel)
            {
                LbDevice.Content = Cls.ClsApplication.GetChannelName(ItemIndex);
                TipoCanale = Cls.ClsApplication.Centrale.prog.PrgCanaleDispositivo[ItemIndex];
                ImgCanaleDispositivo.Source = Cls.ClsApplication.ImmaginePeriferica(TipoCanale);

                LbAlarm.Visibility = Visibility.Hidden;
                LbAlarm.Content = ("");
            }
            else
            {
                LbDevice.Content = Cls.ClsApplication.GetLineaName(ItemIndex);
                TipoLinea = Cls.ClsApplication.Centrale.prog.PrgLineaTipo[ItemIndex];
                // Lines always use the same image, whatever TipoLinea holds.
                ImgCanaleDispositivo.Source = Cls.ClsApplication.ImmaginePeriferica(7);

                LbAlarm.Visibility = Visibility.Hidden;
                LbAlarm.Content = ("");
            }
        }

        /// <summary>
        /// Only resets the border. A visible alarm label set by SetAlarm stays visible, but its
        /// accent border is lost.
        /// </summary>
        public void Deseleziona() {
            Card.BorderBrush = (Brush)FindResource("BorderBrush");
            Card.BorderThickness = new Thickness(1.0f);
        }
    }
}
