// Stand-in for the HandyControl package: the side menu. A SideMenuItem raises Selected when it
// is clicked (setting IsSelected alone raises nothing); the SideMenu around it keeps one item
// selected and raises SelectionChanged with that item as Info.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using HandyControl.Data;

namespace HandyControl.Controls
{
    [ContentProperty("Items")]
    public class SimpleItemsControl : Control
    {
        public SimpleItemsControl()
        {
            Items = new ObservableCollection<object>();
        }

        /// <summary>
        /// Items is the only way to give this stub its items. HandyControl's SimpleItemsControl can
        /// also take them from a bound ItemsSource.
        /// </summary>
        public Collection<object> Items { get; }
    }

    public class HeaderedSimpleItemsControl : SimpleItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(object), typeof(HeaderedSimpleItemsControl), new PropertyMetadata(null));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }

    public class SideMenu : HeaderedSimpleItemsControl
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(System.EventHandler<FunctionEventArgs<object>>), typeof(SideMenu));

        static SideMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SideMenu), new FrameworkPropertyMetadata(typeof(SideMenu)));
        }

        public SideMenu()
        {
            AddHandler(SideMenuItem.SelectedEvent, new RoutedEventHandler(Item_Selected));
        }

        public event System.EventHandler<FunctionEventArgs<object>> SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        private void Item_Selected(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is SideMenuItem item)
                RaiseEvent(new FunctionEventArgs<object>(SelectionChangedEvent, this) { Info = item });
        }

        // Clears IsSelected on every item but the given one, nested items included.
        internal void Deseleziona(SimpleItemsControl controllo, SideMenuItem tranne)
        {
            foreach (object o in controllo.Items)
            {
                if (o is SideMenuItem item)
                {
                    if (item != tranne)
                        item.IsSelected = false;
                    Deseleziona(item, tranne);
                }
            }
        }
    }

    public class SideMenuItem : HeaderedSimpleItemsControl
    {
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent(
            "Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SideMenuItem));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(SideMenuItem), new PropertyMetadata(false, IsSelected_Changed));

        static SideMenuItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SideMenuItem), new FrameworkPropertyMetadata(typeof(SideMenuItem)));
        }

        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void IsSelected_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
                return;
            for (DependencyObject p = d; p != null; p = VisualTreeHelper.GetParent(p))
            {
                if (p is SideMenu menu)
                {
                    menu.Deseleziona(menu, (SideMenuItem)d);
                    return;
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (e.Handled)
                return;
            e.Handled = true;
            IsSelected = true;
            RaiseEvent(new RoutedEventArgs(SelectedEvent, this));
        }
    }
}
