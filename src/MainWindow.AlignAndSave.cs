/*
 * Aligns and evenly spaces the selected canvas elements, and writes the canvas to an XML file.
 * Each alignment handler gets the target's bounds from FindAlignmentTarget and records a history
 * item that lists the selection. It then moves each element: box-like elements get a new
 * Canvas.Top, and Path and Polyline elements have their point coordinates shifted. The
 * distribution handlers sort the selection by centre and spread the centres evenly between the
 * outermost two. Save walks the canvas children through WriteFrameworkElements, WriteRawElements
 * and the per-type writers, with groups recursing into their own canvas, and then updates
 * settings.xml, re-reads the file as a check and, unless autosaving, updates the window state.
 */
using System;
using System.Xml;
using System.Windows;
using MahApps.Metro.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Shapes;
using VisualEditor.Tools;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using System.Collections.Generic;
using VisualEditor.ShapesExtension;
using System.Linq;
using System.Windows.Threading;
using Fluent;
using System.IO;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Collections;

namespace VisualEditor
{
    /// <summary>
    /// Defines the <see cref="MainWindow" />
    /// </summary>
    /// 
    public partial class MainWindow : MetroWindow, IRibbonWindow
    {
        #region Возможные события
        /// <summary>
        /// Выровнять выделенные элементы по вертикальному центру
        /// </summary>
        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void AlignVerticalCenter_Click(object sender, RoutedEventArgs e)
        {
            if (selectedTool == null)
                return;
            // FindAlignmentTarget reads First() or Last() of the selection, so an empty selection
            // stops here before that call.
            if (selectedTool.Selection.Count < 1)
                return;
            FrameworkElement target;
            // values holds the target's bounds in the order top, left, right, bottom; target is
            // null when the page is the alignment target.
            var values = FindAlignmentTarget(out target);
            // This is the vertical centre of the target. For a target with top 100 and bottom 180,
            // midPoint is 100 + 80 / 2 = 140.
            var midPoint = values[0] + (values[3] - values[0]) / 2;
            List<FrameworkElement> fe = new List<FrameworkElement>();
            foreach (FrameworkElement selected in selectedTool.Selection)
            {
                fe.Add(selected);
            }
            // The history item lists the selected elements and is added before any of them moves.
            HistoryItem item = new HistoryItem() { FrameworkElementQueue = fe, Remove = false, IsGroup = 0, Action = "Выравнивание по вертикали" };
            SelectedTool_AddHistoryAction(item);
            foreach (FrameworkElement selected in selectedTool.Selection)
            {
                SetVerticalMiddle(midPoint, selected);
            }
            // The handles in dots are rebound only for a single selection, so they follow the
            // element's new position.
            if (selectedTool.Selection.Count == 1)
                selectedTool.dots.SetSource(selectedTool.Selection.First());
        }
        /// <summary>
        /// Moves one element so that its vertical centre lands on midPoint. Elements of any type
        /// not tested here are left where they are.
        /// </summary>
        private static void SetVerticalMiddle(double midPoint, FrameworkElement FE)
        {
            // Box-like elements move by their Top alone. With midPoint 140 and Height 50, Top
            // becomes 115.
            if (FE is Control || FE is GroupBorder || FE is ImageBorder || FE is ButtonLinkBorder || FE is System.Windows.Shapes.Ellipse || FE is System.Windows.Shapes.Rectangle)
                FE.SetValue(Canvas.TopProperty, midPoint - FE.Height / 2);
            else if (FE is Path)
            {
                Path path = FE as Path;
                // The points are copied into an array so they can be shifted and then used to
                // rebuild the geometry. At least one point is required, because init[0] seeds the
                // bounds.
                Point[] init = path.GetSegment().Points.ToArray();
                double minY = init[0].Y;
                double maxY = init[0].Y;
                double minX = init[0].X;
                double maxX = init[0].X;
                for (int i = 0; i < init.Length; i++)
                {
                    if (init[i].Y < minY) minY = init[i].Y;
                    if (init[i].X < minX) minX = init[i].X;
                    if (init[i].X > maxX) maxX = init[i].X;
                    if (init[i].Y > maxY) maxY = init[i].Y;
                }
                // diff is the distance from the shape's current centre to midPoint. For Y values
                // from 100 to 140 and midPoint 200, diff = 120 - 200 = -80, so every Y moves down
                // by 80 and the shape spans 180 to 220.
                var diff = minY + (maxY - minY) / 2 - midPoint;
                for (int i = 0; i < init.Length; i++)
                {
                    init[i].Y -= diff;
                }
                // The path's Data is replaced by one closed figure that holds a single
                // PolyLineSegment of the shifted points, starting at the first of them.
                PolyLineSegment seg = new PolyLineSegment();
                seg.Points = new PointCollection(init);
                PathFigure fig = new PathFigure();
                fig.IsClosed = true;
                fig.StartPoint = init[0];
                fig.Segments.Add(seg);
                PathGeometry geom = new PathGeometry();
                geom.Figures.Add(fig);
                path.Data = geom;
            }
            else if (FE is Polyline)
            {
                Polyline line = FE as Polyline;
                // The points are copied before the collection is cleared below, since clearing
                // would otherwise lose them.
                Point[] init = line.Points.ToArray();
                double minY = init[0].Y;
                double maxY = init[0].Y;
                double minX = init[0].X;
                double maxX = init[0].X;
                foreach (var point in line.Points)
                {
                    if (point.Y < minY) minY = point.Y;
                    if (point.X < minX) minX = point.X;
                    if (point.X > maxX) maxX = point.X;
                    if (point.Y > maxY) maxY = point.Y;
                }
                // The collection is emptied and then refilled point by point with the shifted
                // copies, so the points keep their original order.
                line.Points.Clear();
                var diff = minY + (maxY - minY) / 2 - midPoint;
                for (int i = 0; i < init.Length; i++)
                {
                    init[i].Y -= diff;
                    line.Points.Add(init[i]);
                }
            }
        }

        /// <summary>
        /// Выровнять выделенные элементы по нижнему краю целевого
        /// </summary>
        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void AlignBottom_Click(object sender, RoutedEventArgs e)
        {
            if (selectedTool == null)
                return;
            if (selectedTool.Selection.Count < 1)
                return;
            FrameworkElement target;
            var values = FindAlignmentTarget(out target);
            List<FrameworkElement> fe = new List<FrameworkElement>();
            foreach (FrameworkElement selected in selectedTool.Selection)
            {
                fe.Add(selected);
            }
            HistoryItem item = new HistoryItem() { FrameworkElementQueue = fe, Remove = false, IsGroup = 0, Action = "Выравнивание по вертикали" };
            SelectedTool_AddHistoryAction(item);
            foreach (FrameworkElement selected in selectedTool.Selection)
            {
                // The element's bottom edge is put on the target's bottom. With a target bottom of
                // 300 and Height 40, Top becomes 260.
                if (selected is Control || selected is GroupBorder || selected is ImageBorder || selected is ButtonLinkBorder || selected is System.Windows.Shapes.Ellipse || selected is System.Windows.Shapes.Rectangle)
                    selected.SetValue(Canvas.TopProperty, values[3] - selected.Height);
                else if (selected is Path)
                {
                    Path path = selected as Path;
                    Point[] init = path.GetSegment().Points.ToArray();
                    double minY = init[0].Y;
                    double maxY = init[0].Y;
                    double minX = init[0].X;
                    double maxX = init[0].X;
                    for (int i = 0; i < init.Length; i++)
                    {
                        if (init[i].Y < minY) minY = init[i].Y;
                        if (init[i].X < minX) minX = init[i].X;
                        if (init[i].X > maxX) maxX = init[i].X;
                        if (init[i].Y > maxY) maxY = init[i].Y;
                    }
                    // diff moves the lowest point onto the target's bottom. With maxY 140 and
                    // bottom 300, diff is -160, so all points move down by 160.
                    var diff = maxY - values[3];
                    for (int i = 0; i < init.Length; i++)
                    {
                        init[i].Y -= diff;
                    }
                    PolyLineSegment seg = new PolyLineSegment();
                    seg.Points = new PointCollection(init);
                    PathFigure fig = new PathFigure();
                    fig.IsClosed = true;
                    fig.StartPoint = init[0];
                    fig.Segments.Add(seg);
                    PathGeometry geom = new PathGeometry();
                    geom.Figures.Add(fig);
                    path.Data = geom;
                }
                else if (selected is Polyline)
                {
                    Polyline line = selected as Polyline;
                    Point[] init = line.Points.ToArray();
                    double minY = init[0].Y;
                    double maxY = init[0].Y;
                    double minX = init[0].X;
                    double maxX = init[0].X;
                    foreach (var point in line.Points)
                    {
                        if (point.Y < minY) minY = point.Y;
                        if (point.X < minX) minX = point.X;
                        if (point.X > maxX) maxX = point.X;
                        if (point.Y > maxY) maxY = point.Y;
                    }
                    line.Points.Clear();
                    // This uses the same shift as for Path: the polyline's lowest point ends up on
                    // the target's bottom edge.
                    var diff = maxY - values[3];
                    for (int i = 0; i < init.Length; i++)
                    {
                        init[i].Y -= diff;
                        line.Points.Add(init[i]);
                    }
                }
            }
            if (selectedTool.Selection.Count == 1)
                selectedTool.dots.SetSource(selectedTool.Selection.First());
        }
        /// <summary>
        /// Поставить верх выделенных элементов на нижний край целевого
        /// </summary>
        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void AlignTopToBottom_Click(object sender, RoutedEventArgs e)
        {
            if (selectedTool == null)
                return;
            if (selectedTool.Selection.Count < 1)
                return;
            FrameworkElement target;
            var values = FindAlignmentTarget(out target);
            List<FrameworkElement> fe = new List<FrameworkElement>();
            foreach (FrameworkElement selected in selectedTool.Selection)
            {
                fe.Add(selected);
            }
            HistoryItem item = new HistoryItem() { FrameworkElementQueue = fe, Remove = false, IsGroup = 0, Action = "Выравнивание по вертикали" };
            SelectedTool_AddHistoryAction(item);
            foreach (FrameworkElement selected in selectedTool.Selection)
            {
                // The target itself stays put, since it would otherwise be placed under its own
                // bottom edge.
                if (selected == target)
                    continue;
                // The element's top edge is put exactly on the target's bottom edge.
                if (selected is Control || selected is GroupBorder || selected is ImageBorder || selected is ButtonLinkBorder || selected is System.Windows.Shapes.Ellipse || selected is System.Windows.Shapes.Rectangle)
                    selected.SetValue(Canvas.TopProperty, values[3]);
                else if (selected is Path)
                {
                    Path path = selected as Path;
                    Point[] init = path.GetSegment().Points.ToArray();
                    double minY = init[0].Y;
                    double maxY = init[0].Y;
                    double minX = init[0].X;
                    double maxX = init[0].X;
                    for (int i = 0; i < init.Length; i++)
                    {
                        if (init[i].Y < minY) minY = init[i].Y;
                        if (init[i].X < minX) minX = init[i].X;
                        if (init[i].X > maxX) maxX = init[i].X;
                        if (init[i].Y > maxY) maxY = init[i].Y;
                    }
                    // diff moves the highest point, the smallest Y, onto the target's bottom. With
                    // minY 50 and bottom 300, every Y grows by 250.
                    var diff = minY - values[3];
                    for (int i = 0; i < init.Length; i++)
                    {
                        init[i].Y -= diff;
                    }
                    PolyLineSegment seg = new PolyLineSegment();
                    seg.Points = new PointCollection(init);
                    PathFigure fig = new PathFigure();
                    fig.IsClosed = true;
                    fig.StartPoint = init[0];
                    fig.Segments.Add(seg);
                    PathGeometry geom = new PathGeometry();
                    geom.Figures.Add(fig);
                    path.Data = geom;
                }
                else if (selected is Polyline)
                {
                    Polyline line = selected as Polyline;
                    Point[] init = line.Points.ToArray();
                    double minY = init[0].Y;
                    double maxY = init[0].Y;
                    double minX = init[0].X;
                    double maxX = init[0].X;
                    foreach (var point in line.Points)
                    {
                        if (point.Y < minY) minY = point.Y;
                        if (point.X < minX) minX = point.X;
                        if (point.X > maxX) maxX = point.X;
                        if (point.Y > maxY) maxY = point.Y;
                    }
                    line.Points.Clear();
                    var diff = minY - values[3];
                    for (int i = 0; i < init.Length; i++)
                    {
                        init[i].Y -= diff;
                        line.Points.Add(init[i]);
                    }
                }
            }
            if (selectedTool.Selection.Count == 1)
                selectedTool.dots.SetSource(selectedTool.Selection.First());
        }

        /// <summary>
        /// Равномерно расставить выделенные элементы по горизонтали
        /// </summary>
        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void DistributeHorizontal_Click(object sender, RoutedEventArgs e)
        {
            if (selectedTool == null)
                return;
            // With two or fewer elements the outermost two are the whole selection and nothing
            // lies between them, so the handler does nothing.
            if (selectedTool.Selection.Count <= 2)
                return;
            List<Distribution> list = new List<Distribution>();
            foreach (FrameworkElement selected in selectedTool.Selection)
            {
                Distribution distribution = new Distribution();
                distribution.FE = selected;
                if (selected is Control || selected is GroupBorder || selected is ImageBorder || selected is ButtonLinkBorder || selected is System.Windows.Shapes.Ellipse || selected is System.Windows.Shapes.Rectangle)
                {
                    // The sort key is the horizontal centre: Left plus half the Width.
                    distribution.midValue = (double)selected.GetValue(Canvas.LeftProperty) + selected.Width / 2;
                }
                else if (selected is Path)
                {
                    Path path = selected as Path;
                    Point[] init = path.GetSegment().Points.ToArray();
                    // The minimum starts at the page width and the maximum at 0, so the shape's
                    // points narrow both bounds to its real extent.
                    double minX = border.Width;
                    double maxX = 0;
                    for (int i = 0; i < init.Length; i++)
                    {
                        if (init[i].X < minX) minX = init[i].X;
                        if (init[i].X > maxX) maxX = init[i].X;
                    }
                    distribution.midValue = minX + (maxX - minX) / 2;
                }
                else if (selected is Polyline)
                {
                    Polyline line = selected as Polyline;
                    double minX = border.Width;
                    double maxX = 0;
                    foreach (var point in line.Points)
                    {
                        if (point.X < minX) minX = point.X;
                        if (point.X > maxX) maxX = point.X;
                    }
                    distribution.midValue = minX + (maxX - minX) / 2;
                }
                list.Add(distribution);
            }
            // Sorting by centre fixes the left-to-right order, and the elements keep that order
            // after spacing.
            list.Sort((d1, d2) => { return d1.midValue.CompareTo(d2.midValue); });
            var first = list[0].midValue;
            var last = list[list.Count - 1].midValue;
            var count = selectedTool.Selection.Count;
            // The offset is the even step between neighbouring centres. For centres 10, 30 and 100
            // with count 3, offset = 90 / 2 = 45, and the centres become 10, 55 and 100.
            var offset = (last - first) / (count - 1);
            int pos = 0;
            List<FrameworkElement> fe = new List<FrameworkElement>();
            foreach (Distribution Fdist in list)
            {
                fe.Add(Fdist.FE);
            }
            // The history item lists the elements in sorted order and is added before they move.
            HistoryItem item = new HistoryItem() { FrameworkElementQueue = fe, Remove = false, IsGroup = 0, Action = "Расстановка по горизонтали" };
            SelectedTool_AddHistoryAction(item);
            foreach (Distribution Fdist in list)
            {
                // The element at index pos gets the centre first + offset * pos, so the first and
                // last elements keep their centres.
                SetHorizontalMiddle(first + offset * pos, Fdist.FE);
                pos++;
            }
        }
        /// <summary>
        /// Равномерно расставить выделенные элементы по вертикали
        /// </summary>
        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void DistributeVertical_Click(object sender, RoutedEventArgs e)
        {
            if (selectedTool == null)
                return;
            if (selectedTool.Selection.Count <= 2)
                return;
            List<Distribution> list = new List<Distribution>();
            foreach (FrameworkElement selected in selectedTool.Selection)
            {
                Distribution distribution = new Distribution();
                distribution.FE = selected;
                if (selected is Control || selected is GroupBorder || selected is ImageBorder || selected is ButtonLinkBorder || selected is System.Windows.Shapes.Ellipse || selected is System.Windows.Shapes.Rectangle)
                {
                    // The sort key is the vertical centre: Top plus half the Height.
                    distribution.midValue = (double)selected.GetValue(Canvas.TopProperty) + selected.Height / 2;
                }
                else if (selected is Path)
                {
                    Path path = selected as Path;
                    Point[] init = path.GetSegment().Points.ToArray();
                    // Y bounds start at the page height and at 0, in the same way as the
                    // horizontal case.
                    double minY = border.Height;
                    double maxY = 0;
                    for (int i = 0; i < init.Length; i++)
                    {
                        if (init[i].Y < minY) minY = init[i].Y;
                        if (init[i].Y > maxY) maxY = init[i].Y;
                    }
                    distribution.midValue = minY + (maxY - minY) / 2;
                }
                else if (selected is Polyline)
                {
                    Polyline line = selected as Polyline;
                    double minY = border.Height;
                    double maxY = 0;
                    foreach (var point in line.Points)
                    {
                        if (point.Y < minY) minY = point.Y;
                        if (point.Y > maxY) maxY = point.Y;
                    }
                    distribution.midValue = minY + (maxY - minY) / 2;
                }
                list.Add(distribution);
            }
            list.Sort((d1, d2) => { return d1.midValue.CompareTo(d2.midValue); });
            var first = list[0].midValue;
            var last = list[list.Count - 1].midValue;
            var count = selectedTool.Selection.Count;
            // The step is (last - first) / (count - 1). For centres 20, 25 and 220 it is 100,
            // giving 20, 120 and 220.
            var offset = (last - first) / (count - 1);
            int pos = 0;
            List<FrameworkElement> fe = new List<FrameworkElement>();
            foreach (Distribution Fdist in list)
            {
                fe.Add(Fdist.FE);
            }
            HistoryItem item = new HistoryItem() { FrameworkElementQueue = fe, Remove = false, IsGroup = 0, Action = "Расстановка по вертикали" };
            SelectedTool_AddHistoryAction(item);
            foreach (Distribution Fdist in list)
            {
                // SetVerticalMiddle moves each element so that its vertical centre lands on its
                // evenly spaced value.
                SetVerticalMiddle(first + offset * pos, Fdist.FE);
                pos++;
            }
        }
        #endregion

        #region Работа с поиском целевого по выравниванию.
        /// <summary>
        /// Найти целевой элемент для выравнивания и его границы
        /// </summary>
        /// <param name="tg">tg<see cref="FrameworkElement"/></param>
        /// <returns>значения: верх, лево, право, низ</returns>
        private double[] FindAlignmentTarget(out FrameworkElement tg)
        {
            // The minimums start at the page size and the maximums at 0, so that the points of a
            // Path or Polyline target narrow them to its real bounds.
            FrameworkElement target = null;
            double minTop = border.Height;
            double minLeft = border.Width;
            double maxRight = 0;
            double maxBottom = 0;
            // The choice comes from the text of the selected ComboBoxItem, which must be set:
            // first selected, last selected, or page.
            if ((AlignmentTarget.SelectedItem as ComboBoxItem).Content.ToString() == "Первый выделенный")
            {
                target = selectedTool.Selection.First();
            }
            else if ((AlignmentTarget.SelectedItem as ComboBoxItem).Content.ToString() == "Последний выделенный")
            {
                target = selectedTool.Selection.Last();
            }
            else if ((AlignmentTarget.SelectedItem as ComboBoxItem).Content.ToString() == "Страница")
            {
                // For the page, the bounds are the page size less 2 on the right and bottom, and
                // target stays null.
                minLeft = 0;
                minTop = 0;
                maxRight = border.Width - 2;
                maxBottom = border.Height - 2;
            }
            // When target is null, none of these type tests match, so the page bounds set above
            // are returned unchanged.
            if (target is Control || target is GroupBorder || target is ImageBorder ||
                       target is ButtonLinkBorder || target is System.Windows.Shapes.Ellipse || target is System.Windows.Shapes.Rectangle)
            {
                // For box-like targets, the bounds come straight from Canvas.Left, Canvas.Top,
                // Width and Height.
                minLeft = (double)target.GetValue(Canvas.LeftProperty);
                minTop = (double)target.GetValue(Canvas.TopProperty);
                maxRight = (double)target.GetValue(Canvas.LeftProperty) + target.Width;
                maxBottom = (double)target.GetValue(Canvas.TopProperty) + target.Height;
            }
            else if (target is Path)
            {
                // For a Path target, each point widens the bounds. Points that lie off the page
                // still count, because each comparison moves its bound past the page size or 0.
                Path path = target as Path;
                Point[] init = path.GetSegment().Points.ToArray();
                for (int i = 0; i < init.Length; i++)
                {
                    if (init[i].Y < minTop) minTop = init[i].Y;
                    if (init[i].X < minLeft) minLeft = init[i].X;
                    if (init[i].X > maxRight) maxRight = init[i].X;
                    if (init[i].Y > maxBottom) maxBottom = init[i].Y;
                }
            }
            else if (target is Polyline)
            {
                Polyline line = target as Polyline;
                foreach (var point in line.Points)
                {
                    if (point.Y < minTop) minTop = point.Y;
                    if (point.X < minLeft) minLeft = point.X;
                    if (point.X > maxRight) maxRight = point.X;
                    if (point.Y > maxBottom) maxBottom = point.Y;
                }
            }
            // The order top, left, right, bottom is what every caller indexes, with 0 for the top
            // and 3 for the bottom.
            double[] values = new double[] { minTop, minLeft, maxRight, maxBottom };
            tg = target;
            return values;
        }
        #endregion

        #region Загрузка и сохранение документа
        /// <summary>
        /// Создается файл по пути filename, в него записываются элементы со сцены в формате XML
        /// </summary>
        /// <param name="filename">Изначальный путь сохранения</param>
        /// <param name="crushed">Значение настройки Crushed; при "yes" состояние открытого документа не меняется</param>
        private void Save(string filename, string crushed)
        {
            // XmlWriter.Create replaces any existing file at this path.
            using (XmlWriter writer = XmlWriter.Create(filename))
            {
                writer.WriteStartElement("File");
                // The MainFile attribute records the state of the checkbox as "yes" or "no".
                if (MainFileCheckBox.IsChecked.Value)
                    writer.WriteAttributeString("MainFile", "yes");
                else writer.WriteAttributeString("MainFile", "no");
                // Only the top-level canvas children are passed here; groups write their own
                // children as they are reached.
                WriteFrameworkElements(writer, canvas.Children, filename);
                writer.WriteEndElement();
                writer.Flush();
            }
            // The recent-files list is updated before the written file is checked, so the path is
            // recorded even if the check below fails. The autosave copy is not a recent file.
            SaveToSettings(crushed == "yes" ? null : filename, crushed);
            // The written file is read back, and an error box is shown if that read returns null.
            if (GetXmlFromFile(filename, false) == null) MessageBox.Show("Ошибка при формировании файла " + filename, "VisualEditor - Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            // When crushed is "yes", the window's path, title and saved state are not changed.
            if (crushed != "yes")
            {
                openedfilepath = filename;
                TitleFileNameLabel.Text = openedfilepath;
                saved = true;
                UnsavedStarLabel.Visibility = Visibility.Hidden;
                SimpleSaveButton.IsEnabled = true;
                // After a normal save the autosave timer is started and the file is added to the
                // recent menu.
                autosaveTimer.Start();
                StatusText.Content = $"Файл {filename} сохранен.";
                AddtoRecentMenu(false);
            }
        }
        /// <summary>
        /// Производится изменение файла settings.xml
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="crushed">yes or no</param>
        private void SaveToSettings(string filename, string crushed)
        {
            // settings.xml sits in the application's base directory.
            string settingsPath = AppDomain.CurrentDomain.BaseDirectory + "settings.xml";
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            if (File.Exists(settingsPath))
            {
                // Each child of the root is taken as a recent-file entry, and its Path attribute
                // is collected in the stored order.
                XmlDocument doc = GetXmlFromFile(settingsPath, true);
                if (doc != null)
                {
                    foreach (XmlNode node in doc.DocumentElement.ChildNodes.OfType<XmlNode>())
                    {
                        list.Add(node.Attributes["Path"].Value);
                    }
                }
            }
            // The old list must be read in full before this point, because creating the writer
            // overwrites the same file.
            using (XmlWriter writer = XmlWriter.Create(settingsPath))
            {
                writer.WriteStartElement("Settings");
                writer.WriteAttributeString("Crushed", crushed);
                if (filename != null) // Может случиться, что savefiledialog закрыт кнопкой Cancel, и поэтому null, а не путь
                {
                    // Any earlier entry for the current file is removed so the file is not listed
                    // twice. When it is absent, Remove is given an empty string.
                    string target = "";
                    foreach (string s in list)
                    {
                        if (filename == s)
                            target = s;
                    }
                    list.Remove(target);
                    // The current file is written first, so the list runs from newest to oldest.
                    writer.WriteStartElement("File");
                    writer.WriteAttributeString("Path", filename);
                    writer.WriteEndElement();
                }
                // pos counts the files written, the current one included, so the list holds at
                // most five files.
                int pos = (filename != null) ? 1 : 0;
                foreach (string s in list)
                {
                    pos++;
                    // With a current file and seven old paths, pos runs from 2 to 8, so only the
                    // first four old paths are written.
                    if (pos <= 5)
                    {
                        writer.WriteStartElement("File");
                        writer.WriteAttributeString("Path", s);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.Flush();
            }
        }
        /// <summary>
        /// Записывает в модуль малого кода XML фигуру в писателя
        /// </summary>
        /// <param name="s">Элемент фигуры (FrameworkElement)</param>
        private void WriteRawElements(XmlWriter writer, string filename, FrameworkElement s)
        {
            // Each element is written by the writer for the first type it matches. An element that
            // matches none of these types produces no output.
            if (s is Path) writePathShape(writer, s as Path);
            else if (s is Polyline) writePolylineShape(writer, s as Polyline);
            else if (s is System.Windows.Shapes.Ellipse) writeCircleShape(writer, s as System.Windows.Shapes.Ellipse);
            else if (s is System.Windows.Shapes.Rectangle) writeRectangleShape(writer, s as System.Windows.Shapes.Rectangle);
            else if (s is Label) writeTextShape(writer, s as Label);
            else if (s is ImageBorder) writeImageShape(writer, s as ImageBorder, filename);
            else if (s is ButtonLinkBorder) writeButtonLinkShape(writer, s as ButtonLinkBorder);
            else if (s is StackPanel) writeStackPanelShape(writer, s as StackPanel);
            else if (s is GroupBorder) writeGroupShape(writer, s as GroupBorder, filename);
        }
        /// <summary>
        /// Записывает в модуль малого кода XML список в писателя
        /// </summary>
        /// <param name="collection">Список</param>
        private void WriteFrameworkElements(XmlWriter writer, UIElementCollection collection, string filename)
        {
            // OfType skips any child that is not a FrameworkElement.
            foreach (FrameworkElement s in collection.OfType<FrameworkElement>())
            {
                WriteRawElements(writer, filename, s);
            }
        }
        /// <summary>
        /// This overload does the same for an element list instead of a panel's children.
        /// </summary>
        private void WriteFrameworkElements(XmlWriter writer, List<FrameworkElement> collection, string filename)
        {
            foreach (FrameworkElement s in collection)
            {
                WriteRawElements(writer, filename, s);
            }
        }
        /// <summary>
        /// XML сериализация фигуры типа GroupBorder
        /// </summary>
        /// <param name="writer">Писатель</param>
        /// <param name="b">Фигура</param>
        private void writeGroupShape(XmlWriter writer, GroupBorder b, string filename)
        {
            writer.WriteStartElement("Shape");
            writer.WriteAttributeString("Type", "Group");
            writer.WriteAttributeString("UID", b.Uid);
            // The Z-index is written from its current value, so the saved layering follows the
            // current stacking.
            int zIndex = (int)b.GetValue(Panel.ZIndexProperty);
            writer.WriteAttributeString("Z", zIndex.ToString());
            writer.WriteStartElement("Coordinates");
            writer.WriteAttributeString("X", Canvas.GetLeft(b).ToString());
            writer.WriteAttributeString("Y", Canvas.GetTop(b).ToString());
            writer.WriteAttributeString("Width", b.Width.ToString());
            writer.WriteAttributeString("Height", b.Height.ToString());
            writer.WriteEndElement();
            // The group's Child must be a Canvas. Its children are written inside Collection
            // through WriteFrameworkElements, which recurses for nested groups.
            var c = b.Child as Canvas;
            writer.WriteStartElement("Collection");
            WriteFrameworkElements(writer, c.Children, filename);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        /// <summary>
        /// XML сериализация фигуры типа Polyline
        /// </summary>
        /// <param name="writer">Писатель</param>
        /// <param name="line">Фигура</param>
        private void writePolylineShape(XmlWriter writer, Polyline line)
        {
            writer.WriteStartElement("Shape");
            writer.WriteAttributeString("Type", "Line");
            // The stroke thickness comes from the line's Style setters, not from a local value, so
            // the line must have a Style.
            IEnumerable<Setter> stylelist = line.Style.Setters.OfType<Setter>().Where(ss => ss.Property == Shape.StrokeThicknessProperty);
            if (stylelist != null && stylelist.Count() > 0)
                writer.WriteAttributeString("Stroke", Math.Round((double)stylelist.First().Value).ToString());
            writer.WriteAttributeString("UID", line.Uid);
            int zIndex = (int)line.GetValue(Panel.ZIndexProperty);
            writer.WriteAttributeString("Z", zIndex.ToString());
            stylelist = line.Style.Setters.OfType<Setter>().Where(ss => ss.Property == Shape.StrokeProperty);
            if (stylelist != null && stylelist.Count() > 0)
            {
                // A Brush element is written whenever the Style sets a stroke, but the colour is
                // included only for a SolidColorBrush, as Color1.
                Brush b = stylelist.First().Value as Brush;
                writer.WriteStartElement("Brush");
                if (b is SolidColorBrush) writer.WriteAttributeString("Color1", (b as SolidColorBrush).Color.ToString());
                writer.WriteEndElement();
            }
            // The points are written in collection order, one WritePoint call each, inside a
            // Points element.
            writer.WriteStartElement("Points");
            foreach (var point in line.Points)
            {
                WritePoint(point, writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        #endregion
    }
}
