// Stand-in for the HandyControl package: a colour picker. Its red, green and blue sliders set
// SelectedBrush (and follow it when the code sets it); OK raises Confirmed with the colour,
// Cancel raises Canceled.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using HandyControl.Data;

namespace HandyControl.Controls
{
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedBrushProperty = DependencyProperty.Register(
            "SelectedBrush", typeof(SolidColorBrush), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedBrush_Changed));

        public static readonly RoutedEvent ConfirmedEvent = EventManager.RegisterRoutedEvent(
            "Confirmed", RoutingStrategy.Bubble, typeof(EventHandler<FunctionEventArgs<Color>>), typeof(ColorPicker));

        public static readonly RoutedEvent CanceledEvent = EventManager.RegisterRoutedEvent(
            "Canceled", RoutingStrategy.Bubble, typeof(EventHandler), typeof(ColorPicker));

        private RangeBase sliderR;
        private RangeBase sliderG;
        private RangeBase sliderB;
        private bool aggiornando;

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public event EventHandler<FunctionEventArgs<Color>> Confirmed
        {
            add { AddHandler(ConfirmedEvent, value); }
            remove { RemoveHandler(ConfirmedEvent, value); }
        }

        public event EventHandler Canceled
        {
            add { AddHandler(CanceledEvent, value); }
            remove { RemoveHandler(CanceledEvent, value); }
        }

        public SolidColorBrush SelectedBrush
        {
            get { return (SolidColorBrush)GetValue(SelectedBrushProperty); }
            set { SetValue(SelectedBrushProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            sliderR = GetTemplateChild("PART_R") as RangeBase;
            sliderG = GetTemplateChild("PART_G") as RangeBase;
            sliderB = GetTemplateChild("PART_B") as RangeBase;
            foreach (RangeBase slider in new[] { sliderR, sliderG, sliderB })
            {
                if (slider != null)
                    slider.ValueChanged += Slider_ValueChanged;
            }
            if (GetTemplateChild("PART_Confirm") is ButtonBase ok)
                ok.Click += (s, e) => RaiseEvent(new FunctionEventArgs<Color>(ConfirmedEvent, this) { Info = SelectedBrush.Color });
            if (GetTemplateChild("PART_Cancel") is ButtonBase annulla)
                annulla.Click += (s, e) => RaiseEvent(new RoutedEventArgs(CanceledEvent, this));
            AggiornaSlider();
        }

        private static void SelectedBrush_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).AggiornaSlider();
        }

        private void AggiornaSlider()
        {
            if (sliderR == null || sliderG == null || sliderB == null || SelectedBrush == null)
                return;
            aggiornando = true;
            sliderR.Value = SelectedBrush.Color.R;
            sliderG.Value = SelectedBrush.Color.G;
            sliderB.Value = SelectedBrush.Color.B;
            aggiornando = false;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (aggiornando || sliderR == null || sliderG == null || sliderB == null)
                return;
            // Color.FromRgb makes the new colour fully opaque, so moving a slider drops any alpha
            // that SelectedBrush had. HandyControl's ColorPicker also edits the alpha channel and
            // keeps it.
            SelectedBrush = new SolidColorBrush(Color.FromRgb((byte)sliderR.Value, (byte)sliderG.Value, (byte)sliderB.Value));
        }
    }
}
