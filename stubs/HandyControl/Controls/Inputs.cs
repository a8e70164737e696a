// Stand-in for the HandyControl package: the text inputs the suite's XAML uses (hc:TextBox,
// hc:ComboBox, hc:SearchBar) and the attached InfoElement.Placeholder that a SearchBar shows
// while it is empty.
using System.Windows;

namespace HandyControl.Controls
{
    public class TextBox : System.Windows.Controls.TextBox
    {
    }

    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }

    public class SearchBar : System.Windows.Controls.TextBox
    {
        static SearchBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchBar), new FrameworkPropertyMetadata(typeof(SearchBar)));
        }
    }

    public class InfoElement
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
            "Placeholder", typeof(string), typeof(InfoElement), new PropertyMetadata(null));

        public static void SetPlaceholder(DependencyObject element, string value)
        {
            element.SetValue(PlaceholderProperty, value);
        }

        public static string GetPlaceholder(DependencyObject element)
        {
            return (string)element.GetValue(PlaceholderProperty);
        }
    }
}
