/*
 * Handles the main window's clipboard keys, undo history entries, image gallery, examples menu,
 * property editors, progress display and canvas scroll bars. Copy, cut and history snapshots all
 * write elements inside one Root element with WriteFrameworkElements. Paste reads that text back
 * through MainLoadingElements into a scratch canvas, then moves the elements onto canvas. Cut and
 * paste record their change through SelectedTool_AddHistoryAction, which pushes onto HistoryUndo,
 * lists the entry in UndoPanel, empties HistoryRedo and marks the document unsaved. Paste shares
 * statusprogress and progressreport with ShowProcessingProgress, and the scroll handlers share one
 * position formula with CalculateScrollBar.
 */
using Fluent;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Xml;
using System.Windows.Threading;
using System.Windows.Ink;
using VisualEditor.ShapesExtension;

namespace VisualEditor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : MetroWindow, IRibbonWindow
    {
        #region private

        /// <summary>
        /// Reacts to the clipboard key the selection tool reports. C puts the selection on the
        /// clipboard as XAML text. X does the same, then removes the selection from canvas as one
        /// history step. V rebuilds the clipboard elements at the mouse position as another history
        /// step. Any other key does nothing.
        /// </summary>
        private void SelectedTool_AddClipboardAction(Key k)
        {
            if (k == Key.C)
            {
                // The selection is written inside a single Root element, which is the shape the V
                // branch expects when it reads the children of DocumentElement.
                StringBuilder strbuilder = new StringBuilder();
                using (StringWriter strwriter = new StringWriter(strbuilder))
                using (XmlWriter writer = new XmlTextWriter(strwriter))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Root");
                    WriteFrameworkElements(writer, selectedTool.Selection, null);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                // TextDataFormat.Xaml is also the format the V branch reads, so text placed on the
                // clipboard in another format is not seen by paste.
                Clipboard.SetText(strbuilder.ToString(), TextDataFormat.Xaml);
            }
            else if (k == Key.X)
            {
                // Serialized before anything is removed, while the elements are still children of
                // canvas.
                StringBuilder strbuilder = new StringBuilder();
                using (StringWriter strwriter = new StringWriter(strbuilder))
                using (XmlWriter writer = new XmlTextWriter(strwriter))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Root");
                    WriteFrameworkElements(writer, selectedTool.Selection, null);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                string bufstring = strbuilder.ToString();
                // Every index is recorded, in ascending order, before anything is removed, so the
                // history item holds each element's original position in canvas.Children.
                List<FrameworkElement> bufListFE = new List<FrameworkElement>();
                List<int> bufListInt = new List<int>();
                foreach (FrameworkElement f in selectedTool.Selection.OrderBy(f => canvas.Children.IndexOf(f)))
                {
                    bufListFE.Add(f);
                    bufListInt.Add(canvas.Children.IndexOf(f));
                }
                // Removal starts only after all indices are known, because each removal shifts the
                // indices of the later children.
                bufListFE.ForEach(f => canvas.Children.Remove(f));
                HistoryItem hi = new HistoryItem();
                hi.FrameworkElementQueue = bufListFE;
                hi.indexInCollection = bufListInt;
                hi.Remove = false;
                hi.IsGroup = 0;
                hi.Action = "Вырезать";
                // This Action text is one of those SelectedTool_AddHistoryAction checks, so the
                // cut elements also leave the elements panel there.
                SelectedTool_AddHistoryAction(hi);
                // The selection is cleared before the clipboard is written; the text was already
                // kept in bufstring.
                selectedTool.selectShapes(null);
                Clipboard.SetText(bufstring, TextDataFormat.Xaml);
            }
            else if (k == Key.V)
            {
                // The old selection is dropped first so that only the pasted elements end up
                // selected.
                selectedTool.selectShapes(null);
                // The mouse position relative to canvas is where the first pasted element's
                // top-left will land.
                Point pos = Mouse.GetPosition(canvas);
                string clipboardText = Clipboard.GetText(TextDataFormat.Xaml);
                // An empty string means there is no XAML text on the clipboard, and then nothing
                // on the canvas changes.
                if (clipboardText != "")
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the document is parsed without fetching any external
                    // resources it refers to.
                    doc.XmlResolver = null;
                    doc.LoadXml(clipboardText);
                    Canvas bufcanvas = new Canvas();
                    // Parsing accounts for the first 50 of the 100 progress points and placing
                    // accounts for the other 50; with 200 nodes, each parsed node adds 0.25.
                    double progressStep = 50.0d / (doc.DocumentElement.ChildNodes.Count);
                    statusprogress = 0;
                    progressreport = 0;
                    // Large pastes hide the canvas and the panel while they are filled; both are
                    // made visible again after the loops.
                    if (doc.DocumentElement.ChildNodes.Count > defaultLoadingScreenValue)
                    {
                        canvas.Visibility = System.Windows.Visibility.Hidden;
                        ElementsPanel.Visibility = System.Windows.Visibility.Hidden;
                    }
                    foreach (XmlNode menuNode in doc.DocumentElement.ChildNodes.OfType<XmlNode>())
                    {
                        // Elements are built into bufcanvas rather than canvas, so their positions
                        // can be shifted before they appear.
                        MainLoadingElements(menuNode, bufcanvas.Children, null, false);
                        if (doc.DocumentElement.ChildNodes.Count > defaultLoadingScreenValue)
                        {
                            ShowProcessingProgress(progressStep, 100);
                        }
                    }
                    // Recomputed from the number of built elements, which need not equal the
                    // number of XML nodes.
                    progressStep = 50.0 / bufcanvas.Children.Count;
                    if (bufcanvas.Children.Count > 0)
                    {
                        List<FrameworkElement> bufqueue = new List<FrameworkElement>();
                        FrameworkElement firstElement = bufcanvas.Children[0] as FrameworkElement;
                        double offsetX = 0, offsetY = 0;
                        // Offsets come from the first element only. For positioned controls and
                        // shapes they come from its top-left; for a Path or Polyline they come
                        // from the smallest X and Y of its points. A first element of another type
                        // leaves both offsets at 0, so every pasted element keeps its stored
                        // position.
                        if (firstElement is Control || firstElement is GroupBorder || firstElement is ImageBorder || firstElement is ButtonLinkBorder || firstElement is Ellipse || firstElement is Rectangle)
                        {
                            // For example, Left 200 and mouse X 50 give offsetX 150, and a later
                            // element at Left 260 is then moved to 110.
                            offsetX = (double)(firstElement).GetValue(Canvas.LeftProperty) - pos.X;
                            offsetY = (double)(firstElement).GetValue(Canvas.TopProperty) - pos.Y;
                        }
                        else if (firstElement is System.Windows.Shapes.Path)
                        {
                            // GetSegment's points give the path's bounds; only minX and minY feed
                            // the offset.
                            Point[] pointsBuffer = (firstElement as System.Windows.Shapes.Path).GetSegment().Points.ToArray();
                            double MaxX, minY, MaxY;
                            double minX;
                            minX = MaxX = pointsBuffer[0].X;
                            minY = MaxY = pointsBuffer[0].Y;
                            for (int j = 0; j < pointsBuffer.Length; j++)
                            {
                                if (pointsBuffer[j].Y < minY)
                                    minY = pointsBuffer[j].Y;
                                if (pointsBuffer[j].X < minX)
                                    minX = pointsBuffer[j].X;
                                if (pointsBuffer[j].X > MaxX)
                                    MaxX = pointsBuffer[j].X;
                                if (pointsBuffer[j].Y > MaxY)
                                    MaxY = pointsBuffer[j].Y;
                            }
                            offsetX = minX - pos.X;
                            offsetY = minY - pos.Y;
                        }
                        else if (firstElement is System.Windows.Shapes.Polyline)
                        {
                            System.Windows.Shapes.Polyline shp = firstElement as System.Windows.Shapes.Polyline;
                            // The point list must not be empty, because its first point seeds the
                            // minimum and maximum.
                            Point[] pointsBuffer = (firstElement as System.Windows.Shapes.Polyline).Points.ToArray();
                            double MaxX, minY, MaxY;
                            double minX;
                            minX = MaxX = pointsBuffer[0].X;
                            minY = MaxY = pointsBuffer[0].Y;
                            foreach (Point p in shp.Points)
                            {
                                if (p.Y < minY)
                                    minY = p.Y;
                                if (p.X < minX)
                                    minX = p.X;
                                if (p.X > MaxX)
                                    MaxX = p.X;
                                if (p.Y > MaxY)
                                    MaxY = p.Y;
                            }
                            offsetX = minX - pos.X;
                            offsetY = minY - pos.Y;
                        }
                        // All shapes are shifted by the same offsetX/offsetY offset, so the first
                        // shape's top-left lands at the mouse position and the rest keep their
                        // layout relative to it.
                        while (bufcanvas.Children.Count > 0)
                        {
                            // Child 0 is taken each time and removed below, which drains
                            // bufcanvas; an element cannot be added to canvas while it is still a
                            // child of bufcanvas.
                            FrameworkElement shape = bufcanvas.Children[0] as FrameworkElement;
                            // The first four characters of the old Uid are kept, and the rest is
                            // replaced by Paste plus the running UidCounter, so repeated pastes of
                            // the same text get distinct Uids. The Uid must be at least four
                            // characters long.
                            shape.Uid = shape.Uid.Substring(0, 4) + "Paste" + selectedTool.UidCounter;
                            selectedTool.UidCounter++;
                            if (shape is Control || shape is GroupBorder || shape is Ellipse || shape is Rectangle)
                            {
                                shape.SetValue(Canvas.LeftProperty, (shape.GetValue(Canvas.LeftProperty) as double?) - offsetX);
                                shape.SetValue(Canvas.TopProperty, (shape.GetValue(Canvas.TopProperty) as double?) - offsetY);
                            }
                            else if (shape is ImageBorder)
                            {
                                shape.SetValue(Canvas.LeftProperty, (shape.GetValue(Canvas.LeftProperty) as double?) - offsetX);
                                shape.SetValue(Canvas.TopProperty, (shape.GetValue(Canvas.TopProperty) as double?) - offsetY);
                                // LoadImage has already put the image file name into the attached
                                // property.
                                shape.Tag = ShapesExtension.ShapeTag.None;
                            }
                            else if (shape is ButtonLinkBorder)
                            {
                                ButtonLinkBorder button = shape as ButtonLinkBorder;
                                // LoadButtonLink has already attached the drag handlers.
                                button.SetValue(Canvas.LeftProperty, (button.GetValue(Canvas.LeftProperty) as double?) - offsetX);
                                button.SetValue(Canvas.TopProperty, (button.GetValue(Canvas.TopProperty) as double?) - offsetY);
                            }
                            else if (shape is System.Windows.Shapes.Path)
                            {
                                System.Windows.Shapes.Path shp = shape as System.Windows.Shapes.Path;
                                // The path's points are shifted, then placed in a new closed
                                // figure that starts at the first shifted point, and this figure
                                // replaces Data as a new geometry.
                                Point[] pointsBuffer = (shape as System.Windows.Shapes.Path).GetSegment().Points.ToArray();
                                for (int j = 0; j < pointsBuffer.Length; j++)
                                {
                                    pointsBuffer[j].Y = pointsBuffer[j].Y - offsetY;
                                    pointsBuffer[j].X = pointsBuffer[j].X - offsetX;
                                }
                                PolyLineSegment segment = new PolyLineSegment();
                                segment.Points = new PointCollection(pointsBuffer);

                                PathFigure figure = new PathFigure();
                                figure.IsClosed = true;
                                figure.StartPoint = pointsBuffer[0];
                                figure.Segments.Add(segment);

                                PathGeometry geometry = new PathGeometry();
                                geometry.Figures.Add(figure);

                                shp.Data = geometry;
                            }
                            else if (shape is System.Windows.Shapes.Polyline)
                            {
                                System.Windows.Shapes.Polyline shp = shape as System.Windows.Shapes.Polyline;
                                Point[] pointsBuffer = shp.Points.ToArray();
                                // The points are cleared and added back one by one, because each
                                // Point in pointsBuffer is a copy of a struct, and shifting it
                                // does not change the collection.
                                shp.Points.Clear();
                                for (int j = 0; j < pointsBuffer.Length; j++)
                                {
                                    pointsBuffer[j].Y = pointsBuffer[j].Y - offsetY;
                                    pointsBuffer[j].X = pointsBuffer[j].X - offsetX;
                                    shp.Points.Add(pointsBuffer[j]);
                                }
                            }
                            bufqueue.Add(shape);
                            bufcanvas.Children.Remove(shape);
                            // Each element enters canvas and gets its elements panel entry here;
                            // the panel is sorted once, after the loop.
                            canvas.Children.Add(shape);
                            if (doc.DocumentElement.ChildNodes.Count > defaultLoadingScreenValue)
                            {
                                ShowProcessingProgress(progressStep, 100);
                            }
                            MakeItemsForElementsPanel(shape);
                        }
                        SortElementsPanel();
                        // The pasted elements end up selected, and the same list becomes the
                        // history item's queue.
                        selectedTool.selectShapes(bufqueue);
                        HistoryItem hi = new HistoryItem();
                        hi.FrameworkElementQueue = bufqueue;
                        hi.Remove = true;
                        hi.IsGroup = 0;
                        hi.Action = "Вставить";
                        SelectedTool_AddHistoryAction(hi);
                    }
                    // Restored whether or not the canvas was hidden and whether or not any element
                    // was created.
                    canvas.Visibility = System.Windows.Visibility.Visible;
                    ElementsPanel.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Registers an image supplied by the selection tool in the ribbon gallery, with the same
        /// click handler as the images loaded at start.
        /// </summary>
        private void SelectedTool_AddImage(Image image)
        {
            image.MouseDown += ConnectedImage_MouseDown;
            ImageInRibbonGallery.Items.Add(image);
        }
        private void CreateConnectedImageList()
        {
            // Only files directly in the Images folder under the application directory are added,
            // and only with one of the listed lowercase extensions. EndsWith here is
            // case-sensitive, so a name ending in .PNG is skipped.
            foreach (var v in
               Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory + "Images\\", "*.*", SearchOption.TopDirectoryOnly).Where(s =>
                  s.EndsWith(".jpg") || s.EndsWith(".jpeg") || s.EndsWith(".png") || s.EndsWith(".gif") || s.EndsWith(".tif") || s.EndsWith(".tiff") || s.EndsWith(".bmp") || s.EndsWith(".ico")))
            {
                Image image = new Image();
                Uri uri = new Uri(v, UriKind.RelativeOrAbsolute);
                image.Source = BitmapFrame.Create(uri);
                image.ToolTip = v;
                image.Height = 45;
                image.Width = 45;
                image.MouseDown += ConnectedImage_MouseDown;
                ImageInRibbonGallery.Items.Add(image);
            }
        }
        /// <summary>
        /// Adds one menu entry for each .vme file in the Examples folder. The full path goes into
        /// Tag for OpenFileClickInMenu, and the file name becomes the header and part of the
        /// tooltip.
        /// </summary>
        private void CreateExamplesList()
        {
            foreach (var v in
              Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory + "Examples\\", "*.*", SearchOption.TopDirectoryOnly).Where(s =>
                 s.EndsWith(".vme")))
            {
                Fluent.MenuItem m = new Fluent.MenuItem();
                string str = System.IO.Path.GetFileName(v);
                m.ToolTip = "Открыть: " + str;
                Grid grid = new Grid { Width = 32, Height = 32 };
                System.Windows.Shapes.Path p = new System.Windows.Shapes.Path();
                p.Fill = Background;
                // The icon is a fixed vector path, filled with the window's Background brush and
                // stretched to 32 by 32.
                p.Data = Geometry.Parse("F1 M 21.5367,46.0076L 19.1286,56.4429L 17.5,54L 6.86297,54C 7.39373,55.0308 7.97418,56.0319 8.60115,57L 19,57L 19.4333,56.9L 29.3932,54.6016C 28.0768,50.6411 25.8696,47.0904 21.5367,46.0076 Z M 39,53L 69.4259,22.5741C 67.0871,17.8183 63.7005,13.6708 59.5673,10.4327L 31,39L 31,45L 39,45L 39,53 Z M 29,38L 57.8385,9.1615C 56.438,8.19625 54.9638,7.33038 53.4259,6.57407L 24,36L 24,38L 29,38 Z ");
                p.Stretch = Stretch.Fill;
                p.Width = 32;
                p.Height = 32;
                grid.Children.Add(p);
                m.Icon = grid;
                m.Header = str;
                m.Tag = v;
                m.Click += OpenFileClickInMenu;
                ExampleFilesMenu.Children.Add(m);
                // The examples menu and its header are made visible only inside the loop, so they
                // keep their XAML visibility when no example file exists.
                ExampleFilesMenu.Visibility = System.Windows.Visibility.Visible;
                ExampleFilesMenuHeader.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Refreshes the property editors from the first selected element when it is a Label,
        /// ImageBorder, ButtonLinkBorder, Ellipse, Rectangle or GroupBorder; for any other type the
        /// editors keep their values. The selection must hold at least one element, because First
        /// throws on an empty sequence.
        /// </summary>
        private void SelectedTool_MoveItem(object sender, EventArgs e)
        {
            FrameworkElement fr = selectedTool.Selection.First();
            if (fr is Label)
            {
                GetEditableValues(fr);
            }
            else if (fr is ImageBorder)
            {
                GetEditableValues(fr);
            }
            else if (fr is ButtonLinkBorder)
            {
                GetEditableValues(fr);
            }
            else if (fr is Ellipse)
            {
                GetEditableValues(fr);
            }
            else if (fr is Rectangle)
            {
                GetEditableValues(fr);
            }
            else if (fr is GroupBorder)
            {
                GetEditableValues(fr);
            }
        }
        #endregion
        /// <summary>
        /// Copies one element's size, canvas position, Z index and rotation into the numeric
        /// editors. Left and Top come from the Canvas attached properties, so they are NaN when
        /// unset.
        /// </summary>
        private void GetEditableValues(FrameworkElement s)
        {
            WidthDoubleUpDown.Value = s.Width;
            HeightDoubleUpDown.Value = s.Height;
            X_DoubleUpDown.Value = Canvas.GetLeft(s);
            Y_DoubleUpDown.Value = Canvas.GetTop(s);
            Z_DoubleUpDown.Value = Canvas.GetZIndex(s);
            AngleDoubleUpDown.Value = GetAngleValue(s);
        }
        /// <summary>
        /// Reads the rotation from a TransformGroup render transform, taking the last
        /// RotateTransform in it, and reduces the angle to lie above -360 and below 360. Any other
        /// render transform, or a group with no rotation, gives 0. For example, 725 becomes 5, -400
        /// becomes -40 and 360 becomes 0.
        /// </summary>
        private double GetAngleValue(FrameworkElement s)
        {
            double Angle = 0;
            if (s.RenderTransform as TransformGroup != null)
            {
                RotateTransform rotateTransform = null;
                foreach (Transform f in (s.RenderTransform as TransformGroup).Children)
                {
                    if (f is RotateTransform)
                    {
                        rotateTransform = f as RotateTransform;
                    }
                }
                if (rotateTransform != null)
                {
                    Angle = rotateTransform.Angle;
                }
            }
            if (Angle >= 360)
                for (; Angle >= 360; Angle -= 360) { }
            else if (Angle <= -360)
            {
                for (; Angle <= -360; Angle += 360) { }
            }
            return Angle;
        }

        #region TitleBar

        /// <summary>Gets the value of the <see cref="TitleBar"/> property.</summary>
        public global::Fluent.RibbonTitleBar TitleBar
        {
            // The property can be set only through titleBarPropertyKey, so it is read-only from
            // outside the window.
            get { return (RibbonTitleBar)this.GetValue(TitleBarProperty); }
            private set { this.SetValue(titleBarPropertyKey, value); }
        }

        #endregion TitleBar

        #region StartScreen

        //The handlers of the start screen's two controls in MainWindow.xaml
        private void ShowStartScreen_OnClick(object sender, RoutedEventArgs e)
        {
            // The import progress display is reset each time the start screen opens.
            ImportProgressBar.Value = 0;
            ImportProgressBarLabel.Text = "0%";
            startScreen.Shown = false; //Setting to false to ensure the fast back-and-forth toggling is working
            startScreen.IsOpen = true;
        }

        private void CloseStartScreen_OnClick(object sender, MouseButtonEventArgs e)
        {
            startScreen.IsOpen = false;
        }
        #endregion StartScreen

        private void SelectedTool_DoRedo(object sender, EventArgs e)
        {
            // Lets the selection tool's redo request reuse the redo button handler. It passes null
            // as sender, whereas the history list passes RedoPanel.
            RedoSplitButton_Click(null, null);
        }

        private void SelectedTool_DoUndo(object sender, EventArgs e)
        {
            // Lets the selection tool's undo request reuse the undo button handler. It passes null
            // as sender, whereas the history list passes UndoPanel.
            UndoSplitButton_Click(null, null);
        }

        /// <summary>
        /// Adds percent to statusprogress, capped at 100. The status text and the Progress dialog
        /// appear only when statusprogress passes progressreport, which then moves ahead by percent
        /// times multiplier. Paste uses multiplier 100 with steps of 0.5: the first call shows
        /// progress and moves progressreport to 50, and the next display waits until statusprogress
        /// exceeds 50. After that, progressreport is 100, so nothing more is shown. Callers reset
        /// both fields before a run, as paste does.
        /// </summary>
        private void ShowProcessingProgress(double percent, double multiplier)
        {
            statusprogress += percent;
            if (statusprogress >= 100d)
                statusprogress = 100;
            if (statusprogress > progressreport)
            {
                StatusText.Content = "Обработка... " + statusprogress.ToString("N0") + "%";
                // ShowDialog lets the status repaint; Progress closes itself once rendered.
                new Progress().ShowDialog();
                progressreport += (percent * multiplier);
            }

        }
        /// <summary>
        /// Copies elements through the XML the history writes, so that a history item can keep
        /// them as they are now while the originals change.
        /// </summary>
        private List<FrameworkElement> CopyElements(List<FrameworkElement> elements)
        {
            // Unlike the other writers here, no XML declaration is written; LoadXml below reads
            // the bare Root element all the same.
            StringBuilder strbuilder = new StringBuilder();
            using (StringWriter strwriter = new StringWriter(strbuilder))
            using (XmlWriter writer = new XmlTextWriter(strwriter))
            {
                writer.WriteStartElement("Root");
                WriteFrameworkElements(writer, elements, null);
                writer.WriteEndElement();
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strbuilder.ToString());
            List<FrameworkElement> copies = new List<FrameworkElement>();
            // Each child of Root goes to MainLoadingElements with copies as the target list, so
            // the copies are new elements separate from the originals.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                MainLoadingElements(node, copies, null, false);
            return copies;
        }

        //после добавление новой функции в историю, удаляются все из redo и панель записей redo
        private void SelectedTool_AddHistoryAction(HistoryItem HI)
        {
            // The snapshot is taken at recording time, so later edits to the same elements do not
            // change it.
            StringBuilder strbuilder = new StringBuilder();
            using (StringWriter strwriter = new StringWriter(strbuilder))
            using (XmlWriter writer = new XmlTextWriter(strwriter))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Root");
                WriteFrameworkElements(writer, HI.FrameworkElementQueue, null);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            HI.Serialize = strbuilder.ToString();

            foreach (FrameworkElement e in HI.FrameworkElementQueue)
            {
                // Deleted and cut elements are also taken out of the elements panel when the
                // deletion is recorded.
                if (HI.Action == "Объекты удалены" || HI.Action == "Объект удален" || HI.Action == "Вырезать")
                {
                    RemoveItemFromElementsPanel(e);
                }
            }
            //1) Проверяем если в обратном ->Undo<-?
            //1а) Если в обычном undo > 1
            //чекаем группу. Если группа одинакова и нет повторения shape, то не записываем, иначе записываем.
            bool isRepeat = true;
            // Merging is checked only when HistoryUndo holds more than one item; with zero or one
            // item, the new item is always pushed.
            if (HistoryUndo.Count > 1)
            {
                // The top item is popped only to be compared, and it is pushed back in both
                // branches.
                HistoryItem buf = HistoryUndo.Pop();
                if (buf.Action == HI.Action)
                {
                    // A repeat needs the same Action text and the same Uids in the same order. For
                    // example, two items with equal Action for the same single shape, recorded in
                    // a row, keep only the first, and the newer item is dropped.
                    if (HI.FrameworkElementQueue.Count == buf.FrameworkElementQueue.Count)
                    {
                        for (int i = 0; i < HI.FrameworkElementQueue.Count; i++)
                        {
                            if (HI.FrameworkElementQueue[i].Uid != buf.FrameworkElementQueue[i].Uid)
                                isRepeat = false;
                        }
                    }
                    else
                        isRepeat = false;
                }
                else
                    isRepeat = false;
                if (isRepeat == true)
                {
                    HistoryUndo.Push(buf);
                    // A merged change still marks the document as unsaved and shows the star.
                    saved = false;
                    this.UnsavedStarLabel.Visibility = System.Windows.Visibility.Visible;
                    // Returning here leaves the undo list, the redo list and HistoryRedo
                    // unchanged.
                    return;
                }
                else
                {
                    HistoryUndo.Push(buf);
                    HistoryUndo.Push(HI);
                    //добавляем запись в Undo
                    ListBoxItem lbi = new ListBoxItem();
                    lbi.Content = HI.Action;
                    lbi.Tag = "undo";
                    lbi.MouseEnter += ListBoxItem_MouseEnter;
                    lbi.PreviewMouseDown += ListBoxItem_MouseDown;
                    // New entries go to the top of UndoPanel, matching HistoryUndo, whose top is
                    // the newest item.
                    UndoPanel.Items.Insert(0, lbi);
                    UndoSplitButton.IsEnabled = true;
                    UndoIcon.Opacity = 1d;
                    // The label is reset to a count of one, the count covered by the selected top
                    // entry.
                    UndoPanelLabel.Content = "Отменить 1 действие.";
                    UndoPanel.SelectedIndex = 0;

                    //чистим redo
                    RedoPanel.Items.Clear();
                    // After a new action the old redo items can no longer be reached, so both the
                    // stack and its list are emptied and the redo button is dimmed.
                    HistoryRedo.Clear();
                    RedoSplitButton.IsEnabled = false;
                    RedoIcon.Opacity = 0.25d;
                    //ставим статус
                    StatusText.Content = HI.Action;
                    saved = false;
                    this.UnsavedStarLabel.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                // Same steps as the non-merge branch above, with no comparison.
                HistoryUndo.Push(HI);
                //добавляем запись в Undo
                ListBoxItem lbi = new ListBoxItem();
                lbi.Content = HI.Action;
                lbi.Tag = "undo";
                lbi.MouseEnter += ListBoxItem_MouseEnter;
                lbi.PreviewMouseDown += ListBoxItem_MouseDown;
                UndoPanel.Items.Insert(0, lbi);
                UndoSplitButton.IsEnabled = true;
                UndoIcon.Opacity = 1d;
                UndoPanelLabel.Content = "Отменить 1 действие.";
                UndoPanel.SelectedIndex = 0;

                //чистим redo
                RedoPanel.Items.Clear();
                HistoryRedo.Clear();
                RedoSplitButton.IsEnabled = false;
                RedoIcon.Opacity = 0.25d;
                //ставим статус
                StatusText.Content = HI.Action;
                saved = false;
                this.UnsavedStarLabel.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void ListBoxItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Undo entries carry the Tag undo, and any other Tag is treated as redo. The drop-down
            // is closed, and the matching button handler runs with its panel as sender.
            if ((sender as ListBoxItem).Tag.ToString() != "undo")
            {
                RedoSplitButton.IsOpen = false;
                RedoSplitButton_Click(RedoPanel, null);
            }
            else
            {
                UndoSplitButton.IsOpen = false;
                UndoSplitButton_Click(UndoPanel, null);
            }
            // Marking the event handled keeps the list from also acting on the same press.
            e.Handled = true;
        }
        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Selects the hovered entry and every entry above it, then writes the count with the
            // noun form that Russian plural rules pick for that number.
            ListBoxItem lbi = sender as ListBoxItem;
            ListBox currentPanel = UndoPanel;
            if (lbi.Tag.ToString() != "undo")
                currentPanel = RedoPanel;
            int hoveredIndex = currentPanel.Items.IndexOf(lbi);
            // The undo panel lists the newest action first, so hovering item hoveredIndex selects
            // items 0 to hoveredIndex, meaning every action that would be undone together with it.
            for (int i = 0; i < currentPanel.Items.Count; i++)
            {
                ListBoxItem lb = currentPanel.Items[i] as ListBoxItem;
                if (i <= hoveredIndex)
                {
                    lb.IsSelected = true;
                }
                else
                {
                    lb.IsSelected = false;
                }
            }
            int actionCount = hoveredIndex + 1;
            int lastDigit = actionCount % 10;
            int lastTwoDigits = actionCount % 100;
            string word = "действий";
            // Numbers whose last two digits are 10 to 19 keep the default form. For example, 21
            // gives 21 - 1 = 20 and takes the form for 1, while 12 gives 12 - 2 = 10 and keeps the
            // default.
            if ((lastTwoDigits - lastDigit) != 10)
            {
                if (lastDigit == 1)
                {
                    word = "действие";
                }
                else if (lastDigit == 2 || lastDigit == 3 || lastDigit == 4)
                {
                    word = "действия";
                }
            }
            if (lbi.Tag.ToString() != "undo")
                RedoPanelLabel.Content = string.Format("Вернуть {0} {1}.", actionCount, word);
            else
                UndoPanelLabel.Content = string.Format("Отменить {0} {1}.", actionCount, word);
        }
        #region scroll

        private void HorizontalScrollBar_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            // Places border from the scroll value. At Value equal to Maximum / 2, border sits at
            // LMiddleofWorkspace, and each unit of Value below that moves it one unit to the
            // right.
            Canvas.SetLeft(border, HorizontalScrollBar.Maximum / 2 - HorizontalScrollBar.Value + LMiddleofWorkspace);
        }

        private void VerticalScrollBar_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            // The vertical counterpart: at Value equal to Maximum / 2, border's top sits at
            // TMiddleofWorkspace, and lower values move it down.
            Canvas.SetTop(border, VerticalScrollBar.Maximum / 2 - VerticalScrollBar.Value + TMiddleofWorkspace);
        }

        private void SelectedTool_ScrollChange(object sender, EventArgs e)
        {
            CalculateScrollBar();
        }

        /// <summary>
        /// Thumb length is the free track, which is the viewport minus both arrows, scaled by the
        /// visible share of the content. For example, viewport 900, content 1500 and arrows 20 give
        /// (900 - 40) * 0.6 = 516.
        /// </summary>
        private static double CalculateThumb(double viewportSize, double contentSize, double arrowSize)
        {
            double ratio = viewportSize / contentSize;
            return (viewportSize - (arrowSize * 2)) * ratio;
        }



        private void selectedTool_ZoomChange(object sender, EventArgs e)
        {
            // Keeps the zoom slider in line with the current horizontal scale, then recomputes the
            // scroll bars for the new content size.
            zoomSlider.Value = scaleTransform.ScaleX;
            CalculateScrollBar();
        }

        private void CalculateScrollBar()
        {
            // A scroll bar gets a range only when the scaled border is larger than workspace. The
            // range is the overflow, and Value is the inverse of the scroll handlers' formula, so
            // scrolling and recalculating agree. For example, a border 1000 wide at scale 1.5 in a
            // workspace 900 wide gives Maximum 600. With border's left at LMiddleofWorkspace,
            // Value is then 300, the middle.
            if (workspace.ActualWidth - border.ActualWidth * scaleTransform.ScaleX < 0)
            {
                HorizontalScrollBar.Maximum = border.ActualWidth * scaleTransform.ScaleX - workspace.ActualWidth;
                HorizontalScrollBar.Value = HorizontalScrollBar.Maximum / 2 - (Canvas.GetLeft(border) - LMiddleofWorkspace);
                HorizontalScrollBar.ViewportSize = CalculateThumb(workspace.ActualWidth, (border.ActualWidth * scaleTransform.ScaleX), 20);
            }
            else
            {
                // When the content fits, a Maximum of 0 leaves nothing to scroll.
                HorizontalScrollBar.Maximum = 0;
            }
            if (workspace.ActualHeight - border.ActualHeight * scaleTransform.ScaleX < 0)
            {
                VerticalScrollBar.Maximum = border.ActualHeight * scaleTransform.ScaleX - workspace.ActualHeight;
                VerticalScrollBar.Value = VerticalScrollBar.Maximum / 2 - (Canvas.GetTop(border) - TMiddleofWorkspace);
                VerticalScrollBar.ViewportSize = CalculateThumb(workspace.ActualHeight, (border.ActualHeight * scaleTransform.ScaleX), 20);
            }
            else
            {
                VerticalScrollBar.Maximum = 0;
            }
        }

        #endregion
    }
}
