// Stand-in for the HandyControl package: a slider with two thumbs. ValueStart and ValueEnd stay
// within Minimum..Maximum; dragging a thumb moves its value (on the ticks when
// IsSnapToTickEnabled) without passing the other thumb; each change raises ValueChanged with the
// old and new range.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using HandyControl.Data;

namespace HandyControl.Controls
{
    public class TwoWayRangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(TwoWayRangeBase), new PropertyMetadata(0.0, Limiti_Changed));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(TwoWayRangeBase), new PropertyMetadata(10.0, Limiti_Changed, CoerceMaximum));

        public static readonly DependencyProperty ValueStartProperty = DependencyProperty.Register(
            "ValueStart", typeof(double), typeof(TwoWayRangeBase),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueStart_Changed, CoerceValore));

        public static readonly DependencyProperty ValueEndProperty = DependencyProperty.Register(
            "ValueEnd", typeof(double), typeof(TwoWayRangeBase),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueEnd_Changed, CoerceValore));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<DoubleRange>), typeof(TwoWayRangeBase));

        public event RoutedPropertyChangedEventHandler<DoubleRange> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double ValueStart
        {
            get { return (double)GetValue(ValueStartProperty); }
            set { SetValue(ValueStartProperty, value); }
        }

        public double ValueEnd
        {
            get { return (double)GetValue(ValueEndProperty); }
            set { SetValue(ValueEndProperty, value); }
        }

        private static void Limiti_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(MaximumProperty);
            d.CoerceValue(ValueEndProperty);
            d.CoerceValue(ValueStartProperty);
        }

        private static object CoerceMaximum(DependencyObject d, object value)
        {
            return Math.Max((double)value, ((TwoWayRangeBase)d).Minimum);
        }

        private static object CoerceValore(DependencyObject d, object value)
        {
            TwoWayRangeBase r = (TwoWayRangeBase)d;
            return Math.Min(Math.Max((double)value, r.Minimum), r.Maximum);
        }

        private static void ValueStart_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TwoWayRangeBase r = (TwoWayRangeBase)d;
            r.OnValueChanged(new DoubleRange((double)e.OldValue, r.ValueEnd), new DoubleRange((double)e.NewValue, r.ValueEnd));
        }

        private static void ValueEnd_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TwoWayRangeBase r = (TwoWayRangeBase)d;
            r.OnValueChanged(new DoubleRange(r.ValueStart, (double)e.OldValue), new DoubleRange(r.ValueStart, (double)e.NewValue));
        }

        protected virtual void OnValueChanged(DoubleRange oldValue, DoubleRange newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<DoubleRange>(oldValue, newValue) { RoutedEvent = ValueChangedEvent });
        }
    }

    public class RangeSlider : TwoWayRangeBase
    {
        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register(
            "TickFrequency", typeof(double), typeof(RangeSlider), new PropertyMetadata(1.0));

        public static readonly DependencyProperty IsSnapToTickEnabledProperty = DependencyProperty.Register(
            "IsSnapToTickEnabled", typeof(bool), typeof(RangeSlider), new PropertyMetadata(false));

        private Canvas traccia;
        private Thumb thumbInizio;
        private Thumb thumbFine;

        static RangeSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RangeSlider), new FrameworkPropertyMetadata(typeof(RangeSlider)));
        }

        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }

        public bool IsSnapToTickEnabled
        {
            get { return (bool)GetValue(IsSnapToTickEnabledProperty); }
            set { SetValue(IsSnapToTickEnabledProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (traccia != null)
                traccia.SizeChanged -= Traccia_SizeChanged;
            traccia = GetTemplateChild("PART_Track") as Canvas;
            thumbInizio = GetTemplateChild("PART_ThumbStart") as Thumb;
            thumbFine = GetTemplateChild("PART_ThumbEnd") as Thumb;
            if (traccia != null)
                traccia.SizeChanged += Traccia_SizeChanged;
            if (thumbInizio != null)
                thumbInizio.DragDelta += (s, e) => ValueStart = Math.Min(Trascina(ValueStart, e.HorizontalChange), ValueEnd);
            if (thumbFine != null)
                thumbFine.DragDelta += (s, e) => ValueEnd = Math.Max(Trascina(ValueEnd, e.HorizontalChange), ValueStart);
            PosizionaThumb();
        }

        protected override void OnValueChanged(DoubleRange oldValue, DoubleRange newValue)
        {
            PosizionaThumb();
            base.OnValueChanged(oldValue, newValue);
        }

        private void Traccia_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PosizionaThumb();
        }

        private double Larghezza()
        {
            if (traccia == null || thumbInizio == null)
                return 0;
            return Math.Max(0, traccia.ActualWidth - thumbInizio.ActualWidth);
        }

        private double Trascina(double valore, double spostamento)
        {
            double larghezza = Larghezza();
            if (larghezza <= 0)
                return valore;
            double nuovo = valore + spostamento / larghezza * (Maximum - Minimum);
            if (IsSnapToTickEnabled && TickFrequency > 0)
                nuovo = Minimum + Math.Round((nuovo - Minimum) / TickFrequency) * TickFrequency;
            return nuovo;
        }

        private void PosizionaThumb()
        {
            double larghezza = Larghezza();
            double ampiezza = Maximum - Minimum;
            if (thumbFine == null || ampiezza <= 0)
                return;
            Canvas.SetLeft(thumbInizio, (ValueStart - Minimum) / ampiezza * larghezza);
            Canvas.SetLeft(thumbFine, (ValueEnd - Minimum) / ampiezza * larghezza);
        }
    }
}
