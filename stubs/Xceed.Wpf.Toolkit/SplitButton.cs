// Stand-in for Extended.Wpf.Toolkit's SplitButton: a button part showing Content that raises
// Click, and an arrow part opening DropDownContent in a drop-down (IsOpen).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.Toolkit
{
    public class SplitButton : ContentControl
    {
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register("DropDownContent", typeof(object), typeof(SplitButton));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(SplitButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));

        public object DropDownContent { get { return GetValue(DropDownContentProperty); } set { SetValue(DropDownContentProperty, value); } }
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }

        /// <summary>Raised by the button part only, not by the arrow.</summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        static readonly ControlTemplate template = BuildTemplate();

        public SplitButton()
        {
            // The template is set as a local value, so a Template from a Style cannot replace it.
            // The toolkit's control takes its look from its theme style, so a style can restyle it
            // there.
            Template = template;
            Focusable = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var button = GetTemplateChild("PART_Button") as ButtonBase;
            if (button != null)
                button.Click += (s, e) =>
                {
                    e.Handled = true;
                    IsOpen = false;
                    RaiseEvent(new RoutedEventArgs(ClickEvent, this));
                };
            var popup = GetTemplateChild("PART_Popup") as Popup;
            if (popup != null)
            {
                popup.PlacementTarget = this;
                // Only a mouse press outside or the window losing activation closes the drop-down
                // here, and Escape does nothing. The toolkit's control also closes it on Escape.
                DropDownHelper.CloseOnOutsideClick(popup, this, () => IsOpen = false);
            }
        }

        // StackPanel { Button { Content }, ToggleButton { arrow } <-> IsOpen, Popup <-> IsOpen { Border { DropDownContent } } }.
        static ControlTemplate BuildTemplate()
        {
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            var button = new FrameworkElementFactory(typeof(Button), "PART_Button");
            button.AppendChild(content);

            var arrow = new FrameworkElementFactory(typeof(Path));
            arrow.SetValue(Path.DataProperty, Geometry.Parse("M0,0 L8,0 L4,4 Z"));
            arrow.SetValue(Shape.FillProperty, Brushes.Black);
            var toggle = new FrameworkElementFactory(typeof(ToggleButton));
            toggle.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            toggle.SetBinding(ToggleButton.IsCheckedProperty, OpenBinding());
            toggle.AppendChild(arrow);

            var dropDown = new FrameworkElementFactory(typeof(ContentPresenter));
            dropDown.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(DropDownContentProperty));
            var frame = new FrameworkElementFactory(typeof(Border));
            frame.SetValue(Border.BackgroundProperty, SystemColors.MenuBrush);
            frame.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            frame.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            frame.AppendChild(dropDown);
            var popup = new FrameworkElementFactory(typeof(Popup), "PART_Popup");
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.SetBinding(Popup.IsOpenProperty, OpenBinding());
            popup.AppendChild(frame);

            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            root.AppendChild(button);
            root.AppendChild(toggle);
            root.AppendChild(popup);
            return new ControlTemplate(typeof(SplitButton)) { VisualTree = root };
        }

        static Binding OpenBinding()
        {
            return new Binding("IsOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay };
        }
    }
}
