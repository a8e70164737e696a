// Stand-in for the HandyControl package: routed event arguments that carry one value (the menu
// item a SideMenu selected, the colour a ColorPicker confirmed).
using System.Windows;

namespace HandyControl.Data
{
    public class FunctionEventArgs<T> : RoutedEventArgs
    {
        public FunctionEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        public T Info { get; set; }
    }
}
