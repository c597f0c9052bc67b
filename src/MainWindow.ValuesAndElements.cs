/*
 * Applies the values typed or picked in the ribbon's property fields to the elements selected on
 * the canvas, and keeps a list of addressed devices in ElementsPanel. Each change handler first
 * checks selectedTool and its Selection, adds a HistoryItem through SelectedTool_AddHistoryAction,
 * and only then writes the new value to the element or to its attached properties through Prop.
 * Address and name changes go through MakeItemsForElementsPanel, which removes and re-adds the
 * element's panel entry; the Uid that the element and its entry share is what links them. Clicking
 * an entry looks up the canvas child with that Uid and selects it. Setting a control's Tag before
 * writing its value makes the change handlers treat the write as user input.
 */
using Fluent;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using VisualEditor.Tools;
using System.ComponentModel;

namespace VisualEditor
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, IRibbonWindow
    {
        /// <summary>
        /// Внутренние функции
        /// </summary>
        #region
        /// <summary>
        /// Функция реагирует на смещение отображаемого в ватермарке шрифта по умолчанию.
        /// В случае если шрифт не был введен, а был выбран, то полученный шрифт 
        /// должен совпадать с тем, котоырй введен сейчас и изменен согласно указанному в ватермарке.
        /// </summary>
        /// <param name="sender">FontSizeTB</param>
        private void FontSizeTB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A size picked from the list is applied through the same path as a typed size; the
            // event argument is passed on as null.
            FontSizeTB_LostFocus(sender, null);
        }
        /// <summary>
        /// Функция фильтрирует ввод буквенных символов
        /// </summary>
        /// <param name="sender">Обрабатывает все DoubleUpDown элменты</param>
        private void DoubleUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled keeps the typed text out of the control, so characters
            // rejected by HasDisallowedChars never reach the field.
            if (HasDisallowedChars(e.Text, false))
                e.Handled = true;
        }
        /// <summary>
        /// Функция применяет новые значения к выделенному элементу
        /// </summary>
        /// <param name="sender">X_DoubleUpDown,Y_DoubleUpDown,Z_DoubleUpDown</param>
        private void PositionDoubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // One handler serves every geometry field; the control's Name decides which property
            // is changed below.
            Xceed.Wpf.Toolkit.DoubleUpDown dud = sender as Xceed.Wpf.Toolkit.DoubleUpDown;

            // Only a single selection is edited here; with zero or several selected elements
            // nothing changes and the handles are not refreshed.
            if (selectedTool != null)
                if (selectedTool.Selection.Count == 1)
                {
                    FrameworkElement selection = selectedTool.Selection.First();
                    // Only these element kinds take size, position, layer and angle edits. For any
                    // other single selection the handle refresh at the end still runs.
                    if ((selection is Label) || (selection is ImageBorder) || (selection is ButtonLinkBorder)
                        || (selection is Ellipse) || (selection is Rectangle) || (selection is ButtonLinkBorder) || (selection is GroupBorder))
                    {
                        // A null Tag marks a value that was set from code, for example when a
                        // selection loads its values into the fields. Only a Tagged change is
                        // recorded and applied, so loading a selection adds no history entry. A
                        // cleared field holds no value and changes nothing.
                        if (dud.Tag != null && dud.Value.HasValue)
                        {
                            // The history entry is added before the value is written, so it is
                            // recorded while the element still has its old value.
                            List<FrameworkElement> fe = new List<FrameworkElement>();
                            fe.Add(selection);
                            HistoryItem hi = new HistoryItem();
                            hi.FrameworkElementQueue = fe;
                            hi.Remove = false;
                            // A field name not listed here gets no Action text, and the second
                            // switch then changes nothing for it.
                            switch (dud.Name)
                            {
                                case "WidthDoubleUpDown":
                                    hi.Action = "Изменена ширина"; break;
                                case "HeightDoubleUpDown":
                                    hi.Action = "Изменена высота"; break;
                                case "X_DoubleUpDown":
                                    hi.Action = "Изменена координата по Х"; break;
                                case "Y_DoubleUpDown":
                                    hi.Action = "Изменена координата по Y"; break;
                                case "Z_DoubleUpDown":
                                    hi.Action = "Изменен несущий слой Z"; break;
                                case "AngleDoubleUpDown":
                                    hi.Action = "Изменен угол поворота"; break;
                            }
                            SelectedTool_AddHistoryAction(hi);
                            switch (dud.Name)
                            {
                                case "WidthDoubleUpDown":
                                    // Value.Value cannot fail here because the guard above checked
                                    // HasValue on the same control that raised the event.
                                    selection.Width = WidthDoubleUpDown.Value.Value;
                                    break;
                                case "HeightDoubleUpDown":
                                    selection.Height = HeightDoubleUpDown.Value.Value;
                                    break;
                                case "X_DoubleUpDown":
                                    Canvas.SetLeft(selection, X_DoubleUpDown.Value.Value);
                                    break;
                                case "Y_DoubleUpDown":
                                    Canvas.SetTop(selection, Y_DoubleUpDown.Value.Value);
                                    break;
                                case "Z_DoubleUpDown":
                                    // The layer is truncated to an int, so 2.7 becomes layer 2 and
                                    // -1.5 becomes -1.
                                    Panel.SetZIndex(selection, (int)Z_DoubleUpDown.Value.Value);
                                    break;
                                case "AngleDoubleUpDown":
                                    // A fresh rotation is built around the element's current
                                    // centre; for Width 100 and Height 40 the centre is (50, 20).
                                    RotateTransform rt = new RotateTransform();
                                    rt.CenterX = selection.Width / 2;
                                    rt.CenterY = selection.Height / 2;
                                    // Rotation is kept inside a TransformGroup, so that any other
                                    // transforms on the element are kept when the angle changes.
                                    if (selection.RenderTransform is TransformGroup tfg)
                                    {
                                        RotateTransform rotate = null;
                                        // When the group holds several rotations, the last one
                                        // found is the one replaced.
                                        foreach (Transform ft in tfg.Children)
                                        {
                                            if (ft is RotateTransform)
                                                rotate = ft as RotateTransform;
                                        }
                                        if (rotate != null)
                                        {
                                            // If the element was resized after its last rotation,
                                            // the old and new centres differ. Both transforms then
                                            // go to DrawTool.CalculateRotationFix before the new
                                            // angle is set.
                                            if (rt.CenterX != rotate.CenterX || rt.CenterY != rotate.CenterY)
                                                DrawTool.CalculateRotationFix(selection, rt, rotate);

                                            rt.Angle = AngleDoubleUpDown.Value.Value;
                                            // The old rotation is removed and the new one
                                            // appended, so the rotation now comes after every
                                            // other transform in the group.
                                            tfg.Children.Remove(rotate);
                                            tfg.Children.Add(rt);
                                            // This break leaves the switch, the same as the break
                                            // after the if-else.
                                            break;
                                        }
                                        else
                                        {
                                            rt.Angle = AngleDoubleUpDown.Value.Value;
                                            tfg.Children.Add(rt);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // An element without a group loses any single
                                        // RenderTransform it had; the new group holds only the
                                        // rotation.
                                        TransformGroup newGroup = new TransformGroup();
                                        rt.Angle = AngleDoubleUpDown.Value.Value;
                                        newGroup.Children.Add(rt);
                                        selection.RenderTransform = newGroup;
                                    }
                                    break;
                            }
                        }
                    }
                    // Refreshes the selection handles so they follow the new size, position or
                    // angle. This also runs when the value was set from code.
                    selectedTool.dots.SetSource(selectedTool.Selection.First());
                }
        }
        /// <summary>
        /// Функция дублирует изображения из Ribbon панели
        /// </summary>
        /// <param name="sender">Изображения в Ribbon панели</param>
        private void ConnectedImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Gallery thumbnails lead here. The selected image element takes the clicked
            // thumbnail's image, and the image button shows it too.
            if (selectedTool != null)
                if (selectedTool.Selection.Count == 1)
                {
                    FrameworkElement selection = selectedTool.Selection.First();
                    if (selection is ImageBorder)
                    {
                        List<FrameworkElement> fe = new List<FrameworkElement>();
                        fe.Add(selection);
                        HistoryItem hi = new HistoryItem();
                        hi.FrameworkElementQueue = fe;
                        hi.Remove = false;
                        hi.Action = "Заменено изображение";
                        SelectedTool_AddHistoryAction(hi);
                        // The ImageBorder is expected to hold an Image as its Child.
                        var im = ((selection as ImageBorder).Child as Image);
                        var newim = sender as Image;
                        im.Source = newim.Source;
                        currentImageButton.Source = im.Source;
                        var uri = new Uri(im.Source.ToString());
                        Prop.SetImageFilename(selection, uri.LocalPath);
                    }
                }
        }
        /// <summary>
        /// Функция создания дилоговго окна и высчитывания его результата
        /// </summary>
        /// <param name="sender">currentImageButton</param>
        private void currentImageButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (selectedTool != null)
                if (selectedTool.Selection.Count == 1)
                {
                    FrameworkElement selection = selectedTool.Selection.First();
                    if (selection is ImageBorder)
                    {
                        // The dialog lets the user pick one existing file, which replaces the
                        // selected element's image.
                        OpenFileDialog dialog = new OpenFileDialog();
                        dialog.CheckFileExists = true;
                        dialog.CheckPathExists = true;
                        dialog.ValidateNames = true;
                        dialog.Multiselect = false;
                        dialog.DefaultExt = ".jpg";
                        // Each entry carries a single pattern, so the dialog lists files of one
                        // extension at a time.
                        dialog.Filter = $"JPG Files (*.jpg)|*.jpg|" +
                            $"JPEG Files (*.jpeg)|*.jpeg|" +
                            $"PNG Files (*.png)|*.png|" +
                            $"GIF Files (*.gif)|*.gif|" +
                            $"TIFF Files (*.tiff)|*.tiff|" +
                            $"TIFF Files (*.tif)|*.tif|" +
                            $"BMP Files (*.bmp)|*.bmp|" +
                            $"ICO Files (*.ico)|*.ico";
                        dialog.FilterIndex = 0;
                        // ShowDialog returns false on cancel, so nothing is recorded or changed.
                        if (dialog.ShowDialog().Value)
                        {
                            List<FrameworkElement> fe = new List<FrameworkElement>();
                            fe.Add(selection);
                            HistoryItem hi = new HistoryItem();
                            hi.FrameworkElementQueue = fe;
                            hi.Remove = false;
                            hi.Action = "Заменено изображение";
                            SelectedTool_AddHistoryAction(hi);
                            var im = ((selection as ImageBorder).Child as Image);
                            // RelativeOrAbsolute allows either a full or a relative file name to
                            // be turned into a Uri.
                            var uri= new Uri(dialog.FileName, UriKind.RelativeOrAbsolute);
                            im.Source = BitmapFrame.Create(uri);
                            currentImageButton.Source = im.Source;
                            // The full file name is stored on the element as its image file name,
                            // separately from the image source.
                            Prop.SetImageFilename(selection, dialog.FileName);

                            // Each picked file also becomes a 45×45 gallery thumbnail that uses
                            // the same click handler, so it can be applied to other image elements
                            // later. Picking the same file twice adds two thumbnails.
                            Image img = new Image();
                            img.Source = BitmapFrame.Create(uri);
                            img.ToolTip = dialog.FileName;
                            img.Height = 45;
                            img.Width = 45;
                            img.MouseDown += new MouseButtonEventHandler(ConnectedImage_MouseDown);
                            ImageInRibbonGallery.Items.Add(img);
                        }
                    }
                }
        }
        /// <summary>
        /// Функция отвечает за бинды значений из DoubleUpDown к значениям элементов
        /// </summary>
        /// <param name="sender">CC_ValueUpDown,CS_ValueUpDown,PP_ValueUpDown,ActivatorValueUpDown</param>
        private void IntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The sender is a ByteUpDown, so every value written below is in the range 0 to 255.
            Xceed.Wpf.Toolkit.ByteUpDown upDown = sender as Xceed.Wpf.Toolkit.ByteUpDown;

            if (selectedTool != null)
            {
                // Unlike the geometry handler, this applies the value to every selected element,
                // and each element gets its own history entry.
                selectedTool.Selection.ForEach(delegate (FrameworkElement s)
                {
                    // Images and link buttons carry no device address, so they are skipped.
                    if (!(s is ImageBorder) && !(s is ButtonLinkBorder))
                        if (upDown.Tag != null && upDown.Value.HasValue)
                        {
                            List<FrameworkElement> fe = new List<FrameworkElement>();
                            fe.Add(s);
                            HistoryItem hi = new HistoryItem();
                            hi.FrameworkElementQueue = fe;
                            hi.Remove = false;
                            hi.Action = "Изменен системный параметр";
                            SelectedTool_AddHistoryAction(hi);
                            switch (upDown.Name)
                            {
                                // A CC address of 0 means the element is not a device: it goes
                                // back to full opacity and leaves the panel. Any other value goes
                                // on to the shared code under default.
                                case "CC_ValueUpDown":
                                    Prop.SetCCAdr(s, (byte)upDown.Value);
                                    if (upDown.Value == 0)
                                    {
                                        s.Opacity = 1;
                                        RemoveItemFromElementsPanel(s);
                                        break;
                                    }
                                    else
                                        goto default;
                                // After storing its part of the address, each field falls through
                                // to default to rebuild the panel entry. An element whose CC is 0
                                // stays off the panel whatever CS, PP or IO is set.
                                case "CS_ValueUpDown":
                                    Prop.SetCSAdr(s, (byte)upDown.Value);
                                    goto default;
                                case "PP_ValueUpDown":
                                    Prop.SetPPAdr(s, (byte)upDown.Value);
                                    goto default;
                                case "ActivatorValueUpDown":
                                    Prop.SetIO(s, (byte)upDown.Value);
                                    goto default;
                                default:
                                    // Half opacity marks an addressed device on the canvas;
                                    // MakeItemsForElementsPanel then replaces its entry with one
                                    // that shows the new address.
                                    if (Prop.GetCCAdr(s) > 0)
                                    {
                                        s.Opacity = 0.5;
                                        MakeItemsForElementsPanel(s);
                                    }
                                    break;
                            }
                        }
                });
                // Sorting runs once, after every selected element has been updated.
                SortElementsPanel();
            }
        }
        /// <summary>
        /// Функция создает пункт ElementsPanel для устройства
        /// </summary>
        /// <param name="s">Выбранный элемент</param>
        private void MakeItemsForElementsPanel(FrameworkElement s)
        {
            // The entry text follows how much of the address is set. CC alone gives a central
            // panel, and CC with CS gives a section panel. CC, CS and PP together give a device
            // line whose suffix is chosen by IO. For example CC 3, CS 12, PP 7 and IO 1 give
            // "03.12.007.  Шлейф 2".
            var CC = Prop.GetCCAdr(s);
            if (CC > 0)
            {
                var CS = Prop.GetCSAdr(s);
                var PP = Prop.GetPPAdr(s);
                var IO = Prop.GetIO(s);
                var ID = Prop.GetID(s);
                string content = "";
                // When CS is 0, the text names a central panel even if PP is set.
                if (CS > 0)
                {
                    if (PP > 0)
                    {
                        // An IO value outside 0 to 4 matches no case and leaves the text empty.
                        switch (IO)
                        {
                            case 0:
                                content = $"{CC:D2}.{CS:D2}.{PP:D3}.  Шлейф 1";
                                break;
                            case 1:
                                content = $"{CC:D2}.{CS:D2}.{PP:D3}.  Шлейф 2";
                                break;
                            case 2:
                                content = $"{CC:D2}.{CS:D2}.{PP:D3}. Л.С.3";
                                break;
                            case 3:
                                content = $"{CC:D2}.{CS:D2}.{PP:D3}. Л.С.4";
                                break;
                            case 4:
                                content = $"{CC:D2}.{CS:D2}.{PP:D3}.  Прибор";
                                break;
                        }
                    }
                    else
                        content = $"{CC:D2}.{CS:D2}. Секционный пульт";
                }
                else
                {
                    content = $"{CC:D2}. Центральный пульт";
                }
                // Removing the old entry before adding the new one keeps at most one entry for
                // each Uid.
                RemoveItemFromElementsPanel(s);
                AddItemToElementsPanel(s, content, ID);

            }
            else
            {
                // Elements with CC 0 only lose any existing entry.
                RemoveItemFromElementsPanel(s);
            }
        }
        /// <summary>
        /// Функция сортирует элементы ElementsPanel в алфавитном порядке по полю Tag
        /// </summary>
        private void SortElementsPanel()
        {
            // Entries sort by Tag, which holds the entry text. Zero padding keeps text order the
            // same as numeric order while each address part fits its width, so "02." comes before
            // "10.".
            ElementsPanel.Items.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));
            ElementsPanelLabel.Content = "Всего элементов: " + ElementsPanel.Items.Count.ToString();
        }
        /// <summary>
        /// Функция удаляет требуемый элемент из ElementsPanel
        /// </summary>
        /// <param name="s">Выбранный элемент</param>
        private void RemoveItemFromElementsPanel(FrameworkElement s)
        {
            // Only the first entry with the element's Uid is found. Its index is taken inside the
            // loop and removal happens after it, because the collection must not change during the
            // foreach.
            int indexshift = 0;
            bool FindAny = false;
            foreach (Fluent.MenuItem mi in ElementsPanel.Items)
            {
                if (mi.Uid == s.Uid)
                {
                    indexshift = ElementsPanel.Items.IndexOf(mi);
                    FindAny = true;
                    break;
                }
            }
            // When no entry matches, the panel and its counter label stay as they are.
            if (FindAny)
            {
                ElementsPanel.Items.RemoveAt(indexshift);
                ElementsPanelLabel.Content = "Всего элементов: " + ElementsPanel.Items.Count.ToString();
            }
        }
        /// <summary>
        ///  Функция добавляет требуемый элемент из в ElementsPanel
        /// </summary>
        /// <param name="s">Выбранный элемент</param>
        /// <param name="content">Текст</param>
        /// <param name="realitemname">Предназначена для выдачи реального названия в ToolTip</param>
        private void AddItemToElementsPanel(FrameworkElement s, string content, string realitemname)
        {
            // The item and its label share one mirror transform. The label's flip undoes the
            // item's, so the text reads normally while the rest of the item stays mirrored.
            var mirror = new ScaleTransform(-1, 1);
            Fluent.MenuItem mi = new Fluent.MenuItem();
            mi.Uid = s.Uid;
            // Tag holds the entry text that SortElementsPanel orders by.
            mi.Tag = content;
            mi.Click += ElementsPanelItem_Click;
            var point = new Point(0.5, 0.5);
            mi.RenderTransformOrigin = point;
            mi.RenderTransform = mirror;

            Label label = new Label();
            label.FontWeight = FontWeights.Bold;
            label.RenderTransformOrigin = point;
            label.RenderTransform = mirror;
            label.Content = content;
            mi.Header = label;


            // A 16×16 icon is built for the element's kind, using the brush set in the element's
            // style where one is read.
            Grid g = new Grid();
            g.Width = 16;
            g.Height = 16;
            // A non-empty device name is shown in the tooltip; otherwise the address text is used.
            if (realitemname != null && realitemname != "")
                mi.ToolTip = "Выбрать: " + realitemname;
            else
                mi.ToolTip = "Выбрать: " + content;


            if (s is Rectangle)
            {
                Rectangle r = new Rectangle();
                // First needs the element's Style to set Fill directly, with a Setter; a style
                // without one makes First throw.
                var b = from ss in s.Style.Setters.OfType<Setter>() where ss.Property == Shape.FillProperty select ss;
                r.Fill = b.First().Value as Brush;
                r.StrokeThickness = 1;
                r.Stroke = Brushes.Black;
                r.Height = 16;
                r.Width = 16;
                g.Children.Add(r);
            }
            else
            if (s is Ellipse)
            {
                Ellipse e = new Ellipse();
                var b = from ss in s.Style.Setters.OfType<Setter>() where ss.Property == Shape.FillProperty select ss;
                e.Fill = b.First().Value as Brush;
                e.StrokeThickness = 1;
                e.Stroke = Brushes.Black;
                e.Height = 16;
                e.Width = 16;
                g.Children.Add(e);
            }
            else
            if (s is Polyline)
            {
                // Lines are shown as a diagonal drawn with the Stroke brush from the element's
                // style.
                Polyline pl = new Polyline();
                var b1 = from ss in s.Style.Setters.OfType<Setter>() where ss.Property == Shape.StrokeProperty select ss;
                pl.Stroke = b1.First().Value as Brush;
                pl.StrokeThickness = 1;
                pl.Points.Add(new Point(0, 0));
                pl.Points.Add(new Point(16, 16));
                g.Children.Add(pl);
            }
            else
            if (s is Label)
            {
                var path = new Path();
                // Text labels show a fixed glyph filled with the Foreground brush from the label's
                // style.
                var b = from ss in s.Style.Setters.OfType<Setter>() where ss.Property == Control.ForegroundProperty select ss;
                path.Fill = b.First().Value as Brush;
                path.Data = Geometry.Parse("F1 M 29,58L 29,55.0833C 32.4978,55.0833 35,53.2083 35,49.25L 35,29C 35,25.9394 32.7481,25 29.6875,25C 26.6269,25 24.5,25.9394 24.5,29L 21,29L 21,20L 55,20L 55,29L 51.5,29C 51.5,25.9394 49.373,25 46.3125,25C 43.2519,25 41,25.9394 41,29L 41,49.25C 41,53.2083 43.5022,55.0833 47,55.0833L 47,58L 29,58 Z ");
                path.Stretch = Stretch.Fill;
                path.Width = 16;
                path.Height = 16;
                path.Stroke = Brushes.Black;
                path.StrokeThickness = 1;
                g.Children.Add(path);
            }
            else
            if (s is GroupBorder)
            {
                // Groups show a fixed black glyph, with no style lookup.
                Path x = new Path();
                x.Fill = Brushes.Black;
                x.Data = Geometry.Parse("F1 M 19,19L 24,19L 24,20L 44,20L 44,32L 56,32L 56,52L 57,52L 57,57L 52,57L 52,56L 32,56L 32,44L 20,44L 20,24L 19,24L 19,19 Z M 41,23L 24,23L 24,24L 23,24L 23,41L 32,41L 32,32.0001L 41,32.0001L 41,23 Z M 51.9999,19.0001L 56.9999,19.0001L 56.9999,24.0001L 51.9999,24.0001L 51.9999,19.0001 Z M 19,52L 24,52L 24,57L 19,57L 19,52 Z M 51.9999,52L 52.9999,52L 52.9999,35L 44,35L 44,44L 35,44L 35,53L 51.9999,53L 51.9999,52 Z M 35,35L 35,41L 41,41L 41,35L 35,35 Z M 20,20L 20,23L 23,23L 23,20L 20,20 Z M 53,20L 53,23L 56,23L 56,20L 53,20 Z M 20,53L 20,56L 23,56L 23,53L 20,53 Z M 53,53L 53,56L 56,56L 56,53L 53,53 Z ");
                x.Stretch = Stretch.Fill;
                x.Width = 16;
                x.Height = 16;
                g.Children.Add(x);
            }
            else
            if (s is ButtonLinkBorder)
            {
                // Link buttons show a violet diagonal running the other way from the line icon,
                // again with no style lookup.
                Polyline pl = new Polyline();
                pl.Stroke = Brushes.Violet;
                pl.StrokeThickness = 1;
                pl.Points.Add(new Point(0, 16));
                pl.Points.Add(new Point(16, 0));
                g.Children.Add(pl);
            }
            else if (s is Path)
            {
                // Paths show a closed triangle through (0,0), (8,16) and (16,0), filled with the
                // Fill brush from the element's style. The Polyline only supplies the point list.
                Path p = new Path();
                var b = from ss in s.Style.Setters.OfType<Setter>() where ss.Property == Shape.FillProperty select ss;
                p.Fill = b.First().Value as Brush;
                Polyline pf = new Polyline { Points = { new Point(0, 0), new Point(8, 16), new Point(16, 0) } };
                var figurePoints = pf.Points.ToArray();
                var segment = new PolyLineSegment();
                segment.Points = new PointCollection(figurePoints);
                var pathFigure = new PathFigure();
                pathFigure.IsClosed = true;
                pathFigure.StartPoint = figurePoints[0];
                pathFigure.Segments.Add(segment);
                var pathGeometry = new PathGeometry();
                pathGeometry.Figures.Add(pathFigure);
                p.Data = pathGeometry;
                g.Children.Add(p);
            }

            // For kinds not handled above, the item's icon is an empty grid.
            mi.Icon = g;
            ElementsPanel.Items.Add(mi);
        }
        /// <summary>
        /// Функция позволяет отследить, на какой 
        /// элемент в ElementsPanel
        ///  нажал пользователь и выбрать его
        /// </summary>
        /// <param name="sender">Элемент ElementsPanel</param>
        private void ElementsPanelItem_Click(object sender, RoutedEventArgs e)
        {
            // Selects the canvas child whose Uid equals the clicked entry's Uid and stops at the
            // first match; entries with no matching child select nothing.
            var el = sender as Fluent.MenuItem;
            foreach (FrameworkElement fe in canvas.Children)
            {
                if (fe.Uid == el.Uid)
                    { selectedTool.selectShape(fe,true); break; }
            }
        }
        /// <summary>
        /// Функция очищает все поля с Выделенными устройствами
        /// </summary>
        /// <param name="sender">ClearDeviceValues</param>
        private void ClearDeviceValues_Click(object sender, RoutedEventArgs e)
        {
            // Each field's Tag is set just around its own write, so the change handler applies the
            // zero to the selection. Clearing the Tag afterwards makes later writes from code
            // count as loads again. CC is cleared first, so every later write meets a CC of 0 and
            // adds no panel entries.
            CC_ValueUpDown.Tag = "Focused";
            CC_ValueUpDown.Value = 0;
            CC_ValueUpDown.Tag = null;
            CS_ValueUpDown.Tag = "Focused";
            CS_ValueUpDown.Value = 0;
            CS_ValueUpDown.Tag = null;
            PP_ValueUpDown.Tag = "Focused";
            PP_ValueUpDown.Value = 0;
            PP_ValueUpDown.Tag = null;
            ActivatorValueUpDown.Tag = "Focused";
            ActivatorValueUpDown.Value = 0;
            ActivatorValueUpDown.Tag = null;
            // The name box is focused before its text is cleared, because the name handler applies
            // changes only while the box has focus. Moving focus to StatusText stops later writes
            // from code from renaming the selection.
            DeviceNameTextBox.Focus();
            DeviceNameTextBox.Text = "";
            StatusText.Focus();


            // Every renaming list whose header is "Без переименования" is chosen through the same
            // handler a click would use.
            foreach (Fluent.MenuItem mi in CustomNamesPanel.Items)
            {
                if (mi.Header.ToString() == "Без переименования")
                { CustomNamesListSelect_Click(mi,null); }
            }

        }
        /// <summary>
        /// Функция позволяет переименовать объект
        /// </summary>
        /// <param name="sender">DeviceNameTextBox</param>
        private void DeviceNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Xceed.Wpf.Toolkit.WatermarkTextBox nameBox = sender as Xceed.Wpf.Toolkit.WatermarkTextBox;
            if (selectedTool != null)
                selectedTool.Selection.ForEach(delegate (FrameworkElement s)
                {
                    // The IsFocused check keeps text loaded from code from renaming elements. Each
                    // keystroke adds one history entry for each selected element.
                    if (!(s is ImageBorder) && !(s is ButtonLinkBorder) && nameBox.IsFocused)
                    {
                        List<FrameworkElement> fe = new List<FrameworkElement>();
                        fe.Add(s);
                        HistoryItem hi = new HistoryItem();
                        hi.FrameworkElementQueue = fe;
                        hi.Remove = false;
                        hi.Action = "Изменено системное название";
                        SelectedTool_AddHistoryAction(hi);
                        Prop.SetID(s, DeviceNameTextBox.Text);
                        // The entry is rebuilt so its tooltip shows the new name; elements without
                        // a CC address still get no entry.
                        MakeItemsForElementsPanel(s);
                    }
                }
                );
        }
        /// <summary>
        /// Функция создает новую вводимую таблицу
        /// </summary>
        /// <param name="sender">NewRenameListButton</param>
        private void NewRenameListButton_Click(object sender, RoutedEventArgs e)
        {
            CustomNameWindow cnw = new CustomNameWindow();
            // The default table name takes its number from the selection tool's counter.
            // Incrementing the counter afterwards makes the next table get a different number.
            cnw.InitializeValues(null, ("Таблица " + selectedTool.UidCounter.ToString()));
            selectedTool.UidCounter++;
            EditCustomNames(cnw);
        }
        /// <summary>
        /// Функция редактирует значение таблицы и создает ее MenuItem для окна
        /// </summary>
        private void EditCustomNames(CustomNameWindow CNW)
        {
            // Only a confirmed dialog creates the list's menu item, from the chosen icon colour
            // and entered names, and then selects it; a cancelled dialog changes nothing.
            if (CNW.ShowDialog().Value)
            {
                Fluent.MenuItem mw = CreateNewCustomList(CNW.IconColor, CNW.FinalResult);
                CustomNamesListSelect_Click(mw, null);
            }
        }


        #endregion
    }
}
