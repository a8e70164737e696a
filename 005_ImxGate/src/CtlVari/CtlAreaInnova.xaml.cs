/*
 * Holds a default opaque black background colour and, when loaded, builds a 100 by 100 ellipse
 * filled with that colour and outlined in blue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ImxGate.CtlVari
{
    /// <summary>
    /// Interaction logic for CtlAreaInnova.xaml
    /// </summary>
    public partial class CtlAreaInnova : UserControl
    {
        Color backgroundColor;
        Color separatorColor;
        Color frontColor;

        public CtlAreaInnova()
        {
            InitializeComponent();

            // Colori default
            backgroundColor = Color.FromArgb(255, 0, 0, 0);    
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The ellipse lives only in this handler's local variable, and its sizes are in
            // device-independent units.
            var ellipse = new Ellipse();

            ellipse.Fill = new SolidColorBrush(backgroundColor);
            ellipse.StrokeThickness = 2;
            ellipse.Stroke = Brushes.Blue;

            ellipse.Width = 100;
            ellipse.Height = 100;
        }
    }
}
