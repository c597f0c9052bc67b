// Stand-in for Fluent.Ribbon's ribbon layout: IRibbonWindow, RibbonTitleBar, Ribbon, RibbonTabItem,
// RibbonGroupBox and InRibbonGallery, as far as the program and its main view use them.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace Fluent
{
    /// <summary>A window that exposes its ribbon title bar.</summary>
    public interface IRibbonWindow
    {
        RibbonTitleBar TitleBar { get; }
    }

    /// <summary>The title line: Header, then the items, side by side.</summary>
    public class RibbonTitleBar : HeaderedItemsControl
    {
        static readonly ControlTemplate template = BuildTemplate();

        public RibbonTitleBar()
        {
            Template = template;
            ItemsPanel = Layout.Row;
        }

        static ControlTemplate BuildTemplate()
        {
            var header = Layout.Presenter(HeaderProperty);
            header.SetValue(DockPanel.DockProperty, Dock.Left);
            header.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            header.SetValue(MarginProperty, new Thickness(4, 0, 4, 0));
            var items = new FrameworkElementFactory(typeof(ItemsPresenter));
            items.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(header);
            dock.AppendChild(items);
            return new ControlTemplate(typeof(RibbonTitleBar)) { VisualTree = dock };
        }
    }

    /// <summary>The ribbon: a TabControl of RibbonTabItems.</summary>
    public class Ribbon : TabControl { }

    /// <summary>A ribbon tab whose children (the group boxes) are laid out side by side.</summary>
    [ContentProperty("Groups")]
    public class RibbonTabItem : TabItem
    {
        readonly StackPanel groups = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTabItem()
        {
            Content = groups;
        }

        public UIElementCollection Groups { get { return groups.Children; } }
    }

    /// <summary>A group of ribbon controls: items side by side, Header below them.</summary>
    public class RibbonGroupBox : HeaderedItemsControl
    {
        static readonly ControlTemplate template = BuildTemplate();

        public RibbonGroupBox()
        {
            Template = template;
            ItemsPanel = Layout.Row;
        }

        static ControlTemplate BuildTemplate()
        {
            var header = Layout.Presenter(HeaderProperty);
            header.SetValue(DockPanel.DockProperty, Dock.Bottom);
            header.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            header.SetValue(TextElement.ForegroundProperty, Brushes.DimGray);
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(header);
            dock.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, Brushes.LightGray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 0));
            border.SetValue(Border.PaddingProperty, new Thickness(3));
            border.AppendChild(dock);
            return new ControlTemplate(typeof(RibbonGroupBox)) { VisualTree = border };
        }
    }

    /// <summary>A gallery in the ribbon: items wrapped into rows, scrolling vertically.</summary>
    public class InRibbonGallery : ItemsControl
    {
        static readonly ControlTemplate template = BuildTemplate();

        public InRibbonGallery()
        {
            Template = template;
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        }

        static ControlTemplate BuildTemplate()
        {
            var scroll = new FrameworkElementFactory(typeof(ScrollViewer));
            scroll.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            scroll.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scroll.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, Brushes.LightGray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(scroll);
            return new ControlTemplate(typeof(InRibbonGallery)) { VisualTree = border };
        }
    }

    /// <summary>Template pieces shared by the stand-in controls.</summary>
    internal static class Layout
    {
        /// <summary>Items side by side.</summary>
        public static readonly ItemsPanelTemplate Row = BuildRow();

        static ItemsPanelTemplate BuildRow()
        {
            var f = new FrameworkElementFactory(typeof(StackPanel));
            f.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return new ItemsPanelTemplate(f);
        }

        /// <summary>A ContentPresenter showing the templated parent's property.</summary>
        public static FrameworkElementFactory Presenter(DependencyProperty property)
        {
            var f = new FrameworkElementFactory(typeof(ContentPresenter));
            f.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(property));
            return f;
        }
    }
}
