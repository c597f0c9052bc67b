/*
 * Covers three jobs of the main window. The first is a background import that merges devices
 * sharing a name at different addresses within each section pult and drives the progress bar. The
 * second is a text popup that keeps its controls, its TextSample and selectedTool's font and color
 * in step. The third is a set of ribbon commands that change z-order and build or take apart
 * groups on the canvas. The import runs MergeDouble and then MainStructute on a BackgroundWorker,
 * reporting increments that worker_ProgressChanged adds up. The popup handlers share the
 * updatePopup flag, which setColorPopupBrush clears while it sets controls from code. The ribbon
 * commands act on selectedTool.Selection, keep MaxZorder and MinZorder as z-order bounds, and pass
 * each change to SelectedTool_AddHistoryAction as a HistoryItem holding elements or copies taken
 * before the change.
 */
namespace VisualEditor
{
    using Fluent;
    using MahApps.Metro.Controls;
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using VisualEditor.ShapesExtension;
    using VisualEditor.Tools;

    public partial class MainWindow : MetroWindow, IRibbonWindow
    {
        /// <summary>
        /// Объединение дубликатов модулей входов\выходов
        /// </summary>
        private void MergeDouble()
        {
            // Each CSPults entry is treated as a SectionPult, and its device list is rebuilt so
            // that devices sharing a Name but not an Addr collapse into one. The entry is then
            // swapped for a fresh SectionPult. Example: devices [A@1, A@2, B@3, A@4] become [A@1
            // carrying the extra names of A@2 and A@4, B@3].
            for(int i = 0; i < CSPults.Count; i++)
            {
                // mergedDevices collects the output in order of first appearance. IndexsLoop holds
                // the indices of devices already folded into an earlier one, so they are not
                // emitted a second time.
                System.Collections.ArrayList mergedDevices = new ArrayList();
                System.Collections.ArrayList IndexsLoop = new ArrayList();
                for (int k = 0; k < ((SectionPult)CSPults[i]).Devices.Count; k++)
                {
                    bool hasDuplicates = false;
                    // k moves past every index already folded in, whatever order they were added in.
                    while (IndexsLoop.Contains(k)) k++;
                    // After skipping, k can run past the end (in the example k goes from 3 to 4,
                    // past the last index), so the loop stops there.
                    if (k >= ((SectionPult)CSPults[i]).Devices.Count) break;
                    // Devices[k] is compared with every device, itself included. The Addr test
                    // drops itself, and devices with the same Name and the same Addr are not
                    // treated as duplicates.
                    ArrayList dublIn = new ArrayList();
                    foreach (Device mdevice in ((SectionPult)CSPults[i]).Devices)
                    {
                        if ((((Device)((SectionPult)CSPults[i]).Devices[k]).Name == mdevice.Name) && ((((Device)((SectionPult)CSPults[i]).Devices[k]).Addr != mdevice.Addr)))
                        {
                            IndexsLoop.Add(((SectionPult)CSPults[i]).Devices.IndexOf(mdevice));
                            dublIn.Add(mdevice);
                            hasDuplicates = true;
                        }
                    }
                    if (hasDuplicates)
                    {
                        // The merged device starts from the first occurrence's Addr, Name and
                        // Table and is a new object, so the first occurrence itself is left in
                        // place.
                        Device device = new Device();
                        device.Addr = ((Device)((SectionPult)CSPults[i]).Devices[k]).Addr;
                        device.Name = ((Device)((SectionPult)CSPults[i]).Devices[k]).Name;
                        device.Table = ((Device)((SectionPult)CSPults[i]).Devices[k]).Table;
                        device.IONames = ((Device)((SectionPult)CSPults[i]).Devices[k]).IONames;
                        // device.IONames shares the first occurrence's array at this point.
                        // Array.Resize allocates a larger array and rebinds the field, so the
                        // writes below land in the new array, not in the original device's names.
                        int lengthArr = device.IONames.Length;
                        Array.Resize<string>(ref device.IONames, lengthArr + dublIn.Count * 4); //+4, т.к. IONames включает Название устройства и 4 имени входов модуля(аналог с выходами)
                        // Each duplicate contributes its first four IONames entries, in scan
                        // order. For example, an original array of length 5 with two duplicates
                        // grows to 13, filled at positions 5 to 8 and then 9 to 12.
                        foreach (Device De in dublIn)
                        {
                            device.IONames[lengthArr] = De.IONames[0];
                            lengthArr++;
                            device.IONames[lengthArr] = De.IONames[1];
                            lengthArr++;
                            device.IONames[lengthArr] = De.IONames[2];
                            lengthArr++;
                            device.IONames[lengthArr] = De.IONames[3];
                            lengthArr++;
                        }
                        mergedDevices.Add(device);
                    }
                    else mergedDevices.Add((Device)((SectionPult)CSPults[i]).Devices[k]);
                }
                // Only Name, Addr and the merged list are set on the replacement SectionPult.
                SectionPult Pult = new SectionPult();
                Pult.Name = ((SectionPult)CSPults[i]).Name;
                Pult.Addr = ((SectionPult)CSPults[i]).Addr;
                Pult.Devices = mergedDevices;
                //Заменяем старую запись на новую, без дубликатов входов-выходов 
                CSPults[i] = Pult;
            }
        }

        /// <summary>
        /// Событие выполнения фоновой задачи
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion forces the bar to 100 whatever increments were reported along the way.
            ImportProgressBar.Value = 100;
            ImportProgressBarLabel.Text = "100%";
        }

        /// <summary>
        /// Тело функции выполнения фоновой задачи(Чтение и создание элементов интерфейса графической среды)
        /// </summary>
       private void worker_DoWork(System.Object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            //Объединение дубликатов модулей входов\выходов
            MergeDouble();
            (sender as BackgroundWorker).ReportProgress(15);
            //Построение интерфейса
            MainStructute(sender as BackgroundWorker, "Iconic");
        }

        /// <summary>
        /// Событие изменения состояния бара прогресса(отображающее процесс выполнения фоновой задачи)
        /// </summary>
        private void worker_ProgressChanged(System.Object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // увелчивания прогресс бара согласно выполненной работе                                                                     
            ImportProgressBar.Value += e.ProgressPercentage;
            // ProgressPercentage is added to the current value rather than assigned, so each
            // ReportProgress call passes an increment. The 15 reported after MergeDouble raises
            // the bar by 15.
            ImportProgressBarLabel.Text = ImportProgressBar.Value.ToString() + "%";
            // ShowDialog lets the bar repaint; Progress closes itself once rendered, so no report
            // waits on the user.
            new Progress().ShowDialog();
        }

        /// <summary>
        /// Установка цветового стиля всплывающего окна при выборе текста графическим примитивом
        /// </summary>
        private void setColorPopupBrush(Brush brush, Brush borderBrush)
        {
            // updatePopup is cleared while the galleries and the sample are set, so handlers that
            // check it, like the font handlers below, do nothing during this update from code. It
            // is set back at the end.
            updatePopup = false;
            // A null brush shows violet in both galleries. borderBrush is cast only when brush is a
            // SolidColorBrush, so it must be a SolidColorBrush then or the Color read fails.
            if (brush == null)
            { colorGalleryStandard.SelectedColor = Colors.Violet; colorGalleryBorder.SelectedColor = Colors.Violet; }
            else if (brush is SolidColorBrush) { colorGalleryStandard.SelectedColor = (brush as SolidColorBrush).Color; colorGalleryBorder.SelectedColor = (borderBrush as SolidColorBrush).Color; }
            // The sample takes the brush whatever its type, so a non-solid brush leaves both
            // galleries at their previous colors but still changes the sample.
            TextSample.Foreground = brush;
            updatePopup = true;
        }

        /// <summary>
        /// Установка метрики шрифта текстового примитива
        /// </summary>
        private void setFontPopup(FontFamily Fontfamily, double FontHeight, bool Bold, bool Italic, HorizontalAlignment HA, VerticalAlignment VA)
        {
            // The controls are filled from the given metrics and the result is then copied onto
            // selectedTool. updatePopup is not cleared here, so control events raised by these
            // assignments run their guarded bodies.
            FontSizeTB.Text = FontHeight.ToString();
            BoldCB.IsChecked = Bold;
            ItalicCB.IsChecked = Italic;
            // Setting SelectedValue can raise Font_SelectionChanged, which then writes the family
            // parsed from this string to selectedTool. The string must match a value in FontPanel
            // for a selection to be made.
            FontPanel.SelectedValue = Fontfamily.ToString();
            TextSample.HorizontalAlignment = HA;
            TextSample.VerticalAlignment = VA;
            // Exactly one of the three horizontal buttons ends checked for Left, Center or Right.
            // Any other alignment, such as Stretch, leaves the buttons as they were; the vertical
            // group below follows the same rule.
            if (HA == HorizontalAlignment.Left)
            {
                LeftTextAlignButton.IsChecked = true;
                RightTextAlignButton.IsChecked = false;
                HorizontalCenterTextAlignButton.IsChecked = false;
            }
            else if (HA == HorizontalAlignment.Center)
            {
                HorizontalCenterTextAlignButton.IsChecked = true;
                RightTextAlignButton.IsChecked = false;
                LeftTextAlignButton.IsChecked = false;
            }
            else if (HA == HorizontalAlignment.Right)
            {
                RightTextAlignButton.IsChecked = true;
                LeftTextAlignButton.IsChecked = false;
                HorizontalCenterTextAlignButton.IsChecked = false;
            }
            if (VA == VerticalAlignment.Top)
            {
                TopTextAlignButton.IsChecked = true;
                BottomTextAlignButton.IsChecked = false;
                VerticalCenterTextAlignButton.IsChecked = false;
            }
            else if (VA == VerticalAlignment.Center)
            {
                VerticalCenterTextAlignButton.IsChecked = true;
                BottomTextAlignButton.IsChecked = false;
                TopTextAlignButton.IsChecked = false;
            }
            else if (VA == VerticalAlignment.Bottom)
            {
                BottomTextAlignButton.IsChecked = true;
                TopTextAlignButton.IsChecked = false;
                VerticalCenterTextAlignButton.IsChecked = false;
            }
            // b is the brush for an unchecked Bold or Italic label, and it is also passed to
            // ColorToggleButton for the alignment buttons.
            Brush b = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CC2B579A"));
            TextSample.FontSize = FontHeight;
            TextBlock textblock = BoldCB.Content as TextBlock;
            // Setting IsChecked from code does not raise Click, so the styling BoldCB_Click would
            // apply is repeated here. A checked label follows the system ControlLightLight brush
            // through a resource reference, so it updates if that system color changes.
            if (BoldCB.IsChecked.Value)
            {
                TextSample.FontWeight = FontWeights.Bold;
                textblock.SetResourceReference(TextBlock.ForegroundProperty, SystemColors.ControlLightLightBrushKey);
            }
            else
            { TextSample.FontWeight = FontWeights.Normal; textblock.Foreground = b; }
            textblock = ItalicCB.Content as TextBlock;
            if (ItalicCB.IsChecked.Value)
            {
                TextSample.FontStyle = FontStyles.Italic;
                textblock.SetResourceReference(TextBlock.ForegroundProperty, SystemColors.ControlLightLightBrushKey);
            }
            else
            { TextSample.FontStyle = FontStyles.Normal; textblock.Foreground = b; }
            // The tool takes the sample's final font settings and the given alignments, so it
            // holds the same values the popup shows.
            if (selectedTool != null)
            {
                selectedTool.fontSize = TextSample.FontSize;
                selectedTool.fontFamily = TextSample.FontFamily;
                selectedTool.fontStyle = TextSample.FontStyle;
                selectedTool.fontWeight = TextSample.FontWeight;
                selectedTool.horizontalalignment = HA;
                selectedTool.verticalalignment = VA;
            }
            // The six alignment buttons are restyled only after all their IsChecked states are
            // settled.
            ColorToggleButton(LeftTextAlignButton, b);
            ColorToggleButton(HorizontalCenterTextAlignButton, b);
            ColorToggleButton(RightTextAlignButton, b);
            ColorToggleButton(TopTextAlignButton, b);
            ColorToggleButton(VerticalCenterTextAlignButton, b);
            ColorToggleButton(BottomTextAlignButton, b);
        }

        /// <summary>
        /// Событие изменения выбранного шрифта текстового примитива
        /// </summary>
        private void Font_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes are ignored while updatePopup is false. Otherwise the chosen value's string
            // form is turned back into a FontFamily for selectedTool.
            if (updatePopup)
            {
                string FontStr = FontPanel.SelectedValue.ToString();
                if (selectedTool != null)
                    selectedTool.fontFamily = new FontFamily(FontStr);
            }
        }

        /// <summary>
        /// Событие изменения размера текстового примитива
        /// </summary>
        private void FontSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (updatePopup)
            {
                // The slider is the source here, and the sample, the tool and FontSizeTB all
                // follow it. setFontPopup sets FontSizeTB but not the slider.
                double fontSize = FontSlider.Value;
                TextSample.FontSize = fontSize;
                if (selectedTool != null)
                    selectedTool.fontSize = fontSize;
                FontSizeTB.Text = fontSize.ToString();
            }
        }

        /// <summary>
        /// Событие установки жирности текстового примитива
        /// </summary>
        private void BoldCB_Click(object sender, RoutedEventArgs e)
        {
            Brush b = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CC2B579A"));
            if (updatePopup)
            {
                TextBlock textblock = BoldCB.Content as TextBlock;
                // Uses the same label styling as setFontPopup: a checked label takes the system
                // brush, an unchecked one takes the fixed brush. Only the weight is passed to the
                // tool.
                if (BoldCB.IsChecked.Value)
                {
                    TextSample.FontWeight = FontWeights.Bold;
                    textblock.SetResourceReference(TextBlock.ForegroundProperty, SystemColors.ControlLightLightBrushKey);
                }
                else
                { TextSample.FontWeight = FontWeights.Normal; textblock.Foreground = b; }
                if (selectedTool != null)
                    selectedTool.fontWeight = TextSample.FontWeight;
            }
        }

        /// <summary>
        /// Событие установки курсива текстового примитива
        /// </summary>
        private void ItalicCB_Click(object sender, RoutedEventArgs e)
        {
            Brush b = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CC2B579A"));
            if (updatePopup)
            {
                TextBlock textblock = ItalicCB.Content as TextBlock;
                // Same pattern as the bold handler, but only the font style is passed to the tool.
                if (ItalicCB.IsChecked.Value)
                {
                    TextSample.FontStyle = FontStyles.Italic;
                    textblock.SetResourceReference(TextBlock.ForegroundProperty, SystemColors.ControlLightLightBrushKey);
                }
                else
                { TextSample.FontStyle = FontStyles.Normal; textblock.Foreground = b; }
                if (selectedTool != null)
                    selectedTool.fontStyle = TextSample.FontStyle;
            }
        }

        private void clearFontButton_Click(object sender, RoutedEventArgs e)
        {
            // Resets to Courier New, size 18, bold, not italic, left and top, and setFontPopup
            // also copies these onto the tool. Both brushes are then set on the tool and pushed to
            // the galleries. Both are SolidColorBrush, as setColorPopupBrush needs for its border
            // cast.
            setFontPopup(new FontFamily("Courier New"), 18, true, false, HorizontalAlignment.Left, VerticalAlignment.Top);
            selectedTool.CurrentBrush = Brushes.Black;
            selectedTool.CurrentBorderBrush = Brushes.Black;
            setColorPopupBrush(selectedTool.CurrentBrush, selectedTool.CurrentBorderBrush);
        }

        #region Ribbon

        /// <summary>
        /// Установка толщины линии текстового примитива
        /// </summary>
        private void lineWidthComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;
            // Ignored while updatePopup is false, with no tool, or while the sender's Tag is null.
            // The selected index itself is stored as the width, so the item at index 3 gives a
            // width of 3.
            if (updatePopup && selectedTool != null && cb.Tag != null)
                selectedTool.CurrentLineWidth = lineWidthComboBox.SelectedIndex;
        }

        /// <summary>
        /// Выбор Из выделенных элементов на самый верх
        /// </summary>
        private void topButton_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking at once makes the ribbon toggle act as a one-shot button; each z-order
            // and group button below does the same.
            topButton.IsChecked = false;
            // Only a single selected element is moved; with none or several selected, nothing
            // happens.
            if (selectedTool != null && selectedTool.Selection.Count == 1)
            {
                //"На самый верх"
                FrameworkElement frameworkElement = selectedTool.Selection.First();
                List<FrameworkElement> UidQueue = new List<FrameworkElement>();
                UidQueue.Add(frameworkElement);
                // The history entry is recorded before the ZIndex changes, so it holds the element
                // in its pre-change state.
                HistoryItem item = new HistoryItem(); item.FrameworkElementQueue = UidQueue; item.Remove = false; item.Action = "На самый верх";
                SelectedTool_AddHistoryAction(item);
                // The new top is one above both the remembered MaxZorder and the highest ZIndex on
                // the canvas. With MaxZorder 3 and a canvas maximum of 5, the element gets 6 and
                // MaxZorder becomes 6.
                MaxZorder = Math.Max(MaxZorder, canvas.Children.OfType<UIElement>().Max(Panel.GetZIndex)) + 1;
               frameworkElement.SetValue(Canvas.ZIndexProperty, MaxZorder);
                Z_DoubleUpDown.Value = MaxZorder;
            }
        }

        /// <summary>
        /// Выбор Из выделенных элементов на самый низ
        /// </summary>
        private void bottomButton_Click(object sender, RoutedEventArgs e)
        {
            bottomButton.IsChecked = false;
            if (selectedTool != null && selectedTool.Selection.Count == 1)
            {
                //"На самый низ";
                FrameworkElement frameworkElement = selectedTool.Selection.First();
                List<FrameworkElement> UidQueue = new List<FrameworkElement>();
                UidQueue.Add(frameworkElement);
                HistoryItem item = new HistoryItem(); item.FrameworkElementQueue = UidQueue; item.Remove = false; item.Action = "На самый низ";
                SelectedTool_AddHistoryAction(item);
                // Mirror of the top case: with MinZorder 0 and a canvas minimum of -2, the element
                // gets -3 and MinZorder becomes -3.
                MinZorder = Math.Min(MinZorder, canvas.Children.OfType<UIElement>().Min(Panel.GetZIndex)) - 1;
                frameworkElement.SetValue(Canvas.ZIndexProperty, MinZorder);
                Z_DoubleUpDown.Value = MinZorder;
            }
        }

        /// <summary>
        /// Расположить над выделенными элементами, не дальше чем верхний "на самый верх"
        /// </summary>
        private void upButton_Click(object sender, RoutedEventArgs e)
        {
            upButton.IsChecked = false;
            if (selectedTool != null && selectedTool.Selection.Count == 1)
            {
                FrameworkElement frameworkElement = selectedTool.Selection.First();
                List<FrameworkElement> UidQueue = new List<FrameworkElement>();
                UidQueue.Add(frameworkElement);
                HistoryItem item = new HistoryItem(); item.FrameworkElementQueue = UidQueue; item.Remove = false; item.Action = "Вверх на 1 слой";
                SelectedTool_AddHistoryAction(item);
                // The element moves one step only, not past its next neighbour: at ZIndex 4 it
                // goes to 5 even if another element already sits at 5. MaxZorder is raised only
                // when exceeded, so it stays at least as high as any index set here.
                int ZIndex = (int)frameworkElement.GetValue(Canvas.ZIndexProperty);
                ZIndex++;
                frameworkElement.SetValue(Canvas.ZIndexProperty, ZIndex);
                Z_DoubleUpDown.Value = ZIndex;
                if (MaxZorder < ZIndex) MaxZorder = ZIndex;
            }
        }

        /// <summary>
        /// Расположить под выделенными элементами, не дальше чем нижний "на самый низ"
        /// </summary>
        private void downButton_Click(object sender, RoutedEventArgs e)
        {
            downButton.IsChecked = false;
            if (selectedTool != null && selectedTool.Selection.Count == 1)
            {
                FrameworkElement frameworkElement = selectedTool.Selection.First();
                List<FrameworkElement> UidQueue = new List<FrameworkElement>();
                UidQueue.Add(frameworkElement);
                HistoryItem item = new HistoryItem(); item.FrameworkElementQueue = UidQueue; item.Remove = false; item.Action = "вниз на 1 слой";
                SelectedTool_AddHistoryAction(item);
                int ZIndex = (int)frameworkElement.GetValue(Canvas.ZIndexProperty);
                // Mirror of the up case: ZIndex 4 becomes 3, and MinZorder follows it down if
                // needed.
                ZIndex--;frameworkElement.SetValue(Canvas.ZIndexProperty, ZIndex);
                Z_DoubleUpDown.Value = ZIndex;
                if (MinZorder > ZIndex) MinZorder = ZIndex;
            }
        }

        /// <summary>
        /// Собрать выделенные элементы в группу
        /// </summary>
        private void groupButton_Click(object sender, RoutedEventArgs e)
        {
            groupButton.IsChecked = false;
            // Grouping needs at least two selected elements.
            if (selectedTool != null && selectedTool.Selection.Count > 1)
            {
                // Bounds start inverted, with top and left at border's height and width and right
                // and bottom at 0, so each member pulls them outward. Example: members at (120,80)
                // sized 40×20 and at (200,150) sized 10×10 give left 120, top 80, right 210 and
                // bottom 160, a 90×80 group at (120,80).
                double top = border.Height, left = border.Width;
                double right = 0, bottom = 0;
                // Zindex ends as the highest member ZIndex, or 0 if all are negative, and the
                // group takes that value.
                int Zindex = 0;
                GroupBorder frameworkElement = new GroupBorder();
                Canvas groupCanvas = new Canvas();
                frameworkElement.Style = DrawTool.CalculateBorderStyle(Brushes.Transparent);
                // The history holds the members as they stand on the page, before they move into
                // the group's coordinates.
                List<FrameworkElement> UidQueue = CopyElements(selectedTool.Selection);
                for (int i = 0; i < selectedTool.Selection.Count; i++)
                {
                    FrameworkElement fe = selectedTool.Selection[i];
                    // An element can have only one parent panel, so it leaves the main canvas
                    // before groupCanvas.Children.Add below.
                    canvas.Children.Remove(fe);
                    if (Canvas.GetZIndex(fe) > Zindex)
                    {
                        Zindex = Canvas.GetZIndex(fe);
                    }
                    // Box-like elements are measured by Canvas.Left and Top plus Width and Height.
                    // Path and Polyline are measured by their points, which hold page coordinates.
                    if (fe is Control || fe is GroupBorder || fe is ButtonLinkBorder || fe is ImageBorder || fe is Ellipse || fe is Rectangle)
                    {
                        double _top = (double)fe.GetValue(Canvas.TopProperty);
                        double _left = (double)fe.GetValue(Canvas.LeftProperty);
                        if (_top < top) top = _top;
                        if (_left < left) left = _left;
                        double _right = _left + fe.Width;
                        double _bottom = _top + fe.Height;
                        if (_right > right) right = _right;
                        if (_bottom > bottom) bottom = _bottom;
                    }
                    else if (fe is Path)
                    {
                        Point[] points = (fe as Path).GetSegment().Points.ToArray();
                        for (int j = 0; j < points.Length; j++)
                        {
                            if (points[j].Y < top) top = points[j].Y;
                            if (points[j].X < left) left = points[j].X;
                            if (points[j].X > right) right = points[j].X;
                            if (points[j].Y > bottom) bottom = points[j].Y;
                        }
                    }
                    else if(fe is Polyline)
                    {
                        foreach (Point point in (fe as Polyline).Points)
                        {
                            if (point.Y < top) top = point.Y;
                            if (point.X < left) left = point.X;
                            if (point.X > right) right = point.X;
                            if (point.Y > bottom) bottom = point.Y;
                        }
                    }
                    groupCanvas.Children.Add(fe);
                }
                frameworkElement.SetValue(Canvas.TopProperty, top);
                frameworkElement.SetValue(Canvas.LeftProperty, left);
                frameworkElement.Height = bottom - top;
                frameworkElement.Width = right - left;
                Panel.SetZIndex(frameworkElement, Zindex);
                // The second pass moves each member into the group's coordinates by subtracting
                // left and top. With the example group at (120,80), the member at (200,150) moves
                // to (80,70).
                foreach (FrameworkElement fe in groupCanvas.Children)
                {
                    fe.Tag = ShapeTag.None;
                    if (fe is Control || fe is GroupBorder || fe is ButtonLinkBorder || fe is ImageBorder || fe is Ellipse || fe is Rectangle)
                    {
                        fe.SetValue(Canvas.TopProperty, (double)fe.GetValue(Canvas.TopProperty) - top);
                        fe.SetValue(Canvas.LeftProperty, (double)fe.GetValue(Canvas.LeftProperty) - left);
                    }
                    else if (fe is Path)
                    {
                        // The path's points are copied out and shifted, then a new closed geometry
                        // is built from them and replaces the old one. That geometry starts at the
                        // first point, with all points in one PolyLineSegment, so the path needs
                        // at least one point.
                        Path path = fe as Path;
                        Point[] points = path.GetSegment().Points.ToArray();
                        for (int j = 0; j < points.Length; j++)
                        {
                            points[j].X = points[j].X - left;
                            points[j].Y = points[j].Y - top;
                        }
                        PolyLineSegment segment = new PolyLineSegment();
                        segment.Points = new PointCollection(points);
                        PathFigure figure = new PathFigure();
                        figure.IsClosed = true;
                        figure.StartPoint = points[0];
                        figure.Segments.Add(segment);
                        PathGeometry geometry = new PathGeometry();
                        geometry.Figures.Add(figure);
                        path.Data = geometry;
                    }
                    else if (fe is Polyline)
                    {
                        Polyline polyline = fe as Polyline;
                        Point[] points = polyline.Points.ToArray();
                        // The polyline's own point collection is cleared and refilled with the
                        // shifted points.
                        polyline.Points.Clear();
                        for (int j = 0; j < points.Length; j++)
                        {
                            points[j].X = points[j].X - left;
                            points[j].Y = points[j].Y - top;
                            polyline.Points.Add(points[j]);
                        }
                    }
                }
                // The inner canvas is disabled, so its members take no input of their own and the
                // group acts as one element.
                groupCanvas.IsEnabled = false;
                frameworkElement.Child = groupCanvas;
                // The Uid is "Group" followed by the tool's counter, which is then advanced so the
                // next group gets a new number.
                frameworkElement.Uid = "Group" + selectedTool.UidCounter;
                selectedTool.UidCounter++;
                frameworkElement.Tag = ShapeTag.None;
                canvas.Children.Add(frameworkElement);
                // The group goes first in the history queue and its members follow; IsGroup 1 marks a grouping.
                UidQueue.Insert(0, frameworkElement);
                HistoryItem item = new HistoryItem();item.FrameworkElementQueue = UidQueue;item.Remove = false;item.IsGroup = 1;item.Action = "Собрана группа";
                SelectedTool_AddHistoryAction(item);
                // The new group becomes the tool's selection.
                selectedTool.selectShape(frameworkElement, true);
            }
        }

        /// <summary>
        /// Разобрать выделенные группы элементов
        /// </summary>
        private void ungroupButton_Click(object sender, RoutedEventArgs e)
        {
            ungroupButton.IsChecked = false;
            if (selectedTool != null)
            {
                // A group in the selection means an ungroup runs; only then is the selection cleared.
                bool ungrouped = selectedTool.Selection.OfType<GroupBorder>().Any();
                // With one selected element, it is ungrouped only if it is a GroupBorder. With
                // several, each GroupBorder among them is ungrouped and the rest are left alone.
                // Each Ungroup call records its own history item.
                if (selectedTool.Selection.Count == 1)
                {
                    FrameworkElement frameworkElement = selectedTool.Selection.First();
                    if (frameworkElement is GroupBorder)
                    {
                        Ungroup(frameworkElement, true);
                    }
                }
                else if (selectedTool.Selection.Count > 1)
                {
                    // The selection is enumerated while Ungroup adds to and removes from the main
                    // canvas. Selection is the tool's own list, which those calls do not change.
                    foreach (FrameworkElement groupBoder in selectedTool.Selection)
                    {
                        if (groupBoder is GroupBorder)
                        {
                            Ungroup(groupBoder, true);
                        }
                    }                    
                }
                if (ungrouped) { selectedTool.selectShapes(null); }
            }
        }

        /// <summary>
        /// Разобрать группу элементов
        /// </summary>
        private void Ungroup(FrameworkElement frameworkElement, bool history)
        {
            // The caller must pass a GroupBorder whose Child is a Canvas. Members hold coordinates
            // relative to the group, so the group's left and top are added back to each one.
            GroupBorder groupBorder = frameworkElement as GroupBorder;
            double left = (double)groupBorder.GetValue(Canvas.LeftProperty);
            double top = (double)groupBorder.GetValue(Canvas.TopProperty);
            int Zindex = 0;
            Canvas group = groupBorder.Child as Canvas;
            foreach (FrameworkElement insideFrameworkElement in group.Children)
            {
                if (Canvas.GetZIndex(insideFrameworkElement) > Zindex)
                {
                    Zindex = Canvas.GetZIndex(insideFrameworkElement);
                }
            }
            // diff shifts all member ZIndexes together so that the topmost member lands on the
            // group's own ZIndex and their order is kept. A group at 7 with members at 2 and 5
            // gives diff 2, so the members become 4 and 7.
            int diff = Canvas.GetZIndex(groupBorder) - Zindex;
            // The history holds the group with its members, as it was before they leave it.
            FrameworkElement groupCopy = CopyElements(new List<FrameworkElement> { groupBorder })[0];
            List<FrameworkElement> UidQueue = new List<FrameworkElement>();
            // Each pass handles group.Children[0] and removes it from the group, which shrinks the
            // collection and ends the loop.
            while (group.Children.Count > 0)
            {
                if (group.Children[0] is Path)
                {
                    Path path = group.Children[0] as Path;
                    Point[] points = path.GetSegment().Points.ToArray();
                    // The path leaves the group canvas before canvas.Children.Add, since an
                    // element can have only one parent. Its geometry is rebuilt from the shifted
                    // points as in groupButton_Click.
                    group.Children.Remove(path);
                    for (int j = 0; j < points.Length; j++)
                    {
                        points[j].X = points[j].X + left;
                        points[j].Y = points[j].Y + top;
                    }
                    PolyLineSegment segment = new PolyLineSegment();
                    segment.Points = new PointCollection(points);
                    PathFigure figure = new PathFigure();
                    figure.IsClosed = true;
                    figure.StartPoint = points[0];
                    figure.Segments.Add(segment);
                    PathGeometry geometry = new PathGeometry();
                    geometry.Figures.Add(figure);
                    path.Data = geometry;
                    Panel.SetZIndex(path, Canvas.GetZIndex(path) + diff);
                    canvas.Children.Add(path);
                    UidQueue.Add(path);
                }
                else if (group.Children[0] is Polyline)
                {
                    // The polyline's own points are shifted in place, and it changes parent only
                    // after its ZIndex is adjusted.
                    Polyline polyline = group.Children[0] as Polyline;
                    Point[] points = polyline.Points.ToArray();
                    polyline.Points.Clear();
                    for (int j = 0; j < points.Length; j++)
                    {
                        points[j].X = points[j].X + left;
                        points[j].Y = points[j].Y + top;
                        polyline.Points.Add(points[j]);
                    }
                    Panel.SetZIndex(polyline, Canvas.GetZIndex(polyline) + diff);
                    group.Children.Remove(polyline);
                    canvas.Children.Add(polyline);
                    UidQueue.Add(polyline);
                }
                else if (group.Children[0] is Control || group.Children[0] is GroupBorder || group.Children[0] is ImageBorder || group.Children[0] is ButtonLinkBorder || group.Children[0] is Ellipse || group.Children[0] is Rectangle)
                {
                    // Box-like members get the group's left and top added back, so a member at
                    // (80,70) in a group at (120,80) returns to (200,150).
                    FrameworkElement frElement = group.Children[0] as FrameworkElement;
                    frElement.SetValue(Canvas.TopProperty, (double)frElement.GetValue(Canvas.TopProperty) + top);
                    frElement.SetValue(Canvas.LeftProperty, (double)frElement.GetValue(Canvas.LeftProperty) + left);
                    Panel.SetZIndex(frElement, Canvas.GetZIndex(frElement) + diff);
                    group.Children.Remove(frElement);
                    canvas.Children.Add(frElement);
                    UidQueue.Add(frElement);

                }
                else if (group.Children[0] is ButtonLinkBorder)
                {
                    ButtonLinkBorder buttonlink = group.Children[0] as ButtonLinkBorder;
                    System.Windows.Controls.Button internalButton = buttonlink.Child as System.Windows.Controls.Button;
                    internalButton.PreviewMouseDown += selectedTool.Butt_MouseDown;
                    internalButton.PreviewMouseMove += selectedTool.Butt_MouseMove;
                    internalButton.PreviewMouseUp += selectedTool.Butt_MouseUp;
                    buttonlink.SetValue(Canvas.TopProperty, (double)buttonlink.GetValue(Canvas.TopProperty) + top);
                    buttonlink.SetValue(Canvas.LeftProperty, (double)buttonlink.GetValue(Canvas.LeftProperty) + left);
                    Panel.SetZIndex(buttonlink, Canvas.GetZIndex(buttonlink) + diff);
                    group.Children.Remove(buttonlink);
                    canvas.Children.Add(buttonlink);
                    UidQueue.Add(buttonlink);
                }
            }
            // The history queue holds the pre-ungroup copy of the group first, then the freed
            // members; IsGroup 2 marks an ungroup.
            UidQueue.Insert(0, groupCopy);
            HistoryItem item = new HistoryItem();item.FrameworkElementQueue = UidQueue;item.Remove = false;item.IsGroup = 2;item.Action = "Группа разобрана"; 
            SelectedTool_AddHistoryAction(item);
            // The emptied group is detached from its inner canvas and removed from the page after
            // the history item is recorded.
            groupBorder.Child = null;
            canvas.Children.Remove(groupBorder);
        }
    }
    #endregion
}
