// Stand-in for Extended.Wpf.Toolkit's WatermarkTextBox: a TextBox that shows Watermark while its
// text is empty.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox));

        public object Watermark { get { return GetValue(WatermarkProperty); } set { SetValue(WatermarkProperty, value); } }

        static readonly ControlTemplate template = BuildTemplate();

        public WatermarkTextBox()
        {
            // The template is a local value, so a Style's Template setter has no effect. The
            // toolkit's control gets its template from a theme style instead.
            Template = template;
        }

        // Border > Grid { the text host, the greyed watermark shown by a trigger while Text is "" }.
        static ControlTemplate BuildTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));

            var host = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ContentHost");
            host.SetValue(FocusableProperty, false);
            host.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
            host.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
            host.SetValue(MarginProperty, new TemplateBindingExtension(PaddingProperty));

            var mark = new FrameworkElementFactory(typeof(ContentPresenter), "Watermark");
            mark.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(WatermarkProperty));
            mark.SetValue(IsHitTestVisibleProperty, false);
            mark.SetValue(OpacityProperty, 0.5);
            mark.SetValue(MarginProperty, new Thickness(3, 0, 3, 0));
            mark.SetValue(VerticalAlignmentProperty, new TemplateBindingExtension(VerticalContentAlignmentProperty));
            mark.SetValue(VisibilityProperty, Visibility.Collapsed);

            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(host);
            grid.AppendChild(mark);
            border.AppendChild(grid);

            // The watermark shows whenever Text is empty, even while the box has keyboard focus.
            // By default the toolkit's control hides it on focus unless KeepWatermarkOnGotFocus is
            // set.
            var empty = new Trigger { Property = TextProperty, Value = "" };
            empty.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible, "Watermark"));
            var t = new ControlTemplate(typeof(WatermarkTextBox)) { VisualTree = border };
            t.Triggers.Add(empty);
            return t;
        }
    }
}
