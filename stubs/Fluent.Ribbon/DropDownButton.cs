// Stand-in for Fluent.Ribbon's DropDownButton and SplitButton: a button part showing Header, and
// an arrow part opening the items in a drop-down (IsDropDownOpen). In DropDownButton the button
// part opens the drop-down too; in SplitButton it raises Click instead.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Fluent
{
    public class DropDownButton : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsDropDownOpen { get { return (bool)GetValue(IsDropDownOpenProperty); } set { SetValue(IsDropDownOpenProperty, value); } }

        static readonly ControlTemplate template = BuildTemplate();

        public DropDownButton()
        {
            Template = template;
            Focusable = false;
            // Choosing a menu entry or a colour in the drop-down closes it.
            AddHandler(System.Windows.Controls.MenuItem.ClickEvent, new RoutedEventHandler((s, e) => IsDropDownOpen = false));
            AddHandler(ColorGallery.SelectedColorChangedEvent, new RoutedEventHandler((s, e) => IsDropDownOpen = false));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var button = GetTemplateChild("PART_Button") as ButtonBase;
            if (button != null)
                button.Click += (s, e) =>
                {
                    e.Handled = true;
                    OnButtonClick();
                };
            var popup = GetTemplateChild("PART_Popup") as Popup;
            if (popup != null)
            {
                popup.PlacementTarget = this;
                CloseOnOutsideClick(popup, this, () => IsDropDownOpen = false);
            }
        }

        /// <summary>
        /// Fluent.Ribbon's DropDownButton is a single button that opens its drop-down; here the
        /// button part and the arrow are separate parts, and both toggle IsDropDownOpen, so the two
        /// act alike.
        /// </summary>
        protected virtual void OnButtonClick()
        {
            IsDropDownOpen = !IsDropDownOpen;
        }

        /// <summary>
        /// While popup is open, a mouse press in owner's window outside both owner and the
        /// drop-down, or the window losing activation, calls close.
        /// </summary>
        static void CloseOnOutsideClick(Popup popup, FrameworkElement owner, Action close)
        {
            Window window = null;
            MouseButtonEventHandler down = (s, e) => { if (!owner.IsMouseOver && !popup.Child.IsMouseOver) close(); };
            EventHandler deactivated = (s, e) => close();
            popup.Opened += (s, e) =>
            {
                window = Window.GetWindow(owner);
                if (window == null) return;
                window.PreviewMouseDown += down;
                window.Deactivated += deactivated;
            };
            popup.Closed += (s, e) =>
            {
                if (window == null) return;
                window.PreviewMouseDown -= down;
                window.Deactivated -= deactivated;
                window = null;
            };
        }

        // StackPanel { Button { Header }, ToggleButton { arrow } <-> IsDropDownOpen,
        // Popup <-> IsDropDownOpen { Border { items } } }.
        static ControlTemplate BuildTemplate()
        {
            var button = new FrameworkElementFactory(typeof(Button), "PART_Button");
            // The button part shows only Header, since the stub has no Icon or LargeIcon, which
            // Fluent.Ribbon's DropDownButton shows with its header.
            button.AppendChild(Layout.Presenter(HeaderProperty));

            var arrow = new FrameworkElementFactory(typeof(Path));
            arrow.SetValue(Path.DataProperty, Geometry.Parse("M0,0 L8,0 L4,4 Z"));
            arrow.SetValue(Shape.FillProperty, Brushes.Black);
            var toggle = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
            toggle.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, OpenBinding());
            toggle.AppendChild(arrow);

            var frame = new FrameworkElementFactory(typeof(Border));
            frame.SetValue(Border.BackgroundProperty, SystemColors.MenuBrush);
            frame.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            frame.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            frame.SetValue(Border.PaddingProperty, new Thickness(2));
            frame.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var popup = new FrameworkElementFactory(typeof(Popup), "PART_Popup");
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.SetBinding(Popup.IsOpenProperty, OpenBinding());
            popup.AppendChild(frame);

            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            root.AppendChild(button);
            root.AppendChild(toggle);
            root.AppendChild(popup);
            return new ControlTemplate(typeof(DropDownButton)) { VisualTree = root };
        }

        static Binding OpenBinding()
        {
            return new Binding("IsDropDownOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay };
        }
    }

    public class SplitButton : DropDownButton
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));

        /// <summary>Raised by the button part only, not by the arrow.</summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        protected override void OnButtonClick()
        {
            IsDropDownOpen = false;
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
