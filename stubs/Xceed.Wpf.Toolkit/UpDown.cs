// Stand-in for Extended.Wpf.Toolkit's numeric up-downs (DoubleUpDown, ByteUpDown, IntegerUpDown):
// a text part and up/down buttons editing a nullable Value kept between Minimum and Maximum.
// One generic base holds all the logic; the three controls only fix the number type.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// Typed text is applied on Enter and when the text part loses keyboard focus (unparsable text
    /// is replaced by the current value); the buttons and the Up/Down keys step by Increment. The
    /// result is clamped to Minimum..Maximum. Every change of Value, from code or from the user,
    /// raises the routed ValueChanged. Focus, text input and pasting events of the text part bubble
    /// up to this control, so handlers attached to it see them.
    /// </summary>
    public abstract class UpDownBase<T> : ContentControl where T : struct, IComparable<T>
    {
        static readonly T Lowest = (T)typeof(T).GetField("MinValue").GetValue(null);
        static readonly T Highest = (T)typeof(T).GetField("MaxValue").GetValue(null);

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(Lowest, OnRangeChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(Highest, OnRangeChanged));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata((T)Convert.ChangeType(1, typeof(T))));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        public T? Value { get { return (T?)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public T Minimum { get { return (T)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public T Maximum { get { return (T)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public T Increment { get { return (T)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        readonly TextBox text = new TextBox { BorderThickness = new Thickness(0), VerticalContentAlignment = VerticalAlignment.Center };
        string shown = "";

        protected UpDownBase()
        {
            Focusable = false;
            IsTabStop = false;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            text.PreviewKeyDown += Text_PreviewKeyDown;
            text.LostKeyboardFocus += (s, e) => Commit();

            var buttons = new Grid { Width = 16 };
            buttons.RowDefinitions.Add(new RowDefinition());
            buttons.RowDefinitions.Add(new RowDefinition());
            buttons.Children.Add(SpinButton("M0,4 L4,0 L8,4 Z", 1));
            UIElement down = SpinButton("M0,0 L8,0 L4,4 Z", -1);
            Grid.SetRow(down, 1);
            buttons.Children.Add(down);

            var dock = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            dock.Children.Add(buttons);
            dock.Children.Add(text);
            Content = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Background = Brushes.White, Child = dock };
        }

        UIElement SpinButton(string arrow, int direction)
        {
            var button = new RepeatButton
            {
                Focusable = false,
                IsTabStop = false,
                Padding = new Thickness(0),
                Content = new Path { Data = Geometry.Parse(arrow), Fill = Brushes.Black }
            };
            button.Click += (s, e) => Step(direction);
            return button;
        }

        void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) Commit();
            else if (e.Key == Key.Up) Step(1);
            else if (e.Key == Key.Down) Step(-1);
            else return;
            e.Handled = true;
        }

        /// <summary>Applies the typed text, if the user changed it.</summary>
        void Commit()
        {
            if (text.Text == shown) return;
            double typed;
            if (double.TryParse(text.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out typed)) SetFromDouble(typed);
            ShowValue();
        }

        void Step(int direction)
        {
            // The text part takes focus first, so focus handlers see the change as the user's own.
            if (!text.IsKeyboardFocusWithin) text.Focus();
            Commit();
            double current = Value.HasValue ? ToDouble(Value.Value) : 0;
            SetFromDouble(current + direction * ToDouble(Increment));
        }

        void SetFromDouble(double d)
        {
            d = Math.Max(ToDouble(Minimum), Math.Min(ToDouble(Maximum), d));
            SetCurrentValue(ValueProperty, (T)Convert.ChangeType(d, typeof(T), CultureInfo.InvariantCulture));
        }

        void ShowValue()
        {
            shown = Value.HasValue ? Convert.ToString(Value.Value, CultureInfo.CurrentCulture) : "";
            text.Text = shown;
        }

        static double ToDouble(T v)
        {
            return Convert.ToDouble(v, CultureInfo.InvariantCulture);
        }

        static object CoerceValue(DependencyObject d, object value)
        {
            if (value == null) return null;
            var u = (UpDownBase<T>)d;
            T v = (T)value;
            if (v.CompareTo(u.Minimum) < 0) return u.Minimum;
            if (v.CompareTo(u.Maximum) > 0) return u.Maximum;
            return v;
        }

        static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var u = (UpDownBase<T>)d;
            u.ShowValue();
            u.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}

namespace Xceed.Wpf.Toolkit
{
    public class DoubleUpDown : Primitives.UpDownBase<double> { }

    public class ByteUpDown : Primitives.UpDownBase<byte> { }

    public class IntegerUpDown : Primitives.UpDownBase<int> { }
}
