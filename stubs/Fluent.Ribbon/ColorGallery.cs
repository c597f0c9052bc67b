// Stand-in for Fluent.Ribbon's ColorGallery: a palette of standard colours; picking one sets
// SelectedColor, and every change of SelectedColor (picked or set from code) raises the routed
// SelectedColorChanged.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Fluent
{
    /// <summary>The palettes a ColorGallery can show; the program uses the standard colours only.</summary>
    public enum ColorGalleryMode
    {
        StandardColors
    }

    public class ColorGallery : ContentControl
    {
        static readonly Color[] standardColors =
        {
            Colors.Black, Colors.DimGray, Colors.Gray, Colors.DarkGray, Colors.Silver, Colors.LightGray, Colors.White, Colors.Brown, Colors.SaddleBrown, Colors.Tan,
            Colors.DarkRed, Colors.Red, Colors.OrangeRed, Colors.Orange, Colors.Gold, Colors.Yellow, Colors.YellowGreen, Colors.Lime, Colors.Green, Colors.DarkGreen,
            Colors.Teal, Colors.Cyan, Colors.DeepSkyBlue, Colors.Blue, Colors.Navy, Colors.Indigo, Colors.Purple, Colors.Magenta, Colors.Violet, Colors.Pink
        };

        static readonly Brush frameBrush = Brushes.Gray;
        static readonly Brush selectedFrameBrush = Brushes.DarkOrange;

        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorGallery),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ColorGallery));

        public Color? SelectedColor { get { return (Color?)GetValue(SelectedColorProperty); } set { SetValue(SelectedColorProperty, value); } }

        /// <summary>
        /// Mode is stored but never read, so the palette is always this fixed set of colours,
        /// whereas Fluent.Ribbon's ColorGallery changes which palette it shows with Mode.
        /// </summary>
        public ColorGalleryMode Mode { get; set; }

        public event RoutedEventHandler SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        readonly UniformGrid palette = new UniformGrid { Columns = 10, Margin = new Thickness(2) };

        public ColorGallery()
        {
            Focusable = false;
            foreach (Color color in standardColors)
            {
                var swatch = new Border
                {
                    Width = 16,
                    Height = 16,
                    Margin = new Thickness(1),
                    BorderThickness = new Thickness(2),
                    BorderBrush = frameBrush,
                    Background = new SolidColorBrush(color),
                    Cursor = Cursors.Hand,
                    Tag = color
                };
                swatch.MouseLeftButtonUp += (s, e) => SelectedColor = color;
                palette.Children.Add(swatch);
            }
            Content = palette;
        }

        static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gallery = (ColorGallery)d;
            foreach (Border swatch in gallery.palette.Children)
                swatch.BorderBrush = (Color)swatch.Tag == gallery.SelectedColor ? selectedFrameBrush : frameBrush;
            gallery.RaiseEvent(new RoutedEventArgs(SelectedColorChangedEvent, gallery));
        }
    }
}
