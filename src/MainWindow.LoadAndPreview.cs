/*
 * Turns saved canvas XML into WPF elements, and lays out a template view of sections, devices and
 * signals. Each loader reads its node's children by position and its attributes, then sets the
 * element's position, size, rotation, Z-index, style and connection properties. Every loaded
 * element goes through CountUid, which shares selectedTool.UidCounter with the rest of the editor.
 * GetXmlFromFile validates a file against the embedded schema before any loader sees it.
 * MainStructute sizes rows from CSPults and calls NewPult once per section, passing the returned x
 * to the next section; NewPult passes y from one NewDevice call to the next.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Schema;
using Fluent;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using VisualEditor.Properties;
using VisualEditor.Tools;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataObject = System.Windows.DataObject;
using Ellipse = System.Windows.Shapes.Ellipse;
using FontFamily = System.Windows.Media.FontFamily;
using FontStyle = System.Windows.FontStyle;
using FontStyles = System.Windows.FontStyles;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace VisualEditor
{
    /// <summary>
    ///     Логика взаимодействия для MainWindow.xaml
    /// </summary>
    ///
    public partial class MainWindow : MetroWindow, IRibbonWindow
    {
        #region Хитрая херня
        /// <summary>
        /// Builds a group from a node whose first child holds the bounds and whose second child
        /// holds the members. Members are loaded through MainLoadingElements into a private canvas,
        /// so a group can contain further groups.
        /// </summary>
        private GroupBorder LoadGroup(XmlNode x, string filename, bool needElements)
        {
            
            GroupBorder rect = new GroupBorder();
            Canvas membersCanvas = new Canvas();
            
            // The group border is drawn with a transparent brush, so only its members are visible.
            rect.Style = DrawTool.CalculateBorderStyle(Brushes.Transparent);

            // Position and size come from this child node. UID and Z come from the group node
            // itself.
            XmlNode xp = x.ChildNodes[0];

            // A missing attribute throws NullReferenceException and non-numeric text throws
            // FormatException; nothing here catches either.
            Canvas.SetTop(rect, double.Parse(xp.Attributes["Y"].Value));
            Canvas.SetLeft(rect, double.Parse(xp.Attributes["X"].Value));
            rect.Height = double.Parse(xp.Attributes["Height"].Value);
            rect.Width = double.Parse(xp.Attributes["Width"].Value);
            rect.Uid = x.Attributes["UID"].Value;
            // CountUid runs before the Z-index is set. It may rename an empty or digit-less UID
            // and raises the shared counter above any number in it.
            CountUid(rect);
            rect.SetValue(Panel.ZIndexProperty, int.Parse(x.Attributes["Z"].Value));
            rect.Tag = ShapesExtension.ShapeTag.None;

            // Members are added to membersCanvas, not to the main canvas, so their Canvas
            // coordinates are relative to the group's top-left corner.
            foreach (XmlNode elem in x.ChildNodes[1])
                MainLoadingElements(elem, membersCanvas.Children, filename, needElements);

            // A disabled canvas passes no mouse or keyboard input to the members, so only the
            // group border can be hit.
            membersCanvas.IsEnabled = false;

            rect.Child = membersCanvas;

            return rect;
        }
        /// <summary>
        /// Child 0 carries the stroke colour (Color1) and child 1 carries the vertices. Stroke
        /// thickness, UID and Z are attributes of the line node.
        /// </summary>
        private Polyline LoadLine(XmlNode x)
        {
            XmlNode xp = x.ChildNodes[1];

            Brush brush = GetShapeBrushFromFile(x.ChildNodes[0]);

            Polyline line = new Polyline();
            line.Style = DrawTool.CalculatePolylineStyle(brush, double.Parse(x.Attributes["Stroke"].Value));
            line.Tag = ShapesExtension.ShapeTag.None;
            line.Uid = x.Attributes["UID"].Value;
            CountUid(line);
            line.SetValue(Panel.ZIndexProperty, int.Parse(x.Attributes["Z"].Value));

            // Vertices keep the order of the child nodes. A points node with no children gives an
            // empty polyline and no error.
            foreach (XmlNode child in xp.ChildNodes)
            {
                line.Points.Add(GetPoint(child));
            }

            return line;
        }
        /// <summary>
        /// Child 0 holds the bounds and rotation angle. Font, alignment, text and the linked file
        /// name are attributes of the link node.
        /// </summary>
        private ButtonLinkBorder LoadButtonLink(XmlNode x)
        {
            XmlNode xbv = x.ChildNodes[0];

            ButtonLinkBorder rect = new ButtonLinkBorder();

            Button button = new Button();

            // The linked file name is stored as an attached property on the border, not on the
            // button.
            Prop.SetButtonFilename(rect, x.Attributes["ButtonFilename"].Value);

            button.FontFamily = new FontFamily(x.Attributes["FontFamily"].Value);
            button.FontSize = double.Parse(x.Attributes["FontSize"].Value);
            // Only the exact texts "Left" and "Center" are matched. Any other value, including a
            // misspelt one, falls to Right, just as vertical alignment falls to Bottom.
            if (x.Attributes["HorizontalContentAlignment"].Value == "Left")
                button.HorizontalContentAlignment = HorizontalAlignment.Left;
            else if (x.Attributes["HorizontalContentAlignment"].Value == "Center")
                button.HorizontalContentAlignment = HorizontalAlignment.Center;
            else
                button.HorizontalContentAlignment = HorizontalAlignment.Right;

            if (x.Attributes["VerticalContentAlignment"].Value == "Top")
                button.VerticalContentAlignment = VerticalAlignment.Top;
            else if (x.Attributes["VerticalContentAlignment"].Value == "Center")
                button.VerticalContentAlignment = VerticalAlignment.Center;
            else
                button.VerticalContentAlignment = VerticalAlignment.Bottom;

            // Any weight other than "Bold" becomes Normal, and any style other than "Italic"
            // becomes Normal.
            if (x.Attributes["FontWeight"].Value == "Bold")
                button.FontWeight = FontWeights.Bold;
            else
                button.FontWeight = FontWeights.Normal;

            if (x.Attributes["FontStyle"].Value == "Italic")
                button.FontStyle = FontStyles.Italic;
            else
                button.FontStyle = FontStyles.Normal;
            
            button.Content = x.Attributes["Text"].Value;
            // Preview (tunnelling) events reach the tool's handlers before the button handles the
            // mouse itself, so a link button can still be selected and dragged.
            button.PreviewMouseDown += selectedTool.Butt_MouseDown;
            button.PreviewMouseMove += selectedTool.Butt_MouseMove;
            button.PreviewMouseUp += selectedTool.Butt_MouseUp;
            
            rect.Child = button;

            Canvas.SetTop(rect, double.Parse(xbv.Attributes["Y"].Value));
            Canvas.SetLeft(rect, double.Parse(xbv.Attributes["X"].Value));
            rect.Height = double.Parse(xbv.Attributes["Height"].Value);
            rect.Width = double.Parse(xbv.Attributes["Width"].Value);

            double angle = double.Parse(xbv.Attributes["Angle"].Value);

            // A rotation is added only for a non-zero angle. It turns about the centre, so a
            // 100×40 element rotates about (50, 20), which is why Width and Height are assigned
            // first.
            if (angle != 0)
            {
                var rotation = new System.Windows.Media.RotateTransform();
                rotation.CenterX = rect.Width / 2;
                rotation.CenterY = rect.Height / 2;

                var transformGroup = new System.Windows.Media.TransformGroup();

                rotation.Angle = angle;
                
                transformGroup.Children.Add(rotation);

                rect.RenderTransform = transformGroup;
            }

            // The UID is set after the size and transform, and CountUid may still rewrite it.
            rect.Uid = x.Attributes["UID"].Value;
            CountUid(rect);

            rect.SetValue(Panel.ZIndexProperty, int.Parse(x.Attributes["Z"].Value));

            rect.Style = DrawTool.CalculateBorderStyle(Brushes.Transparent);
            rect.Tag = ShapesExtension.ShapeTag.None;
            
            return rect;
        }
        /// <summary>
        /// Returns null, before any bounds are read, when the image file does not exist. Callers
        /// must therefore handle a null result.
        /// </summary>
        private ImageBorder LoadImage(XmlNode x, string filename)
        {
            XmlNode xi = x.ChildNodes[0];

            ImageBorder rect = new ImageBorder();

            Image img = new Image();

            string imagefilename = x.Attributes["ImageFilename"].Value;

            // With a canvas file name, the image is looked up in a VM_ folder next to that file.
            // For example, C:\p\plan.xml and a.png resolve to C:\p\VM_plan\a.png. Without one, the
            // stored name is used as it is.
            if (filename != null)
                imagefilename = Path.GetDirectoryName(filename) + "\\VM_" +
                                Path.GetFileNameWithoutExtension(filename)
                                + "\\" + x.Attributes["ImageFilename"].Value;

            if (File.Exists(imagefilename))
            {
                var uriSource = new Uri(imagefilename, UriKind.RelativeOrAbsolute);

                // The resolved path is stored, not the name from the XML, so the property holds a
                // full path after loading.
                Prop.SetImageFilename(rect, imagefilename);
                img.Source = BitmapFrame.Create(uriSource);
                rect.Child = img;

                // A second Image built from the same URI is added to the ribbon gallery as a 45×45
                // thumbnail. Each loaded image element adds one gallery item.
                Image img2 = new Image();
                img2.Source = BitmapFrame.Create(uriSource);
                img2.ToolTip = imagefilename;
                img2.Height = 45;
                img2.Width = 45;

                img2.MouseDown += ConnectedImage_MouseDown;

                ImageInRibbonGallery.Items.Add(img2);
            }
            else return null;
            
            Canvas.SetTop(rect, double.Parse(xi.Attributes["Y"].Value));
            Canvas.SetLeft(rect, double.Parse(xi.Attributes["X"].Value));
            rect.Height = double.Parse(xi.Attributes["Height"].Value);
            rect.Width = double.Parse(xi.Attributes["Width"].Value);

            double angle = double.Parse(xi.Attributes["Angle"].Value);

            if (angle != 0)
            {
                var rotation = new System.Windows.Media.RotateTransform();
                rotation.CenterX = rect.Width / 2;
                rotation.CenterY = rect.Height / 2;

                var transformGroup = new System.Windows.Media.TransformGroup();

                rotation.Angle = angle;
                
                transformGroup.Children.Add(rotation);

                rect.RenderTransform = transformGroup;
            }

            rect.Uid = x.Attributes["UID"].Value;
            CountUid(rect);
            
            rect.SetValue(Panel.ZIndexProperty, int.Parse(x.Attributes["Z"].Value));

            rect.Style = DrawTool.CalculateBorderStyle(Brushes.Transparent);
            rect.Tag = ShapesExtension.ShapeTag.None;

            return rect;
        }

        /// <summary>
        /// Child 0 carries the text colour, child 1 the bounds and angle, and child 2 the
        /// connection properties (addresses, IO, ID, device type, custom names).
        /// </summary>
        private Label LoadText(XmlNode x, bool needElements)
        {
            XmlNode xbv = x.ChildNodes[1];

            Brush brush = GetShapeBrushFromFile(x.ChildNodes[0]);
            XmlNode xcp = x.ChildNodes[2];

            var label = new Label()
            {
                Padding = new Thickness(0),
            };
            
            label.FontFamily = new FontFamily(x.Attributes["FontFamily"].Value);
            label.FontSize = double.Parse(x.Attributes["FontSize"].Value);
            // The text sits in a wrapping TextBlock. Horizontal alignment is therefore set both on
            // the label, which places the block, and on the block, which aligns lines inside it.
            TextBlock tb = new TextBlock();
            if (x.Attributes["HorizontalContentAlignment"].Value == "Left")
            {
                label.HorizontalContentAlignment = HorizontalAlignment.Left;
                tb.TextAlignment = TextAlignment.Left;
            }
            else if (x.Attributes["HorizontalContentAlignment"].Value == "Center")
            {
                label.HorizontalContentAlignment = HorizontalAlignment.Center;
                tb.TextAlignment = TextAlignment.Center;
            }
            else
            {
                label.HorizontalContentAlignment = HorizontalAlignment.Right;
                tb.TextAlignment = TextAlignment.Right;
            }

            if (x.Attributes["VerticalContentAlignment"].Value == "Top")
                label.VerticalContentAlignment = VerticalAlignment.Top;
            else if (x.Attributes["VerticalContentAlignment"].Value == "Center")
                label.VerticalContentAlignment = VerticalAlignment.Center;
            else
                label.VerticalContentAlignment = VerticalAlignment.Bottom;

            if (x.Attributes["FontWeight"].Value == "Bold")
                label.FontWeight = FontWeights.Bold;
            else
                label.FontWeight = FontWeights.Normal;

            if (x.Attributes["FontStyle"].Value == "Italic")
                label.FontStyle = FontStyles.Italic;
            else
                label.FontStyle = FontStyles.Normal;

            
            
            tb.TextWrapping = TextWrapping.Wrap;
            tb.Text = x.Attributes["Text"].Value;
            
            label.Content = tb;

            Canvas.SetTop(label, double.Parse(xbv.Attributes["Y"].Value));
            Canvas.SetLeft(label, double.Parse(xbv.Attributes["X"].Value));
            label.Height = double.Parse(xbv.Attributes["Height"].Value);
            label.Width = double.Parse(xbv.Attributes["Width"].Value);
            double angle = double.Parse(xbv.Attributes["Angle"].Value);

            if (angle != 0)
            {
                var rotation = new System.Windows.Media.RotateTransform();
                rotation.CenterX = label.Width / 2;
                rotation.CenterY = label.Height / 2;

                var transformGroup = new System.Windows.Media.TransformGroup();

                rotation.Angle = angle;
                
                transformGroup.Children.Add(rotation);

                label.RenderTransform = transformGroup;
            }

            // byte.Parse accepts only 0–255. A larger value throws OverflowException and aborts
            // this element's load.
            Prop.SetCCAdr(label, byte.Parse(xcp.Attributes["CCAdr"].Value));
            Prop.SetCSAdr(label, byte.Parse(xcp.Attributes["CSAdr"].Value));
            Prop.SetPPAdr(label, byte.Parse(xcp.Attributes["PPAdr"].Value));
            Prop.SetIO(label, byte.Parse(xcp.Attributes["IO"].Value));
            Prop.SetID(label, xcp.Attributes["ID"].Value);
            Prop.SetDevType(label, xcp.Attributes["DevType"].Value);
            Prop.SetCustomNames(label, xcp.Attributes["CustomNames"].Value);
            label.Uid = x.Attributes["UID"].Value;
            CountUid(label);

            label.SetValue(Panel.ZIndexProperty, int.Parse(x.Attributes["Z"].Value));

            // The colour from child 0 becomes the label's control style, which is what colours the
            // text.
            label.Style = DrawTool.CalculateControlStyle(brush);
            label.Tag = ShapesExtension.ShapeTag.None;

            // A non-zero CCAdr makes the element half transparent. Only when needElements is true
            // is it also registered with MakeItemsForElementsPanel, so loads that pass false skip
            // the panel.
            if ((byte.Parse(xcp.Attributes["CCAdr"].Value)) > 0)
            {
                label.Opacity = 0.5;
                if (needElements)
                    MakeItemsForElementsPanel(label);
            }

            return label;
        }

        /// <summary>
        /// The stroke colour is read from Color1 on the rectangle node itself, while the fill comes
        /// from child 0. Child 1 holds bounds and angle, and child 2 holds connection properties.
        /// </summary>
        private Rectangle LoadRectangle(XmlNode x, bool needElements)
        {
            double stroke = double.Parse(x.Attributes["Stroke"].Value);

            Brush strokeBrush = GetShapeBrushFromFile(x);

            XmlNode xbv = x.ChildNodes[1];

            Brush brush = GetShapeBrushFromFile(x.ChildNodes[0]);
            XmlNode xcp = x.ChildNodes[2];

            Rectangle rect = new Rectangle();

            Canvas.SetTop(rect, double.Parse(xbv.Attributes["Y"].Value));
            Canvas.SetLeft(rect, double.Parse(xbv.Attributes["X"].Value));
            rect.Height = double.Parse(xbv.Attributes["Height"].Value);
            rect.Width = double.Parse(xbv.Attributes["Width"].Value);
            double angle = double.Parse(xbv.Attributes["Angle"].Value);

            if (angle != 0)
            {
                var rotation = new System.Windows.Media.RotateTransform();
                rotation.CenterX = rect.Width / 2;
                rotation.CenterY = rect.Height / 2;

                var transformGroup = new System.Windows.Media.TransformGroup();

                rotation.Angle = angle;
                
                transformGroup.Children.Add(rotation);

                rect.RenderTransform = transformGroup;
            }

            Prop.SetCCAdr(rect, byte.Parse(xcp.Attributes["CCAdr"].Value));
            Prop.SetCSAdr(rect, byte.Parse(xcp.Attributes["CSAdr"].Value));
            Prop.SetPPAdr(rect, byte.Parse(xcp.Attributes["PPAdr"].Value));
            Prop.SetIO(rect, byte.Parse(xcp.Attributes["IO"].Value));
            Prop.SetID(rect, xcp.Attributes["ID"].Value);
            Prop.SetDevType(rect, xcp.Attributes["DevType"].Value);
            Prop.SetCustomNames(rect, xcp.Attributes["CustomNames"].Value);
            rect.Uid = x.Attributes["UID"].Value;
            CountUid(rect);

            rect.SetValue(Panel.ZIndexProperty, int.Parse(x.Attributes["Z"].Value));

            // Fill, stroke brush and thickness are combined into one style. Opacity set below is
            // applied directly, on top of that style.
            rect.Style = DrawTool.CalculateShapeStyle(brush, strokeBrush, stroke);
            rect.Tag = ShapesExtension.ShapeTag.None;

            if ((byte.Parse(xcp.Attributes["CCAdr"].Value)) > 0)
            {
                rect.Opacity = 0.5;
                if (needElements)
                    MakeItemsForElementsPanel(rect);
            }

            return rect;
        }
        /// <summary>
        /// Same layout as LoadRectangle: stroke colour on the node, fill in child 0, bounds in
        /// child 1, connection properties in child 2.
        /// </summary>
        private Ellipse LoadEllipse(XmlNode x, bool needElements)
        {
            double stroke = double.Parse(x.Attributes["Stroke"].Value);

            Brush strokeBrush = GetShapeBrushFromFile(x);

            XmlNode xbv = x.ChildNodes[1];

            Brush brush = GetShapeBrushFromFile(x.ChildNodes[0]);
            XmlNode xcp = x.ChildNodes[2];

            Ellipse el = new Ellipse();

            Canvas.SetTop(el, double.Parse(xbv.Attributes["Y"].Value));
            Canvas.SetLeft(el, double.Parse(xbv.Attributes["X"].Value));
            el.Height = double.Parse(xbv.Attributes["Height"].Value);
            el.Width = double.Parse(xbv.Attributes["Width"].Value);
            double angle = double.Parse(xbv.Attributes["Angle"].Value);

            if (angle != 0)
            {
                var rotation = new System.Windows.Media.RotateTransform();
                rotation.CenterX = el.Width / 2;
                rotation.CenterY = el.Height / 2;

                var transformGroup = new System.Windows.Media.TransformGroup();

                rotation.Angle = angle;
                
                transformGroup.Children.Add(rotation);

                el.RenderTransform = transformGroup;
            }

            Prop.SetCCAdr(el, byte.Parse(xcp.Attributes["CCAdr"].Value));
            Prop.SetCSAdr(el, byte.Parse(xcp.Attributes["CSAdr"].Value));
            Prop.SetPPAdr(el, byte.Parse(xcp.Attributes["PPAdr"].Value));
            Prop.SetIO(el, byte.Parse(xcp.Attributes["IO"].Value));
            Prop.SetID(el, xcp.Attributes["ID"].Value);
            Prop.SetDevType(el, xcp.Attributes["DevType"].Value);
            Prop.SetCustomNames(el, xcp.Attributes["CustomNames"].Value);
            el.Uid = x.Attributes["UID"].Value;
            CountUid(el);

            el.SetValue(Panel.ZIndexProperty, int.Parse(x.Attributes["Z"].Value));

            el.Style = DrawTool.CalculateShapeStyle(brush, strokeBrush, stroke);
            el.Tag = ShapesExtension.ShapeTag.None;
            
            if ((byte.Parse(xcp.Attributes["CCAdr"].Value)) > 0)
            {
                el.Opacity = 0.5;
                if (needElements)
                    MakeItemsForElementsPanel(el);
            }

            return el;
        }

        /// <summary>
        /// Child 1 here holds polygon vertices, not bounds. The shape has no X, Y, size or angle of
        /// its own, and its position comes entirely from the point coordinates.
        /// </summary>
        private System.Windows.Shapes.Path LoadPath(XmlNode x, bool needElements)
        {
            double stroke = double.Parse(x.Attributes["Stroke"].Value);

            Brush strokeBrush = GetShapeBrushFromFile(x);

            XmlNode xbv = x.ChildNodes[1];

            PointCollection myPointCollection = new PointCollection();

            foreach (XmlNode child in xbv.ChildNodes)
                myPointCollection.Add(GetPoint(child));

            var myPolyLineSegment = new PolyLineSegment { Points = myPointCollection };

            PathFigure pf = new PathFigure();
            // The figure starts at the first vertex and is closed back to it. A points node with
            // no children makes this index throw ArgumentOutOfRangeException.
            pf.StartPoint = myPointCollection[0];
            pf.IsClosed = true;
            pf.Segments.Add(myPolyLineSegment);

            PathGeometry pg = new PathGeometry();
            pg.Figures.Add(pf);

            Brush brush = GetShapeBrushFromFile(x.ChildNodes[0]);
            XmlNode xcp = x.ChildNodes[2];

            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();

            Prop.SetCCAdr(path, byte.Parse(xcp.Attributes["CCAdr"].Value));
            Prop.SetCSAdr(path, byte.Parse(xcp.Attributes["CSAdr"].Value));
            Prop.SetPPAdr(path, byte.Parse(xcp.Attributes["PPAdr"].Value));
            Prop.SetIO(path, byte.Parse(xcp.Attributes["IO"].Value));
            Prop.SetID(path, xcp.Attributes["ID"].Value);
            Prop.SetDevType(path, xcp.Attributes["DevType"].Value);
            Prop.SetCustomNames(path, xcp.Attributes["CustomNames"].Value);
            path.Uid = x.Attributes["UID"].Value;
            CountUid(path);

            path.SetValue(Panel.ZIndexProperty, int.Parse(x.Attributes["Z"].Value));

            // Paths use the rectangle style helper rather than CalculateShapeStyle, with the same
            // fill, stroke brush and thickness arguments.
            path.Style = DrawTool.CalculateRectangleStyle(brush, strokeBrush, stroke);
            path.Tag = ShapesExtension.ShapeTag.None;
            path.Data = pg;

            if ((byte.Parse(xcp.Attributes["CCAdr"].Value)) > 0)
            {
                path.Opacity = 0.5;
                if (needElements)
                    MakeItemsForElementsPanel(path);
            }

            return path;
        }

        /// <summary>
        /// Keeps UidCounter above the largest number found in loaded UIDs, so new UIDs do not
        /// repeat them. An empty UID becomes Loaded plus the next number; a UID with no digits gets
        /// the next number appended. With rename false (an event table, which devices name by its
        /// Uid) the Uid is only counted and never changed.
        /// </summary>
        private void CountUid(FrameworkElement element, bool rename = true)
        {
            // With rename false, a UID without digits, including an empty one, is left as it is
            // and does not touch the counter.
            if (!rename && Regex.Match(element.Uid, @"\d+").Value == "") { return; }
            if (element.Uid == "")
            {
                // For an empty UID with the counter at 5, the counter becomes 6 and the UID
                // becomes "Loaded6".
                selectedTool.UidCounter++;
                element.Uid = ("Loaded" + selectedTool.UidCounter);
            }
            else
            {
                // Only the first run of digits counts. "Rect12a7" yields 12, so a counter at 5
                // becomes 13, while a counter at 20 stays 20.
                string u = Regex.Match(element.Uid, @"\d+").Value;

                if (u == "")
                {
                    // A digit-less UID keeps its text and gets the incremented counter appended,
                    // e.g. "Button" with counter 5 becomes "Button6".
                    selectedTool.UidCounter++;
                    element.Uid = (element.Uid + selectedTool.UidCounter);
                }
                else
                {
                    // A digit run beyond the int range makes int.Parse throw OverflowException.
                    int n = int.Parse(u);

                    if (n >= selectedTool.UidCounter)
                        selectedTool.UidCounter = n + 1;
                }
            }
        }

        private Point GetPoint(XmlNode x)
        {
            return (new Point
            {
                X = double.Parse(x.Attributes["X"].Value),
                Y = double.Parse(x.Attributes["Y"].Value)
            });
        }

        /// <summary>
        /// Color1 may be any text ColorConverter accepts, such as a named colour or #AARRGGBB. Text
        /// it cannot parse throws, and a missing attribute throws NullReferenceException.
        /// </summary>
        private Brush GetShapeBrushFromFile(XmlNode node)
        {
            return (new SolidColorBrush(
                (Color) ColorConverter.ConvertFromString(node.Attributes["Color1"].Value)));
        }

        /// <summary>
        /// Returns a schema-validated copy of the file, or null on any load or validation failure.
        /// showErrors decides whether the full exception text is shown in a message box.
        /// </summary>
        private XmlDocument GetXmlFromFile(string filename, bool showErrors = true)
        {
            XmlDocument vec = new XmlDocument();
            XmlDocument fileVec = new XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched while it
            // is parsed.
            fileVec.XmlResolver = null;
            XmlDocument schema = new XmlDocument();
            // The schema text is embedded in the application's resources and is added for the
            // no-namespace target.
            schema.LoadXml(Properties.Resources.CanvasFileXMLSchema);
            XmlReaderSettings readerSetting = new XmlReaderSettings();
            readerSetting.Schemas.Add(null, new XmlNodeReader(schema));
            readerSetting.ValidationType = ValidationType.Schema;
            readerSetting.ConformanceLevel = ConformanceLevel.Auto;
            readerSetting.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;

            try
            {
                fileVec.Load(filename);
                // The loaded document is read again through a validating reader, and the second
                // document is the one returned. A schema error throws during vec.Load and lands in
                // the catch below.
                using (XmlReader reader = XmlReader.Create(new XmlNodeReader(fileVec), readerSetting))
                    vec.Load(reader);
                return vec;
            }
            catch (Exception e)
            {
                if (showErrors)
                    MessageBox.Show(e.ToString());
                return null;
            }
        }

        private void MainStructute(BackgroundWorker worker, String Template, Canvas cnvs)
        {
            #region получение параметров
            // Section width is integer division of 235 by sections plus one, so 4 sections give
            // 47. The spare half-widths are left as margins.
            int SectionWidth = 235 / (CSPults.Count + 1);
            int SectionMaxHeight = 0;

            // Counts non-default signals placed on the current icon row. A row holds four in the
            // Iconic and Multi templates.
            byte NotFullConnectors;
            int rowCount;

            foreach (SectionPult section in CSPults)
            {
                // Each section starts with one row for its own title.
                rowCount = 1;

                foreach (Device device in section.Devices)
                {
                    // Each device adds one row, or two in Iconic/Multi, where the second takes the
                    // first row of up to four signals.
                    rowCount++;
                    if (Template == "Iconic" || Template == "Multi")
                        rowCount++;

                    NotFullConnectors = 0;

                    // Four IO names share one address: index i belongs to address device.Addr +
                    // i/4. So i = 6 on a device at address 10 is checked under address 11.
                    for (byte i = 0; i < device.IONames.Length; i++)
                    {

                        // Only IO names that SearchDefaultIOStrings does not report as default
                        // take space.
                        if (!(SearchDefaultIOStrings(Convert.ToString(section.Addr),
                            Convert.ToString(device.Addr + (i >> 2)), device.IONames[i])))
                        {
                            // In Iconic/Multi a fifth, ninth and so on signal opens a new row. For
                            // 1–4 signals no extra row is added, and for 5–8 one is added. In
                            // other templates every signal gets its own row.
                            if (Template == "Iconic" || Template == "Multi")
                            {
                                // не больше 4 на строку
                                if (NotFullConnectors == 4)
                                {
                                    rowCount++;
                                    NotFullConnectors = 0;
                                }
                            }
                            else
                                rowCount++;
                            NotFullConnectors++;
                        }
                    }
                }
                if (rowCount > SectionMaxHeight)
                    SectionMaxHeight = rowCount;
            }
            // From here SectionMaxHeight holds the row height, not a row count. 332 is divided by
            // the tallest section's rows plus four, so 12 rows give 332 / 16 = 20.
            SectionMaxHeight = 332 / (SectionMaxHeight + 4);

            // The first section starts half a section width in. With width 47 that is 23.5.
            var leftpoint = SectionWidth * 0.5;
            foreach (SectionPult section in CSPults)
            {
                // devs and IOss are parallel lists: IOss[k] holds the signal shapes of the device
                // in devs[k]. NewPult relies on that pairing by index.
                ArrayList devs = new ArrayList();

                ArrayList IOss = new ArrayList();
                foreach (Device device in section.Devices)
                {

                    ArrayList IOs = new ArrayList();
                    for (byte i = 0; i < device.IONames.Length; i++)
                    {
                        // Address and type come from the IO index: i = 6 gives address Addr + 1
                        // and type 6 & 3 = 2.
                        byte addr = (byte)(device.Addr + (i >> 2));
                        byte typ = (byte)(i & 0x3);
                        FrameworkElement signalShape;

                        // In Iconic/Multi, types 0 and 1 are drawn as ellipses and types 2 and 3
                        // as rectangles. Other templates always use rectangles.
                        if (Template == "Iconic" || Template == "Multi")
                        {
                            if (typ <= 1)
                                signalShape = new Ellipse();
                            else
                                signalShape = new Rectangle();
                        }
                        else
                            signalShape = new Rectangle();

                        // Every generated shape carries the controller address CCadr. This address
                        // keeps generated shapes apart from elements loaded with CCAdr 0.
                        Prop.SetCCAdr(signalShape, CCadr);
                        Prop.SetCSAdr(signalShape, section.Addr);
                        Prop.SetPPAdr(signalShape, addr);
                        Prop.SetIO(signalShape, typ);
                        Prop.SetDevType(signalShape, "IINP");
                        Prop.SetID(signalShape, device.IONames[i]);
                        //По умолчанию ничего не рисуется, кроме
                        //тех случаев, когда стоят не дефолтные.
                        if (!(SearchDefaultIOStrings(Convert.ToString(section.Addr),
                                Convert.ToString(device.Addr + (i >> 2)), device.IONames[i])))
                        {

                            // Every IO shape gets its properties, but only non-default ones are
                            // added to the list, so a device may end up with an empty list.
                            IOs.Add(signalShape);
                        }
                    }

                    IOss.Add(IOs);

                    // The device itself is a DINF rectangle with IO 4, which sits outside the 0–3
                    // range used by signals, at the device's base address.
                    var deviceRect = new Rectangle();
                    Prop.SetCCAdr(deviceRect, CCadr);
                    Prop.SetCSAdr(deviceRect, section.Addr);
                    Prop.SetPPAdr(deviceRect, device.Addr);
                    Prop.SetIO(deviceRect, 4);
                    Prop.SetDevType(deviceRect, "DINF");
                    Prop.SetID(deviceRect, device.Name);
                    devs.Add(deviceRect);
                }



                // The section rectangle uses PPAdr 0 and IO 4. NewPult sizes and places it and
                // shows its ID as the section title.
                var CSrect = new Rectangle();
                Prop.SetCCAdr(CSrect, CCadr);
                Prop.SetCSAdr(CSrect, section.Addr);
                Prop.SetPPAdr(CSrect, 0);
                Prop.SetIO(CSrect, 4);
                Prop.SetDevType(CSrect, "DINF");
                Prop.SetID(CSrect, section.Name);
                // NewPult returns the x where the next section starts.
                leftpoint = NewPult(leftpoint, CSrect, devs, IOss, SectionMaxHeight, SectionWidth, Template, cnvs);

            }
            #endregion Получение параметров и рисование панелей и устройств
        }

        /// <summary>
        /// Draws one section: its background rectangle, an optional title label, and then each
        /// device through NewDevice. It returns x advanced by one section width.
        /// </summary>
        private double NewPult(double x, Rectangle rect, ArrayList Device_List, ArrayList IOsLists,
            int SectionHeight, int SectionWidth, string Template, Canvas cnvs)
        {

            #region Определение начального Х и линии для отрисовки секции

            // The baseline is two rows above the bottom of the 332-high area, so a row height of
            // 20 gives y = 292. Everything in the section is placed upward from there.
            double y = 332 - (SectionHeight * 2);
            // у высоты изначально половина, субтитры будут выше пульта
            int unitpolukadr = (int)(SectionHeight * 1.5);

            // счетчик сколько всего линий по высоте в кадре
            int sops = 1;

            if (Template == "Iconic" || Template == "Multi")
            {
                // алгоритм для символики
                foreach (ArrayList IOs in IOsLists)
                {
                    // Each device counts two rows, plus one for every further group of four
                    // signals. 9 signals go 9→5→1, adding 2.
                    sops += 2;

                    int devioslines = IOs.Count;
                    while (devioslines > 4)
                    {
                        devioslines -= 4;
                        sops += 1;
                    }
                }
                // высота  КС
                sops *= SectionHeight;
                // смещение по Y, высоту 
                rect.SetValue(Canvas.TopProperty, y - (unitpolukadr));
                // In Iconic/Multi the section rectangle is only 1.5 rows tall, e.g. 30 for row
                // height 20, and sits directly above the baseline.
                rect.Height = unitpolukadr;
            }
            else
            {
                // алгоритм для обыкновенных сигналов
                foreach (ArrayList IOs in IOsLists)
                {
                    // In plain templates each device adds one row plus one per signal. Starting at
                    // 30 with row height 20, devices with 2 and 0 signals give 30 + 60 + 20 = 110.
                    unitpolukadr += SectionHeight + (SectionHeight * IOs.Count);
                }

                // высота  КС
                sops = unitpolukadr + 2;
                // смещение по Y, высоту 
                rect.SetValue(Canvas.TopProperty, y - unitpolukadr - 2);
                // The rectangle grows two pixels beyond the counted rows: 112 tall, with top at
                // 292 − 110 − 2 = 180.
                rect.Height = unitpolukadr + 2;
            }

            rect.SetValue(Canvas.LeftProperty, x);
            rect.Width = SectionWidth;

            // Both templates give the section TemplateCS_Brush fill and a one-pixel black outline.
            if (Template == "Iconic" || Template == "Multi")
            {
                rect.Style = DrawTool.CalculateShapeStyle(TemplateCS_Brush,
                    Brushes.Black, 1);
            }
            else
            {
                rect.Style = DrawTool.CalculateShapeStyle(TemplateCS_Brush,
                    Brushes.Black, 1);
            }

            rect.Tag = ShapesExtension.ShapeTag.None;

            // The cursor is copied from the main canvas even when cnvs is a different canvas.
            rect.Cursor = canvas.Cursor;

            // Half opacity matches how loaded elements with a non-zero CCAdr are shown.
            rect.Opacity = 0.5;

            cnvs.Children.Add(rect);

            // смещение в области секции для отрисовки субтитров
            y -= (SectionHeight / 2);

            #endregion Определение начального Х и линии для отрисовки секции

            // A title label is drawn only when the section has a non-empty ID.
            if ("" != Prop.GetID(rect) && null != Prop.GetID(rect))
            {
                var label = new Label();

                // Font size is the smaller of the width-based size (1.42 times the width over
                // CSTextLength) and the row height minus 4.
                int stringSize = (int)(SectionWidth * 1.42 / CSTextLength);
                // Font size may not exceed the row height minus 4. Width 47 with CSTextLength 10
                // gives (int)6.67 = 6, under the limit of 16 for a row of 20.
                int accessibleSize = SectionHeight - 4;
                int currentSize = accessibleSize;

                if (stringSize < accessibleSize)
                {

                    currentSize = stringSize;

                }

                if (Template == "Iconic" || Template == "Multi")
                {
                    // Iconic/Multi nearly doubles the size, still capped at the row limit: 6
                    // becomes 11, well under 16.
                    currentSize = (currentSize * 2) - 1;
                    if (currentSize > accessibleSize)
                        currentSize = accessibleSize;

                    label.FontFamily = new FontFamily("Calibri");
                }
                else
                    label.FontFamily = new FontFamily("Courier New");

                label.FontSize = currentSize;
                label.FontWeight = FontWeights.Bold;
                label.FontStyle = FontStyles.Normal;
                label.Padding = new Thickness(0);


                TextBlock tb = new TextBlock();
                tb.TextWrapping = TextWrapping.Wrap;
                tb.Text = Prop.GetID(rect);
                label.Content = tb;
                label.Tag = ShapesExtension.ShapeTag.None;
                label.Style = DrawTool.CalculateControlStyle(Brushes.Black);
                // Width minus 6, together with labelx = x + 3, leaves a 3-pixel margin on each
                // side of the title.
                label.Width = SectionWidth - 6;
                label.Height = SectionHeight;

                // y has already been raised by half a row (292 → 282 for row 20), so the title's
                // top is at 262.
                double labely = y - label.Height;
                double labelx = x + 3;

                if (Template == "Iconic" || Template == "Multi")
                {
                    // Iconic/Multi makes the title 1.5 rows tall after labely has been fixed. The
                    // label keeps the same top and extends half a row lower (to 292 rather than
                    // 282), with 2-pixel margins.
                    label.Height = SectionHeight * 1.5;
                    labelx = x + 2;
                    label.Width = SectionWidth - 4;
                }

                label.SetValue(Canvas.TopProperty, labely);
                label.SetValue(Canvas.LeftProperty, labelx);
                label.Cursor = canvas.Cursor;
                cnvs.Children.Add(label);
            }
            // sectioncounter grows once per drawn section, whether or not a title was added.
            sectioncounter += 1;

            // смещение для отрисовки КС

            y -= SectionHeight;
            // Before the device loop y moves up another full row (282 → 262 for row 20). Each
            // NewDevice call receives the current y and returns the y for the next device.
            int counter = 0;

            foreach (Rectangle deviceRect in Device_List)
            {
                // counter picks the signal list paired with this device rectangle, in the order
                // MainStructute built them.
                y = NewDevice(x, y, deviceRect, (ArrayList)IOsLists[counter], SectionHeight, SectionWidth, Template,
                    cnvs);
                counter++;
            }
            // The next section starts one section width to the right, e.g. 23.5 + 47 = 70.5.
            x += SectionWidth;
            return x;
        }

        #endregion Хитрая херня

    }
}
