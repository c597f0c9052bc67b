/*
 * Handles startup and commands for the editor's main window, and lays out template previews of
 * devices and their IO elements on a canvas. The constructor wires the shared DrawTool's events,
 * loads template.xml and builds three preview canvases. After the first render, the window either
 * offers to restore temp.vme when settings.xml flags it, or opens a file passed on the command
 * line. A timer writes unsaved work to temp.vme, and the recent-files menu and Windows jump list
 * are rebuilt from settings.xml. Ribbon commands switch the DrawTool between modes, and pressing
 * an active tool's button a second time returns to Pointer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using System.Xml;
using Fluent;
using Microsoft.Win32;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using VisualEditor.Properties;
using VisualEditor.Tools;
using System.Windows.Shapes;
using MahApps.Metro.Controls;
using System.Resources;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;





namespace VisualEditor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : MetroWindow, IRibbonWindow
    {
        private System.Windows.Media.SolidColorBrush TemplateCS_Brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 129, 189));
        /// <summary>
        /// Fill for the half-transparent device rectangles drawn by NewDevice.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TemplatePP_Brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 181, 146));
        /// <summary>
        /// Fill for every rectangle or ellipse that NewIO positions.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TemplateIO_Brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 176, 80));


        private int DeviderState = -1;

     

        public ArrayList CSPults = new ArrayList();

        /// <summary>
        /// Holds a Dictionary but exposes only its pair-collection interface, so entries are added
        /// and removed as KeyValuePair values instead of through an indexer.
        /// </summary>
        public ICollection<KeyValuePair<string, string>> EventTable = new Dictionary<string, string>();
        public ArrayList CustomEventTables = new ArrayList();

        /// <summary>
        /// Running counters kept as doubles; NewDevice advances devicecounter once per call and
        /// NewIO advances IOcounter once per element it draws.
        /// </summary>
        public double sectioncounter = 1;
        public double devicecounter = 1;
        public double IOcounter = 1;
        public double idcounter = 1;
        /// <summary>
        /// Character counts used as divisors when label fonts are sized: PPTextLength in NewDevice,
        /// IOTextLength in NewIO. They start at 1, a non-zero divisor.
        /// </summary>
        private int CSTextLength = 1;
        private int PPTextLength = 1;
        private int IOTextLength = 1;

        public string Result = "";
        public bool ShortText = true;
        public byte[] SectionDividers = new byte[] { 0x80 };
        public byte SystemNumber = 0x01;

        public ArrayList compare = new ArrayList();


        private bool updatePopup = true;
        /// <summary>
        /// False while there are unsaved changes. The autosave tick writes temp.vme only in that
        /// state, and restoring from temp.vme sets it false again.
        /// </summary>
        private bool saved = true;

        /// <summary>
        /// Empty when the document has no file of its own; Ctrl+S then goes through the Save As
        /// dialog instead of saving in place.
        /// </summary>
        private string openedfilepath = "";

        // Стек для запоминания последних действий
        private Stack<HistoryItem> HistoryUndo = new Stack<HistoryItem>();
        private Stack<HistoryItem> HistoryRedo = new Stack<HistoryItem>();

        // Таймер автосохранения
        int defaultLoadingScreenValue = 200;
        private DispatcherTimer autosaveTimer = new DispatcherTimer();


        public MainWindow()
        {
            InitializeComponent();

            // The tool is created before anything else here because each of the following lines
            // subscribes to one of its events.
            selectedTool = new DrawTool(this, workspace, border, canvas, DrawToolType.Pointer, scaleTransform);

            selectedTool.SelectionChange += selectedTool_SelectionChange;
            selectedTool.MoveItem += SelectedTool_MoveItem;
            selectedTool.ZoomChange += selectedTool_ZoomChange;
            selectedTool.ScrollChange += SelectedTool_ScrollChange;
            selectedTool.AddHistoryAction += SelectedTool_AddHistoryAction;
            selectedTool.DoUndo += SelectedTool_DoUndo;
            selectedTool.DoRedo += SelectedTool_DoRedo;
            selectedTool.AddImage += SelectedTool_AddImage;
            selectedTool.AddClipboardAction += SelectedTool_AddClipboardAction;
            selectedTool.TextBoxEdit += SelectedTool_TextBoxEdit;
            UpdateButtons();


            // Добавление хендлеров для поля вставки текста
            DataObject.AddPastingHandler(FontSizeTB, FontSizePasteHandler);
            // All six numeric property boxes share one paste handler; the font size box has its
            // own.
            DataObject.AddPastingHandler(X_DoubleUpDown, DoubleUpDownPasteHandler);
            DataObject.AddPastingHandler(Y_DoubleUpDown, DoubleUpDownPasteHandler);
            DataObject.AddPastingHandler(Z_DoubleUpDown, DoubleUpDownPasteHandler);
            DataObject.AddPastingHandler(WidthDoubleUpDown, DoubleUpDownPasteHandler);
            DataObject.AddPastingHandler(HeightDoubleUpDown, DoubleUpDownPasteHandler);
            DataObject.AddPastingHandler(AngleDoubleUpDown, DoubleUpDownPasteHandler);
            

            CreateConnectedImageList();
            CreateExamplesList();

            // template.xml is read from the application directory, and both the parsed document
            // and its path are passed to XMLFileLoader.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "template.xml");
            XMLFileLoader(xmlDoc, AppDomain.CurrentDomain.BaseDirectory + "template.xml");
            // Builds one preview per template name. Template2 gets the Iconic layout and Template1
            // the Normal one, so the names do not follow the controls' numbering.
            MainStructute(null, "Iconic", Template2);
            MainStructute(null, "Normal", Template1);
            MainStructute(null, "Multi", Template3);

            // The interval is given as 600000 milliseconds, which TimeSpan normalises to 10
            // minutes, so the first autosave can happen 10 minutes after startup.
            autosaveTimer.Tick += new EventHandler(AutosaveTimer_Tick);
            autosaveTimer.Interval = new TimeSpan(0, 0, 0, 0, 600000);
            autosaveTimer.Start();
        }



        private void SelectedTool_TextBoxEdit(object sender, EventArgs e)
        {
            DisableSystemValues();
        }

        private void metroWindow_ContentRendered(object sender, EventArgs e)
        {
            
            // AddtoRecentMenu both rebuilds the recent-file lists and reports whether settings.xml
            // asks for a restore, so it runs on every start.
            bool restore = false;
          
            restore = AddtoRecentMenu(restore);

            // result stays false when no restore is offered, so control falls through to the
            // command-line check.
            bool? result = false;
            if (restore)
            {
                // Topmost keeps the modal restore prompt above other windows.
                result = new Restore() { Topmost = true }.ShowDialog();
                if (result == false)
                {
                    // Only an explicit false reaches SaveToSettings; a null dialog result neither
                    // records "no" nor restores.
                    SaveToSettings(null, "no");
                }
            }
            if (result == true)
            {
                // Restored work is loaded from temp.vme but treated as a new, unsaved document:
                // the path is cleared, in-place save is disabled and the unsaved marker is shown,
                // so the user must choose a real file name.
                Load(AppDomain.CurrentDomain.BaseDirectory + "temp.vme");
                openedfilepath = "";
                TitleFileNameLabel.Text = openedfilepath;
                SimpleSaveButton.IsEnabled = false;
                saved = false;
                UnsavedStarLabel.Visibility = System.Windows.Visibility.Visible;
                // Returning here skips any file given on the command line.
                return;
            }

            // An empty string means no file was passed on the command line.
            string args = ((App)Application.Current).commandline;

            if (args != "")
            {
                Load(args);
            }
            
        }

        /// <summary>
        /// Rebuilds the recent-files menu and the taskbar jump list from the Path attribute of each
        /// child of the settings root, keeping only paths whose files still exist. Returns true
        /// when the root's Crushed attribute is "yes" and otherwise returns the value passed in, so
        /// the caller's flag can be raised here but never cleared.
        /// </summary>
        private bool AddtoRecentMenu(bool restore)
        {
            // Clearing first makes repeated calls replace the menu instead of appending to it.
            RecentFilesMenu.Children.Clear();

            string settingspath = AppDomain.CurrentDomain.BaseDirectory + "settings.xml";
            ArrayList recentfiles = new ArrayList();

            if (File.Exists(settingspath))
            {
                XmlDocument xmlDoc = GetXmlFromFile(settingspath, true);

                if (xmlDoc != null)
                {
                   
                    // A "yes" only sets the returned flag; settings.xml is not changed here.
                    if (xmlDoc.DocumentElement.Attributes["Crushed"].Value == "yes")
                    {
                           restore = true;
                        
                       
                    }
                    foreach (XmlNode xnode in xmlDoc.DocumentElement.ChildNodes.OfType<XmlNode>()) //Добавляем недавние файлы
                    {
                        string path = xnode.Attributes["Path"].Value;
                        if (File.Exists(path))
                        {
                            recentfiles.Add(path);
                        }
                    }
                }
            }

            // Грохаем все и перезаписываем

            JumpList jumpList = new JumpList();

            // A fresh JumpList is filled and then installed by SetJumpList, replacing the previous
            // one; with no recent files the jump list ends up empty.
            foreach (string path in recentfiles)
            {
                JumpTask jumpTask = new JumpTask();
                jumpTask.ApplicationPath = path;
                jumpTask.IconResourcePath = AppDomain.CurrentDomain.BaseDirectory + "main.ico";
                jumpTask.Title = path;
                jumpTask.Description = "Открыть " + path;
                jumpTask.CustomCategory = "Недавние:";
                jumpList.JumpItems.Add(jumpTask);

                Fluent.MenuItem menuItem = new Fluent.MenuItem();
                string filename = System.IO.Path.GetFileName(path);
                menuItem.ToolTip = "Открыть: " + filename;
                Grid grd = new Grid();
                grd.Width = 32;
                grd.Height = 32;
                System.Windows.Shapes.Path p = new System.Windows.Shapes.Path();
                p.Fill = Background;
                p.Data = System.Windows.Media.Geometry.Parse("F1 M 20.5833,55.4167C 15.8333,55.4167 22.1667,49.875 22.1667,49.875L 25.3333,42.75L 31.6667,49.0833L 25.3333,52.25L 45.9167,52.25L 49.0833,55.4167L 20.5833,55.4167 Z M 36.4166,47.5L 33.25,47.5L 26.9167,41.1667L 26.9167,38L 36.4166,47.5 Z M 33.7922,33.7922C 31.7487,36.1262 31.0588,38.0282 30.4792,39.1875L 28.8958,37.6042C 28.8958,37.6042 26.9167,36.4167 31.6667,31.6667L 33.7922,33.7922 Z M 36.8125,45.5209L 31.6666,40.375C 32.5843,38.7691 33.1757,36.8972 34.8701,34.8702L 42.75,42.75C 42.75,42.75 38.3958,47.1042 36.8125,45.5209 Z M 36.3335,33.1669C 43.0389,25.5565 53.6589,16.7098 60.1063,11.079C 62.2302,12.8251 64.1438,14.8176 65.8035,17.0128L 44.3333,41.1667L 36.3335,33.1669 Z M 57.1116,8.87302L 58.5878,9.89903C 52.0599,15.7961 41.6159,25.1447 35.2855,32.1189L 33.25,30.0833L 57.1116,8.87302 Z ");
                p.Stretch = System.Windows.Media.Stretch.Fill;
                p.Width = 32;
                p.Height = 32;
                grd.Children.Add(p);
                menuItem.Icon = grd;
                menuItem.Header = filename;
                // The full path is stored in Tag for OpenFileClickInMenu, while the header shows
                // only the file name.
                menuItem.Tag = path;
                menuItem.Click += OpenFileClickInMenu;
                RecentFilesMenu.Children.Add(menuItem);                
                // The menu and its header are only made visible inside the loop, so with no recent
                // files their visibility is left untouched.
                RecentFilesMenu.Visibility = Visibility.Visible;
                RecentFilesMenuHeader.Visibility = Visibility.Visible;
            }

            JumpList.SetJumpList(Application.Current, jumpList);
            return restore;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Отступ от левого края
            Point pos = new Point((workspace.ActualWidth - border.ActualWidth) / 2.0, (workspace.ActualHeight - border.ActualHeight) / 2.0);
            Canvas.SetLeft(border, pos.X);
            // The centred offsets are stored in LMiddleofWorkspace and TMiddleofWorkspace; for
            // example, a workspace 1200 wide and a border 800 wide give a left offset of 200.
            LMiddleofWorkspace = pos.X;
            Canvas.SetTop(border, pos.Y);
            TMiddleofWorkspace = pos.Y;

            // The default fill uses the same RGB as TemplateCS_Brush; the colour popup, the font
            // popup and the tool all start from these values.
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(0x4F, 0x81, 0xBD));
            setColorPopupBrush(brush, Brushes.Black);
            setFontPopup(new FontFamily("Courier New"), 18, true, false, HorizontalAlignment.Left, VerticalAlignment.Top);
            selectedTool.CurrentBrush = brush;
            selectedTool.CurrentBorderBrush = Brushes.Black;
            // The tool receives the combo box's selected index, not a measured width.
            selectedTool.CurrentLineWidth = lineWidthComboBox.SelectedIndex;
            // The title bar is looked up by name in the visual tree, which only holds the ribbon
            // parts once the window has loaded.
            TitleBar = TreeHelper.FindChild<RibbonTitleBar>(this, "RibbonTitleBar");

            TitleBar.InvalidateArrange();
            TitleBar.UpdateLayout();

            // The initial zoom is the width ratio minus 0.2; a 1200 workspace and an 800 border
            // give 1.5 - 0.2 = 1.3.
            zoomSlider.Value = workspace.ActualWidth / border.ActualWidth - 0.2;

            // Setting Collapsed and then Visible puts the tools group through a visibility change
            // right after load.
            toolsGroup.Visibility = System.Windows.Visibility.Collapsed;
            toolsGroup.Visibility = System.Windows.Visibility.Visible;
        }

        private void AutosaveTimer_Tick(object sender, EventArgs e)
        {
            // Only documents with unsaved changes are autosaved. The save always goes to temp.vme
            // with "yes" as the second argument, never to the opened file.
            if (saved == false)
            {
                Save(AppDomain.CurrentDomain.BaseDirectory + "temp.vme", "yes");
                
            }
        }

        private void OpenFileClickInMenu(object sender, RoutedEventArgs e)
        {
            // Tag holds the full path that AddtoRecentMenu stored.
            Load((sender as Fluent.MenuItem).Tag.ToString());
        }

        private void metroWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+O reuses the Open command handler, which does not read its null arguments.
            if ((e.Key == System.Windows.Input.Key.O) &&
                ((Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control))
            {
                cmd_Open(null, null);
            }

            if ((e.Key == System.Windows.Input.Key.S) &&
                ((Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control))
            {
                // Ctrl+S saves straight to the open file when there is one, and falls back to the
                // Save As dialog for a document that has no file yet.
                if (openedfilepath != "")
                {
                    Save(openedfilepath, "no");
                }
                else
                {
                    cmd_Save(null, null);
                }
            }

        }


        /// <summary>
        /// Draws one device template: a half-transparent rectangle whose top is at y - heightd, an
        /// optional bold ID label, and then its IO elements through NewIO. y is the device's bottom
        /// edge and the return value is its top, so successive calls can stack devices upward. For
        /// the Normal layout, IO_List is reversed in place, which changes the order of the caller's
        /// list.
        /// </summary>
        double NewDevice(double x, double y, System.Windows.Shapes.Rectangle rect, ArrayList IO_List,
            int SectionHeight, int SectionWidth, string Template, Canvas cnvs)
        {
            // Normal layout uses one section for the header plus one per IO; for example, 3 IOs at
            // SectionHeight 20 give (3 + 1) * 20 = 80.
            int heightd = (IO_List.Count + 1) * SectionHeight;
            int Multiplier = 2;


            // Iconic fits four icons per row below a two-section header. With 6 IOs, a = 6 - 4 =
            // 2, so Multiplier is 3 and heightd is 60 at SectionHeight 20; 0 to 4 IOs keep
            // Multiplier at 2.
            if (Template == "Iconic")
            {
                int a = IO_List.Count;
                while (a > 4)
                {
                    a = a - 4;
                    Multiplier++;
                }
                heightd = SectionHeight * Multiplier;
            }

            if (Template == "Multi")
            {
                // Multi has a fixed height of one and a half sections, truncated to int (30 at
                // SectionHeight 20).
                heightd = (int)(SectionHeight * 1.5);
            }


            if ((Template == "Iconic") || (Template == "Multi"))
            {
                rect.Style = DrawTool.CalculateShapeStyle(TemplatePP_Brush, System.Windows.Media.Brushes.Black, 1);

                rect.SetValue(Canvas.TopProperty, y - heightd);
                rect.SetValue(Canvas.LeftProperty, x);
                rect.Width = SectionWidth;
                rect.Height = heightd;
            }
            else
            {
                // Normal devices are inset by 2 on each side and made 1 shorter than their slot.
                rect.Style = DrawTool.CalculateShapeStyle(TemplatePP_Brush, System.Windows.Media.Brushes.Black, 1);

                rect.SetValue(Canvas.TopProperty, y - heightd);
                rect.SetValue(Canvas.LeftProperty, x + 2);
                rect.Width = SectionWidth - 4;
                rect.Height = heightd - 1;
            }


            // Template shapes get the None tag, take the canvas cursor and are drawn at half
            // opacity, and so do the IO shapes in NewIO.
            rect.Tag = ShapesExtension.ShapeTag.None;
            rect.Cursor = canvas.Cursor;
            rect.Opacity = .5;
            cnvs.Children.Add(rect);

            // A label is only drawn when the rectangle carries a non-empty ID.
            if (Prop.GetID(rect) != "" && Prop.GetID(rect) != null)
            {
                Label labeldev = new Label();

                // The font size is the smaller of a width-fit estimate and the section height
                // minus 4. For example, SectionWidth 100 and PPTextLength 10 give (94 * 1.42) / 10
                // = 13.348, truncated to 13, against 16 for SectionHeight 20.
                int fsize = (int)(((SectionWidth - 6) * 1.42) / PPTextLength);
                int hsize = SectionHeight - 4;
                int fsz = hsize;
                if (fsize < hsize) fsz = fsize;

                if ((Template == "Iconic") || (Template == "Multi"))
                {
                    // The icon layouts roughly double the fitted size but cap it at the section
                    // height minus 4, so 13 becomes 25 and is then capped at 16.
                    fsz = fsz * 2 - 1;
                    if (fsz > hsize) fsz = hsize;
                    labeldev.FontFamily = new FontFamily("Calibri");
                }
                else
                {
                    labeldev.FontFamily = new FontFamily("Courier New");
                }

                labeldev.FontSize = fsz;
                labeldev.FontWeight = FontWeights.Bold;
                labeldev.FontStyle = FontStyles.Normal;

                TextBlock myTextBlock = new TextBlock();
                myTextBlock.TextWrapping = TextWrapping.Wrap;
                myTextBlock.Text = Prop.GetID(rect);
                labeldev.Padding = new Thickness(0);
                labeldev.Content = myTextBlock;
                labeldev.Tag = ShapesExtension.ShapeTag.None;
                labeldev.Style = DrawTool.CalculateControlStyle(Brushes.Black);

                // Normal labels sit 6 to the right of x and 1.5 below the device top; the icon
                // layouts align the label with the rectangle's inner edge instead.
                double rx = x + 6;                
                double ry = y - heightd + 1.5;
                labeldev.Width = SectionWidth - 9;
                labeldev.Height = SectionHeight;

                if ((Template == "Iconic") || (Template == "Multi"))
                {
                    ry = y - heightd;
                    rx = x + 2;
                    labeldev.Width = SectionWidth - 4;
                }

                labeldev.SetValue(Canvas.TopProperty, ry);
                labeldev.SetValue(Canvas.LeftProperty, rx);
                labeldev.Cursor = canvas.Cursor;
                cnvs.Children.Add(labeldev);
            }

            devicecounter++;

            int n = 0;
            double startx = x;
            if ((Template == "Iconic") || (Template == "Multi"))
            {
                // For the icon layouts, y moves to the bottom of the first icon row, two sections
                // below the device top; heightd 60 and SectionHeight 20 put it at y - 20.
                y = y - heightd + SectionHeight * 2;
            }
            else
            {
                // Normal IOs are drawn upward from the bottom, so reversing the list puts the
                // first entry directly under the header and the last entry at the bottom.
                IO_List.Reverse();
            }
            foreach (System.Windows.FrameworkElement element in IO_List)
            {
                if ((Template == "Iconic") || (Template == "Multi"))
                {
                    // After every fourth icon, placement wraps to a new row one section lower and
                    // returns to the left edge.
                    if (n == 4)
                    {
                        n = 0;
                        y = y + SectionHeight;
                        x = startx;
                    }
                }
                // Multi never calls NewIO and never increments n, so its IO elements are neither
                // drawn nor wrapped; only x advances.
                if (Template != "Multi")
                {
                    y = NewIO(x, y, element, SectionHeight, SectionWidth, Template, cnvs);
                    n++;
                }
                
                if ((Template == "Iconic") || (Template == "Multi"))
                {
                    // Icons are spaced 1.025 sections apart, which is 20.5 units at SectionHeight
                    // 20.
                    x = x + SectionHeight * 1.025;
                }
            }

            if ((Template == "Iconic") || (Template == "Multi"))
            {
                // The climb back up undoes each extra icon row added beyond the first two header
                // sections and steps over that row's height as well, so the return value below is
                // this device's top.
                Multiplier = Multiplier - 2;

                while (Multiplier > 0)
                {
                    y = y - SectionHeight * 2;
                    Multiplier--;
                }

            }

            // For Normal, this step reaches the device top: with 3 IOs at 20, NewIO took y down by
            // 60, and this last 20 reaches y - 80, the rectangle's top.
            y = y - SectionHeight;

            // For Multi with heightd 30 and SectionHeight 20, y starts at y + 10; subtracting 20
            // above and 20 here gives y - 30, its top.
            if (Template == "Multi")
            {
                y = y - SectionHeight;
            }

            // For Iconic with 6 IOs, the row loop ends back at the bottom Y. The climb leaves Y -
            // 40 and the step above leaves Y - 60, and these two lines give Y - 60 + 60 - 40 - 20
            // = Y - 60, the top.
            if (Template == "Iconic")
            {
                y = y + heightd - SectionHeight * 2;
                y = y - SectionHeight;
            }
            return y;
            
        }

        /// <summary>
        /// Positions and styles one IO element that the caller created, adds it to cnvs, and may
        /// label it. y is the bottom of the element's slot. Non-Iconic templates return y -
        /// SectionHeight so the next IO stacks above it, while Iconic returns y unchanged because
        /// NewDevice moves along the row itself.
        /// </summary>
        double NewIO(double x, double y, System.Windows.FrameworkElement ele,
            int SectionHeight, int SectionWidth, string Template, Canvas cnvs)
        {
            int height = SectionHeight;

            // Anything that is not a Rectangle is treated as an Ellipse. Any other element type
            // would make ellipse null here.
            if (ele is System.Windows.Shapes.Rectangle)
            {
                System.Windows.Shapes.Rectangle rectangle = ele as System.Windows.Shapes.Rectangle;
                // Iconic draws a square icon 2 smaller than a section; other templates draw a bar
                // inset by 4 on each side, one section tall minus 1.
                if (Template == "Iconic")
                {
                    rectangle.SetValue(Canvas.TopProperty, y - height + 1);
                    rectangle.SetValue(Canvas.LeftProperty, x);
                    rectangle.Width = height - 2;
                    rectangle.Height = height - 2;
                }
                else
                {
                    rectangle.SetValue(Canvas.TopProperty, y - height - 2);
                    rectangle.SetValue(Canvas.LeftProperty, x + 4);
                    rectangle.Width = SectionWidth - 8;
                    rectangle.Height = height - 1;
                }

                rectangle.Tag = ShapesExtension.ShapeTag.None;
                rectangle.Style = DrawTool.CalculateShapeStyle(TemplateIO_Brush, System.Windows.Media.Brushes.Black, 1);
                rectangle.Cursor = canvas.Cursor;
                rectangle.Opacity = .5;
                cnvs.Children.Add(rectangle);
            }
            else
            {
                // Ellipses are always square icons of SectionHeight - 2, whatever the template.
                System.Windows.Shapes.Ellipse ellipse = ele as System.Windows.Shapes.Ellipse;
                ellipse.Tag = ShapesExtension.ShapeTag.None;
                ellipse.Style = DrawTool.CalculateShapeStyle(TemplateIO_Brush, System.Windows.Media.Brushes.Black, 1);
                ellipse.SetValue(Canvas.TopProperty, y - height + 1);
                ellipse.SetValue(Canvas.LeftProperty, x);
                ellipse.Width = height - 2;
                ellipse.Height = height - 2;
                ellipse.Cursor = canvas.Cursor;
                ellipse.Opacity = .5;
                cnvs.Children.Add(ellipse);
            }

            // Icons carry no text. Labels only appear in bar layouts, and only for elements with a
            // non-empty ID.
            if (Template != "Iconic")
            {
                if (Prop.GetID(ele) != "" && Prop.GetID(ele) != null)
                {
                    Label labelio = new Label();

                    labelio.FontFamily = new FontFamily("Courier New");
                    labelio.Padding = new Thickness(0);

                    // Uses the same width-fit rule as the device label, divided by IOTextLength
                    // instead and without doubling.
                    int fsize = (int)(((SectionWidth - 6) * 1.42) / IOTextLength);
                    int hsize = SectionHeight - 4;

                    if (fsize < hsize)
                    {
                        labelio.FontSize = fsize;
                    }
                    else
                    {
                        labelio.FontSize = hsize;
                    }

                    labelio.FontWeight = FontWeights.Bold;
                    labelio.FontStyle = FontStyles.Normal;

                    TextBlock myTextBlock = new TextBlock();
                    myTextBlock.TextWrapping = TextWrapping.Wrap;
                    myTextBlock.Text = Prop.GetID(ele);
                    labelio.Content = myTextBlock;
                    labelio.Tag = ShapesExtension.ShapeTag.None;
                    labelio.Style = DrawTool.CalculateControlStyle(Brushes.Black);
             
                    double labelTop = y - height;
                    double labelLeft = x + 6;
                    labelio.SetValue(Canvas.TopProperty, labelTop);
                    labelio.SetValue(Canvas.LeftProperty, labelLeft);
                    labelio.Width = SectionWidth - 9;
                    labelio.Height = SectionHeight;
                    labelio.Cursor = canvas.Cursor;
                    cnvs.Children.Add(labelio);
                }
            }
            // Counted for every element, whether or not it gets a label.
            IOcounter++;

            if (Template != "Iconic")
            {
                y = y - height;
            }

            return y;
            
        }

        private void cmd_Open(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            fd.CheckFileExists = true;
            fd.CheckPathExists = true;
            fd.ValidateNames = true;
            fd.Multiselect = false;
            fd.DefaultExt = ".vme";
            fd.Filter = "Файл VisualEditor|*.vme";
            fd.FilterIndex = 0;

            // Nothing is loaded if the user cancels the dialog.
            if (fd.ShowDialog() == true)
            {
                Load(fd.FileName);
            }
        }

        private void cmd_Save(object sender, ExecutedRoutedEventArgs e)
        {
            selectedTool.SetToolType(DrawToolType.Pointer);
            UpdateButtons();

            SaveFileDialog fd = new SaveFileDialog();
            fd.CheckPathExists = true;
            fd.ValidateNames = true;
            fd.AddExtension = true;
            fd.OverwritePrompt = true;
            fd.DefaultExt = ".vme";
            fd.Filter = "Файл VisualEditor|*.vme";
            fd.FilterIndex = 0;
            // saveok is cleared first and set only after Save returns from a confirmed dialog, so
            // a cancelled dialog leaves it false.
            saveok = false;
            if (fd.ShowDialog() == true)
            {
                Save(fd.FileName, "no");
                saveok = true;
            }
        }

        private void cmd_Pointer(object sender, ExecutedRoutedEventArgs e)
        {
            selectedTool.SetToolType(DrawToolType.Pointer);
            UpdateButtons();
            StatusText.Content = "Инструмент 'Выбор'";
        }

        /// <summary>
        /// Pressing the active tool again returns to Pointer. Otherwise the tool is selected, and
        /// the fill and border colours from the galleries are copied into the popup and into the
        /// tool's brush.
        /// </summary>
        private void cmd_AddPolyline(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedTool.ToolType == DrawToolType.Polyline)
            {
                selectedTool.SetToolType(DrawToolType.Pointer);
            }
            else
            {
                selectedTool.SetToolType(DrawToolType.Polyline);
                System.Windows.Media.Brush brush = new SolidColorBrush(colorGalleryStandard.SelectedColor.Value);
                System.Windows.Media.Brush bordercolor = new SolidColorBrush(colorGalleryBorder.SelectedColor.Value);
                setColorPopupBrush(brush, bordercolor);
                selectedTool.CurrentBrush = brush;
            }
            StatusText.Content = "Инструмент 'Линия'";
            UpdateButtons();
        }

        /// <summary>
        /// Same toggle as the other tool commands, without touching the colours.
        /// </summary>
        private void cmd_AddRectangle(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedTool.ToolType == DrawToolType.Rectangle)
            {
                selectedTool.SetToolType(DrawToolType.Pointer);
            }
            else
            {
                selectedTool.SetToolType(DrawToolType.Rectangle);
            }
            StatusText.Content = "Инструмент 'Прямоугольник'";
            UpdateButtons();
        }

        /// <summary>
        /// Like Polyline, Text refreshes the fill brush from the colour galleries when it is
        /// selected.
        /// </summary>
        private void cmd_AddText(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedTool.ToolType == DrawToolType.Text)
            {
                selectedTool.SetToolType(DrawToolType.Pointer);
            }
            else
            {
                selectedTool.SetToolType(DrawToolType.Text);
                System.Windows.Media.Brush brush = new SolidColorBrush(colorGalleryStandard.SelectedColor.Value);
                System.Windows.Media.Brush bordercolor = new SolidColorBrush(colorGalleryBorder.SelectedColor.Value);
                setColorPopupBrush(brush, bordercolor);
                selectedTool.CurrentBrush = brush;
            }
            StatusText.Content = "Инструмент 'Текст'";
            UpdateButtons();
        }

        private void cmd_AddImage(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedTool.ToolType == DrawToolType.Image)
            {
                selectedTool.SetToolType(DrawToolType.Pointer);
            }
            else
            {
                selectedTool.SetToolType(DrawToolType.Image);
            }
            StatusText.Content = "Инструмент 'Изображение'";
            UpdateButtons();
        }
        private void cmd_AddPF(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedTool.ToolType == DrawToolType.Path)
            {
                selectedTool.SetToolType(DrawToolType.Pointer);
            }
            else
            {
                selectedTool.SetToolType(DrawToolType.Path);
            }
            StatusText.Content = "Инструмент 'Фигура'";
            UpdateButtons();
        }

        private void cmd_AddEllipse(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedTool.ToolType == DrawToolType.Ellipse)
            {
                selectedTool.SetToolType(DrawToolType.Pointer);
            }
            else
            {
                selectedTool.SetToolType(DrawToolType.Ellipse);
            }
            StatusText.Content = "Инструмент 'Эллипс'";
            UpdateButtons();
        }

        private void cmd_AddButtonLink(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedTool.ToolType == DrawToolType.ButtonLink)
            {
                selectedTool.SetToolType(DrawToolType.Pointer);
            }
            else
            {
                selectedTool.SetToolType(DrawToolType.ButtonLink);
            }
            StatusText.Content = "Инструмент 'Кнопка-ссылка'";
            UpdateButtons();
        }

        private void cmd_Delete(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedTool.ToolType == DrawToolType.Delete)
            {
                selectedTool.SetToolType(DrawToolType.Pointer);
            }
            else
            {
                // With more than one shape selected, the selection is deleted at once; with zero
                // or one selected, the tool switches to Delete mode instead.
                if (selectedTool.Selection.Count > 1)
                {
                    selectedTool.DeleteSelected();
                }
                else
                {
                    selectedTool.SetToolType(DrawToolType.Delete);
                }
            }
            UpdateButtons();
        }
    }
}
