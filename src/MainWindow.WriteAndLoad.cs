/*
 * Writes editor canvas elements as XML "Shape" records and rebuilds them when a file is opened.
 * Each write method emits one Shape element with a Type attribute, style-derived stroke and colour
 * values, UID and Z. Geometry follows as either Points or a Coordinates box with rotation angle.
 * Path, rectangle, ellipse and text records also get a System element of values read through Prop.
 * Load resets the tool, element panel, image gallery and undo/redo history, then routes every root
 * child through MainLoadingElements, which dispatches on Type. It then sorts, reveals the canvas,
 * and records the file as the open, saved document.
 */
namespace VisualEditor
{
    using Fluent;
    using MahApps.Metro.Controls;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Xml;
    using ShapesExtension;
    using Tools;
    using Point = System.Windows.Point;
    using RadioButton = Fluent.RadioButton;
    using System.Text.RegularExpressions;
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Values come from the shape's Style setters, not from its live Stroke or Fill properties,
        /// so the path must have a Style. Attributes go on the Shape element before any child
        /// element is started, because XmlWriter only accepts attributes right after a start tag.
        /// </summary>
        private void writePathShape(XmlWriter writer, System.Windows.Shapes.Path path)
        {
            writer.WriteStartElement("Shape");
            writer.WriteAttributeString("Type", "Path");
            // Where never yields null, so the Count check below decides. The attribute is written
            // only when the style has at least one StrokeThickness setter, and then only the first
            // one is used.
            var StrokeThickness = path.Style.Setters.OfType<Setter>()
                  .Where(ss => ss.Property == Shape.StrokeThicknessProperty);
            if (StrokeThickness != null && StrokeThickness.Count() > 0)
            {
                // Math.Round uses banker's rounding and the result is formatted with the current
                // culture: 2.6 becomes "3", 2.5 becomes "2".
                writer.WriteAttributeString("Stroke", Math.Round((double)StrokeThickness.First().Value).ToString());
            }
            var color1 = path.Style.Setters.OfType<Setter>()
                   .Where(ss => ss.Property == Shape.StrokeProperty);
            if (color1 != null && color1.Count() > 0)
            {
                // Only a SolidColorBrush stroke is stored, as Color1. Color.ToString gives
                // "#AARRGGBB", so opaque red is "#FFFF0000". Other brush types leave Color1 out.
                var c1 = color1.First().Value as Brush;
                if (c1 is SolidColorBrush)
                {
                    writer.WriteAttributeString("Color1", (c1 as SolidColorBrush).Color.ToString());
                }
            }
            writer.WriteAttributeString("UID", path.Uid);
            // The cast assumes ZIndex holds an int, which is the type Panel.ZIndexProperty is
            // registered with.
            var zindex = (int)path.GetValue(Panel.ZIndexProperty);
            writer.WriteAttributeString("Z", zindex.ToString());
            var color2 = path.Style.Setters.OfType<Setter>()
                   .Where(ss => ss.Property == Shape.FillProperty);
            if (color2 != null && color2.Count() > 0)
            {
                var c2 = color2.First().Value as Brush;
                // The Brush element is written whenever a Fill setter exists. For a non-solid fill
                // it stays empty, with no Color1.
                writer.WriteStartElement("Brush");
                if (c2 is SolidColorBrush)
                {
                    writer.WriteAttributeString("Color1", (c2 as SolidColorBrush).Color.ToString());
                }
                writer.WriteEndElement();
            }
            writer.WriteStartElement("Points");
            // A path stores its geometry as the point list from GetSegment, one Point child per
            // point in order, instead of a Coordinates box.
            foreach (var p in path.GetSegment().Points)
            {
                WritePoint(p, writer);
            }
            writer.WriteEndElement();
            // The System element carries the per-shape values read through Prop. Numeric ones are
            // written with ToString, while ID, DevType and CustomNames are written as the strings
            // Prop returns.
            writer.WriteStartElement("System");
            var CCAdr = Prop.GetCCAdr(path);
            writer.WriteAttributeString("CCAdr", CCAdr.ToString());
            var CSAdr = Prop.GetCSAdr(path);
            writer.WriteAttributeString("CSAdr", CSAdr.ToString());
            var PPAdr = Prop.GetPPAdr(path);
            writer.WriteAttributeString("PPAdr", PPAdr.ToString());
            var IO = Prop.GetIO(path);
            writer.WriteAttributeString("IO", IO.ToString());
            var ID = Prop.GetID(path);
            writer.WriteAttributeString("ID", ID);
            var DevType = Prop.GetDevType(path);
            writer.WriteAttributeString("DevType", DevType);
            var CustomNames = Prop.GetCustomNames(path);
            writer.WriteAttributeString("CustomNames", CustomNames);
            writer.WriteEndElement();  //system
            writer.WriteEndElement();  //shape
        }

        /// <summary>
        /// Same layout as the path record, but the geometry is a Coordinates element of canvas
        /// position, size and rotation angle.
        /// </summary>
        private void writeRectangleShape(XmlWriter writer, System.Windows.Shapes.Rectangle rect)
        {
            writer.WriteStartElement("Shape");
            writer.WriteAttributeString("Type", "Rectangle");
            var StrokeThickness = rect.Style.Setters.OfType<Setter>()
                   .Where(ss => ss.Property == Shape.StrokeThicknessProperty);
            if (StrokeThickness != null && StrokeThickness.Count() > 0)
            {
                writer.WriteAttributeString("Stroke", Math.Round((double)StrokeThickness.First().Value).ToString());
            }
            var color1 = rect.Style.Setters.OfType<Setter>()
                   .Where(ss => ss.Property == Shape.StrokeProperty);
            if (color1 != null && color1.Count() > 0)
            {
                var c1 = color1.First().Value as Brush;
                if (c1 is SolidColorBrush)
                {
                    writer.WriteAttributeString("Color1", (c1 as SolidColorBrush).Color.ToString());
                }
            }
            writer.WriteAttributeString("UID", rect.Uid);
            var zindex = (int)rect.GetValue(Panel.ZIndexProperty);
            writer.WriteAttributeString("Z", zindex.ToString());
            var color2 = rect.Style.Setters.OfType<Setter>()
                   .Where(ss => ss.Property == Shape.FillProperty);
            if (color2 != null && color2.Count() > 0)
            {
                var c2 = color2.First().Value as Brush;
                writer.WriteStartElement("Brush");
                if (c2 is SolidColorBrush)
                {
                    writer.WriteAttributeString("Color1", (c2 as SolidColorBrush).Color.ToString());
                }
                writer.WriteEndElement();  //brush
            }
            writer.WriteStartElement("Coordinates");
            // Canvas.GetLeft and GetTop return NaN when no position was set, and NaN is then
            // written as text. Width and Height are the set values, not the rendered size.
            writer.WriteAttributeString("X", Canvas.GetLeft(rect).ToString());
            writer.WriteAttributeString("Y", Canvas.GetTop(rect).ToString());
            writer.WriteAttributeString("Width", rect.Width.ToString());
            writer.WriteAttributeString("Height", rect.Height.ToString());
            // The angle defaults to 0 when RenderTransform is not a TransformGroup, for example a
            // lone RotateTransform. Inside a group, the last RotateTransform wins: with rotations
            // of 30 and 45, "45" is written.
            var angle = 0.0;
            var transformGroup = rect.RenderTransform as TransformGroup;
            if (transformGroup != null)
            {
                foreach (var v in transformGroup.Children)
                {
                    if (v is RotateTransform)
                    {
                        angle = (v as RotateTransform).Angle;
                    }
                }
            }
            writer.WriteAttributeString("Angle", angle.ToString());
            writer.WriteEndElement();  //coordinates
            writer.WriteStartElement("System");
            var CCAdr = Prop.GetCCAdr(rect);
            writer.WriteAttributeString("CCAdr", CCAdr.ToString());
            var CSAdr = Prop.GetCSAdr(rect);
            writer.WriteAttributeString("CSAdr", CSAdr.ToString());
            var PPAdr = Prop.GetPPAdr(rect);
            writer.WriteAttributeString("PPAdr", PPAdr.ToString());
            var IO = Prop.GetIO(rect);
            writer.WriteAttributeString("IO", IO.ToString());
            var ID = Prop.GetID(rect);
            writer.WriteAttributeString("ID", ID);
            var DevType = Prop.GetDevType(rect);
            writer.WriteAttributeString("DevType", DevType);
            var CustomNames = Prop.GetCustomNames(rect);
            writer.WriteAttributeString("CustomNames", CustomNames);
            writer.WriteEndElement();  //system
            writer.WriteEndElement();  //shape
        }

        /// <summary>
        /// Ellipse records mirror rectangle records field for field, differing only in the Type
        /// value "Ellipse".
        /// </summary>
        private void writeCircleShape(XmlWriter writer, Ellipse ellipse)
        {
            writer.WriteStartElement("Shape");
            writer.WriteAttributeString("Type", "Ellipse");
            var StrokeThickness = ellipse.Style.Setters.OfType<Setter>()
                   .Where(ss => ss.Property == Shape.StrokeThicknessProperty);
            if (StrokeThickness != null && StrokeThickness.Count() > 0)
            {
                writer.WriteAttributeString("Stroke", Math.Round((double)StrokeThickness.First().Value).ToString());
            }
            var color1 = ellipse.Style.Setters.OfType<Setter>()
                   .Where(ss => ss.Property == Shape.StrokeProperty);
            if (color1 != null && color1.Count() > 0)
            {
                var c1 = color1.First().Value as Brush;
                if (c1 is SolidColorBrush)
                {
                    writer.WriteAttributeString("Color1", (c1 as SolidColorBrush).Color.ToString());
                }
            }
            writer.WriteAttributeString("UID", ellipse.Uid);
            var zindex = (int)ellipse.GetValue(Panel.ZIndexProperty);
            writer.WriteAttributeString("Z", zindex.ToString());
            var color2 = ellipse.Style.Setters.OfType<Setter>()
                   .Where(ss => ss.Property == Shape.FillProperty);
            if (color2 != null && color2.Count() > 0)
            {
                var c2 = color2.First().Value as Brush;
                writer.WriteStartElement("Brush");
                if (c2 is SolidColorBrush)
                {
                    writer.WriteAttributeString("Color1", (c2 as SolidColorBrush).Color.ToString());
                }
                writer.WriteEndElement();  //brush
            }
            writer.WriteStartElement("Coordinates");
            writer.WriteAttributeString("X", Canvas.GetLeft(ellipse).ToString());
            writer.WriteAttributeString("Y", Canvas.GetTop(ellipse).ToString());
            writer.WriteAttributeString("Width", ellipse.Width.ToString());
            writer.WriteAttributeString("Height", ellipse.Height.ToString());
            var angle = 0.0;
            var transformGroup = ellipse.RenderTransform as TransformGroup;
            if (transformGroup != null)
            {
                foreach (var v in transformGroup.Children)
                {
                    if (v is RotateTransform)
                    {
                        angle = (v as RotateTransform).Angle;
                    }
                }
            }
            writer.WriteAttributeString("Angle", angle.ToString());
            writer.WriteEndElement();  //coordinates
            writer.WriteStartElement("System");
            var CCAdr = Prop.GetCCAdr(ellipse);
            writer.WriteAttributeString("CCAdr", CCAdr.ToString());
            var CSAdr = Prop.GetCSAdr(ellipse);
            writer.WriteAttributeString("CSAdr", CSAdr.ToString());
            var PPAdr = Prop.GetPPAdr(ellipse);
            writer.WriteAttributeString("PPAdr", PPAdr.ToString());
            var IO = Prop.GetIO(ellipse);
            writer.WriteAttributeString("IO", IO.ToString());
            var ID = Prop.GetID(ellipse);
            writer.WriteAttributeString("ID", ID);
            var DevType = Prop.GetDevType(ellipse);
            writer.WriteAttributeString("DevType", DevType);
            var CustomNames = Prop.GetCustomNames(ellipse);
            writer.WriteAttributeString("CustomNames", CustomNames);
            writer.WriteEndElement();  //system
            writer.WriteEndElement();  //shape
        }

        /// <summary>
        /// A text record stores font and alignment settings as attributes and needs the label's
        /// Content to be a TextBlock, whose Text is saved. Colour comes from a Foreground style
        /// setter, since a label has no stroke or fill.
        /// </summary>
        private void writeTextShape(XmlWriter writer, Label label)
        {
            writer.WriteStartElement("Shape");
            writer.WriteAttributeString("Type", "Text");
            // FontWeight and FontStyle are written by their ToString names, for example "Bold" or
            // "Italic".
            writer.WriteAttributeString("FontFamily", label.FontFamily.ToString());
            writer.WriteAttributeString("FontSize", label.FontSize.ToString());
            writer.WriteAttributeString("FontWeight", label.FontWeight.ToString());
            writer.WriteAttributeString("FontStyle", label.FontStyle.ToString());
            writer.WriteAttributeString("HorizontalContentAlignment", label.HorizontalContentAlignment.ToString());
            writer.WriteAttributeString("VerticalContentAlignment", label.VerticalContentAlignment.ToString());
            var tb = label.Content as TextBlock;
            writer.WriteAttributeString("Text", tb.Text);
            writer.WriteAttributeString("UID", label.Uid);
            var zindex = (int)label.GetValue(Panel.ZIndexProperty);
            writer.WriteAttributeString("Z", zindex.ToString());
            // Only the first Foreground setter is used. As with shape fills, a non-solid brush
            // gives an empty Brush element.
            var color = label.Style.Setters.OfType<Setter>()
                   .Where(ss => ss.Property == Control.ForegroundProperty);
            if (color != null && color.Count() > 0)
            {
                var c = color.First().Value as Brush;
                writer.WriteStartElement("Brush");
                if (c is SolidColorBrush)
                {
                    writer.WriteAttributeString("Color1", (c as SolidColorBrush).Color.ToString());
                }
                writer.WriteEndElement();  //brush
            }
            writer.WriteStartElement("Coordinates");
            writer.WriteAttributeString("X", Canvas.GetLeft(label).ToString());
            writer.WriteAttributeString("Y", Canvas.GetTop(label).ToString());
            writer.WriteAttributeString("Width", label.Width.ToString());
            writer.WriteAttributeString("Height", label.Height.ToString());
            var angle = 0.0;
            var transformGroup = label.RenderTransform as TransformGroup;
            if (transformGroup != null)
            {
                foreach (var v in transformGroup.Children)
                {
                    if (v is RotateTransform)
                    {
                        angle = (v as RotateTransform).Angle;
                    }
                }
            }
            writer.WriteAttributeString("Angle", angle.ToString());
            writer.WriteEndElement();  //coordinates
            writer.WriteStartElement("System");
            var CCAdr = Prop.GetCCAdr(label);
            writer.WriteAttributeString("CCAdr", CCAdr.ToString());
            var CSAdr = Prop.GetCSAdr(label);
            writer.WriteAttributeString("CSAdr", CSAdr.ToString());
            var PPAdr = Prop.GetPPAdr(label);
            writer.WriteAttributeString("PPAdr", PPAdr.ToString());
            var IO = Prop.GetIO(label);
            writer.WriteAttributeString("IO", IO.ToString());
            var ID = Prop.GetID(label);
            writer.WriteAttributeString("ID", ID);
            var DevType = Prop.GetDevType(label);
            writer.WriteAttributeString("DevType", DevType);
            var CustomNames = Prop.GetCustomNames(label);
            writer.WriteAttributeString("CustomNames", CustomNames);
            writer.WriteEndElement();  //system
            writer.WriteEndElement();  //shape
        }

        /// <summary>
        /// A button link record has no Brush or System element. It stores the file name from
        /// Prop.GetButtonFilename, the inner button's text and font settings, and the usual
        /// Coordinates box.
        /// </summary>
        private void writeButtonLinkShape(XmlWriter writer, ButtonLinkBorder buttonLink)
        {
            writer.WriteStartElement("Shape");
            writer.WriteAttributeString("Type", "ButtonLink");
            writer.WriteAttributeString("ButtonFilename", Prop.GetButtonFilename(buttonLink));
            // The border's Child must be a Button, whose Content is saved through ToString as the
            // Text attribute.
            var b = buttonLink.Child as System.Windows.Controls.Button;
            writer.WriteAttributeString("Text", b.Content.ToString());
            writer.WriteAttributeString("FontFamily", b.FontFamily.ToString());
            writer.WriteAttributeString("FontSize", b.FontSize.ToString());
            writer.WriteAttributeString("FontWeight", b.FontWeight.ToString());
            writer.WriteAttributeString("FontStyle", b.FontStyle.ToString());
            writer.WriteAttributeString("HorizontalContentAlignment", b.HorizontalContentAlignment.ToString());
            writer.WriteAttributeString("VerticalContentAlignment", b.VerticalContentAlignment.ToString());
            writer.WriteAttributeString("UID", buttonLink.Uid);
            var zindex = (int)buttonLink.GetValue(Panel.ZIndexProperty);
            writer.WriteAttributeString("Z", zindex.ToString());
            writer.WriteStartElement("Coordinates");
            writer.WriteAttributeString("X", Canvas.GetLeft(buttonLink).ToString());
            writer.WriteAttributeString("Y", Canvas.GetTop(buttonLink).ToString());
            writer.WriteAttributeString("Width", buttonLink.Width.ToString());
            writer.WriteAttributeString("Height", buttonLink.Height.ToString());
            var angle = 0.0;
            var transformGroup = buttonLink.RenderTransform as TransformGroup;
            if (transformGroup != null)
            {
                foreach (var v in transformGroup.Children)
                {
                    if (v is RotateTransform)
                    {
                        angle = (v as RotateTransform).Angle;
                    }
                }
            }
            writer.WriteAttributeString("Angle", angle.ToString());
            writer.WriteEndElement(); //coordinates
            writer.WriteEndElement(); //shape
        }

        /// <summary>
        /// Writes an image record. With no target file name, the stored image path is written
        /// unchanged. With one, the image is copied next to the target file and only its bare name
        /// is stored.
        /// </summary>
        private void writeImageShape(XmlWriter writer, ImageBorder imageBorder, string filename = null)
        {
            writer.WriteStartElement("Shape");
            writer.WriteAttributeString("Type", "Image");
            var attrValue = Prop.GetImageFilename(imageBorder);
            if (filename == null)
            {
                writer.WriteAttributeString("ImageFilename", attrValue);
            }
            else
            {
                // Example: saving to C:\docs\plan.vme with image D:\pics\a.png creates
                // C:\docs\VM_plan, copies the image to C:\docs\VM_plan\a.png, and stores "a.png".
                var imagefilename = System.IO.Path.GetFileName(attrValue);
                var parent_directory = System.IO.Path.GetDirectoryName(filename);
                var new_directory = parent_directory + "\\VM_" + System.IO.Path.GetFileNameWithoutExtension(filename);
                // CreateDirectory does nothing when the folder already exists, so saving again to
                // the same file reuses it.
                System.IO.Directory.CreateDirectory(new_directory);                //create directory

                var newname = new_directory + "\\" + imagefilename;
                // Skipping the copy when the image already sits at the destination avoids copying
                // a file onto itself. Otherwise the copy overwrites any existing file of that
                // name.
                if (attrValue != newname)
                {
                    System.IO.File.Copy(attrValue, newname, true);                //copy file
                }
                writer.WriteAttributeString("ImageFilename", imagefilename);
            }
            writer.WriteAttributeString("UID", imageBorder.Uid);
            var zindex = (int)imageBorder.GetValue(Panel.ZIndexProperty);
            writer.WriteAttributeString("Z", zindex.ToString());
            writer.WriteStartElement("Coordinates");
            writer.WriteAttributeString("X", Canvas.GetLeft(imageBorder).ToString());
            writer.WriteAttributeString("Y", Canvas.GetTop(imageBorder).ToString());
            writer.WriteAttributeString("Width", imageBorder.Width.ToString());
            writer.WriteAttributeString("Height", imageBorder.Height.ToString());
            var angle = 0.0;
            var transformGroup = imageBorder.RenderTransform as TransformGroup;
            if (transformGroup != null)
            {
                foreach (var v in transformGroup.Children)
                {
                    if (v is RotateTransform)
                    {
                        angle = (v as RotateTransform).Angle;
                    }
                }
            }
            writer.WriteAttributeString("Angle", angle.ToString());
            writer.WriteEndElement();  //coordinates
            writer.WriteEndElement();  //shape
        }

        /// <summary>
        /// A stack panel record saves its background colour and, under Renames, the Name and UID of
        /// each child. It has no Z or coordinates.
        /// </summary>
        private void writeStackPanelShape(XmlWriter writer, StackPanel panel)
        {
            writer.WriteStartElement("Shape");
            writer.WriteAttributeString("Type", "StackPanel");
            writer.WriteAttributeString("UID", panel.Uid);
            var background = panel.Background;
            // The background must be a SolidColorBrush; its colour is written as Color1.
            writer.WriteAttributeString("Color1", (background as SolidColorBrush).Color.ToString());
            writer.WriteStartElement("Renames");
            // The foreach casts every child to Separator, so the panel must hold only separators.
            foreach (System.Windows.Controls.Separator s in panel.Children)
            {
                writer.WriteStartElement("String");
                writer.WriteAttributeString("Name", s.Name);
                writer.WriteAttributeString("UID", s.Uid);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();  //renames
            writer.WriteEndElement();  //shape
        }  

        /// <summary>
        /// Each coordinate is formatted with the current culture, so the decimal separator depends
        /// on system settings.
        /// </summary>
        private void WritePoint(Point p, XmlWriter writer)
        {
            writer.WriteStartElement("Point");
            writer.WriteAttributeString("X", p.X.ToString());
            writer.WriteAttributeString("Y", p.Y.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Replaces the current document with the contents of the given file. When GetXmlFromFile
        /// returns null, nothing on screen or in history is changed.
        /// </summary>
        private void Load(string filename)
        {
            // The UID counter is reset before any element is read, because loaded elements pass
            // through CountUid.
            selectedTool.UidCounter = 0;
            var xDoc = GetXmlFromFile(filename, true);
            if (xDoc != null)       // Exception, проверка на файл не извесного формата
            {
                // All clearing happens before loading, because elements are appended to
                // canvas.Children and undo entries of the previous document must not survive into
                // the new one.
                ClearCustomNamesPanel();
                RenameListDropDownButton.Header = "События";
                RenameListDropDownButtonColor.Background = Brushes.Transparent;
                // Clear
                selectedTool.SetToolType(DrawToolType.Pointer);
                selectedTool.ClearAll();
                ElementsPanel.Items.Clear();
                ImageInRibbonGallery.Items.Clear();
                CreateConnectedImageList();
                // Clear history
                UndoPanel.Items.Clear();
                HistoryUndo.Clear();
                RedoPanel.Items.Clear();
                HistoryRedo.Clear();
                UndoSplitButton.IsEnabled = false;
                UndoIcon.Opacity = 0.25;
                RedoSplitButton.IsEnabled = false;
                RedoIcon.Opacity = 0.25;
                this.UpdateButtons();
                // MainFile checkbox   
                string IsMain = xDoc.DocumentElement.Attributes["MainFile"].Value;
                if (IsMain == "yes")
                {
                    MainFileCheckBox.IsChecked = true;
                }
                else MainFileCheckBox.IsChecked = false;
                // Loading screen
                if (xDoc.DocumentElement.ChildNodes.Count > defaultLoadingScreenValue)
                {
                    // For files with more root children than defaultLoadingScreenValue, the canvas
                    // and element panel stay hidden while loading. They are made visible again
                    // after the loop in every case.
                    canvas.Visibility = Visibility.Collapsed;
                    ElementsPanel.Visibility = Visibility.Collapsed;
                }
                // Each root child is worth an equal share of 100 percent: 40 children give 2.5
                // each. With no children the division yields infinity, but the loop then never
                // runs.
                double par = (100.0 / xDoc.DocumentElement.ChildNodes.Count);
                statusprogress = 0;
                progressreport = 0;
                // Loading
                foreach (var v in xDoc.DocumentElement.ChildNodes.OfType<XmlNode>())
                {
                    // Elements go straight into the canvas, and needElements is true at this top
                    // level.
                    MainLoadingElements(v, canvas.Children, filename, true);
                    if (xDoc.DocumentElement.ChildNodes.Count > defaultLoadingScreenValue)
                    {
                        ShowProcessingProgress(par, 100);
                    }
                }
                // Sorting by Z
                SortElementsPanel();
                // Loading end
                canvas.Visibility = Visibility.Visible;
                // Sorting by Z happens after every element is added, so the element panel is
                // ordered even if the file lists shapes out of Z order.
                ElementsPanel.Visibility = Visibility.Visible;
                // Save path to settings; the autosave copy is not a recent file.
                SaveToSettings(filename == AppDomain.CurrentDomain.BaseDirectory + "temp.vme" ? null : filename, "no");
                // The opened file becomes the target for simple save. The document is marked saved
                // and the unsaved star hidden, since the canvas now matches the file.
                openedfilepath = filename;
                TitleFileNameLabel.Text = openedfilepath;
                SimpleSaveButton.IsEnabled = true;
                saved = true;
                UnsavedStarLabel.Visibility = Visibility.Hidden;
                AddtoRecentMenu(false);
                // This final report of 100 of 100 closes the progress display, including for small
                // files that reported nothing during the loop.
                ShowProcessingProgress(100, 100);
            }
        }

        /// <summary>
        /// Overload used when elements are collected into a list rather than placed on a canvas.
        /// Its branches match the canvas overload below, apart from the type of the target
        /// collection.
        /// </summary>
        private void MainLoadingElements(XmlNode x, List<FrameworkElement> collection, string filename, bool needElements)
        {
            // Every node needs a Type attribute, or Value is read from null. A Type matching no
            // branch is skipped without error.
            if (x.Attributes["Type"].Value == "Path")
            {
                // needElements is passed on for paths, ellipses, rectangles, text and groups, but
                // not for images, button links or lines.
                var path = LoadPath(x, needElements);
                collection.Add(path);
            }
            else
            if (x.Attributes["Type"].Value == "Ellipse")
            {
                var ellipse = LoadEllipse(x, needElements);
                collection.Add(ellipse);
            }
            else
            if (x.Attributes["Type"].Value == "Rectangle")
            {
                var rect = LoadRectangle(x, needElements);
                collection.Add(rect);
            }
            else
            if (x.Attributes["Type"].Value == "Text")
            {
                var label = LoadText(x, needElements);
                collection.Add(label);
            }
            else
            if (x.Attributes["Type"].Value == "Image")
            {
                var imageBorder = LoadImage(x, filename);
                // LoadImage may return null, and then nothing is added for that node.
                if (imageBorder != null)
                {
                    collection.Add(imageBorder);
                }
            }
            else
            if (x.Attributes["Type"].Value == "ButtonLink")
            {
                var butLinkBorder = LoadButtonLink(x);
                collection.Add(butLinkBorder);
            }
            else
            if (x.Attributes["Type"].Value == "StackPanel")
            {
                // The first child node holds the Renames rows written by writeStackPanelShape, one
                // per separator. The panel itself is never added to the collection; it is handed
                // to CreateNewCustomList instead.
                XmlNode rows = x.ChildNodes[0];
                StackPanel stackpanel = new StackPanel();
                Brush settedbrush = GetShapeBrushFromFile(x);
                stackpanel.Background = settedbrush;
                stackpanel.Uid = x.Attributes["UID"].Value;
                CountUid(stackpanel, false);
                foreach (XmlNode n in rows.ChildNodes)            //separator
                {
                    var separator = new System.Windows.Controls.Separator();
                    separator.Name = n.Attributes["Name"].Value;
                    separator.Uid = n.Attributes["UID"].Value;
                    stackpanel.Children.Add(separator);
                }
                // The brush must be a SolidColorBrush for its Color to be read. The channels are
                // taken apart and reassembled in A, R, G, B order, so newColor has the same
                // channels as the saved Color1.
                var c = (Color)settedbrush.GetValue(SolidColorBrush.ColorProperty);
                byte A = c.A;
                byte G = c.G;
                byte R = c.R;
                byte B = c.B;
                Color newColor = Color.FromArgb(A, R, G, B);
                CreateNewCustomList(newColor, stackpanel);
            }
            else
            if (x.Attributes["Type"].Value == "Group")
            {
                // A group node also receives the file name and needElements, so nested images and
                // shapes can be loaded the same way.
                var groupBorder = LoadGroup(x, filename, needElements);
                collection.Add(groupBorder);          //first create and then add 
            }
            else
            if (x.Attributes["Type"].Value == "Line")
            {
                // Line nodes take only the node itself; no file name or needElements flag is
                // passed.
                var polyline = LoadLine(x);
                collection.Add(polyline);
            }
        }

        /// <summary>
        /// Used by Load to place elements directly into a panel's Children, such as the canvas. The
        /// dispatch on Type and every branch match the list overload above.
        /// </summary>
        private void MainLoadingElements(XmlNode x, UIElementCollection collection, string filename, bool needElements)
        {
            if (x.Attributes["Type"].Value == "Path")
            {
                var path = LoadPath(x, needElements);
                collection.Add(path);
            }
            else
            if (x.Attributes["Type"].Value == "Ellipse")
            {
                var ellipse = LoadEllipse(x, needElements);
                collection.Add(ellipse);
            }
            else
            if (x.Attributes["Type"].Value == "Rectangle")
            {
                var rect = LoadRectangle(x, needElements);
                collection.Add(rect);
            }
            else
            if (x.Attributes["Type"].Value == "Text")
            {
                var label = LoadText(x, needElements);
                collection.Add(label);
            }
            else
            if (x.Attributes["Type"].Value == "Image")
            {
                var imageBorder = LoadImage(x, filename);
                if (imageBorder != null)
                {
                    collection.Add(imageBorder);
                }
            }
            else
            if (x.Attributes["Type"].Value == "ButtonLink")
            {
                var butLinkBorder = LoadButtonLink(x);
                collection.Add(butLinkBorder);
            }
            else
            if (x.Attributes["Type"].Value == "StackPanel")
            {
                // As in the list overload, the Renames rows become separators carrying the saved
                // Name and UID. The panel goes to CreateNewCustomList rather than into the
                // collection.
                XmlNode rows = x.ChildNodes[0];
                StackPanel stackpanel = new StackPanel();
                Brush settedbrush = GetShapeBrushFromFile(x);
                stackpanel.Background = settedbrush;
                stackpanel.Uid = x.Attributes["UID"].Value;
                CountUid(stackpanel, false);
                foreach (XmlNode n in rows.ChildNodes)            //separator
                {
                    var separator = new System.Windows.Controls.Separator();
                    separator.Name = n.Attributes["Name"].Value;
                    separator.Uid = n.Attributes["UID"].Value;
                    stackpanel.Children.Add(separator);
                }
                // The colour is rebuilt from its A, R, G and B bytes with the same values, then
                // used to create the custom list for this panel.
                var c = (Color)settedbrush.GetValue(SolidColorBrush.ColorProperty);
                byte A = c.A;
                byte G = c.G;
                byte R = c.R;
                byte B = c.B;
                Color newColor = Color.FromArgb(A, R, G, B);
                CreateNewCustomList(newColor, stackpanel);
            }
            else
            if (x.Attributes["Type"].Value == "Group")
            {
                // Group loading is given the file name so image paths inside the group can be
                // resolved against it.
                var groupBorder = LoadGroup(x, filename, needElements);
                collection.Add(groupBorder);          //first create and then add 
            }
            else
            if (x.Attributes["Type"].Value == "Line")
            {
                // A Line node is turned into a polyline by LoadLine and added without any further
                // checks.
                var polyline = LoadLine(x);
                collection.Add(polyline);
            }
        }
    }
}
