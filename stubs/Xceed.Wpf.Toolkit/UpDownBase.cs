// Stands in for Xceed's WPF Toolkit (Xceed.Wpf.Toolkit, not served): the base of the numeric up/down boxes, in its
// plainest working form: a text box holding a value between Minimum and Maximum; Up/Down keys step it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public abstract class UpDownBase<T> : TextBox where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null));

        public T? Value
        {
            get => (T?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public T? Minimum
        {
            get => (T?)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public T? Maximum
        {
            get => (T?)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        protected abstract bool TryParse(string text, out T value);

        protected abstract T Step(T value, int direction);

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var box = (UpDownBase<T>)d;
            if (!(baseValue is T value))
                return baseValue;
            if (box.Minimum.HasValue && value.CompareTo(box.Minimum.Value) < 0)
                return box.Minimum.Value;
            if (box.Maximum.HasValue && value.CompareTo(box.Maximum.Value) > 0)
                return box.Maximum.Value;
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDownBase<T>)d;
            string text = e.NewValue?.ToString() ?? string.Empty;
            if (box.Text != text)
                box.Text = text;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (TryParse(Text, out T value))
                Value = value;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if ((e.Key == Key.Up || e.Key == Key.Down) && Value.HasValue)
            {
                Value = Step(Value.Value, e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
        }
    }
}
