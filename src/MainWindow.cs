/*
 * Event handlers for the editor's main window. They cover rename tables (called event tables
 * here), text alignment toggles, focus highlighting on input controls, link-button edits, the
 * reset for a new file, zoom and the prompt shown when closing. A rename table is a StackPanel
 * kept among the canvas children and keyed by its Uid. A Fluent menu item in CustomNamesPanel
 * mirrors it, and the item's Header holds that same Uid. Most edits to a selected element first
 * add a HistoryItem through SelectedTool_AddHistoryAction and then change the element. Most
 * handlers act only while selectedTool is set. Several also require exactly one selected element
 * of a given type. The fields saved and openedfilepath connect the reset for a new file with the
 * closing prompt.
 */
using Fluent;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VisualEditor.Tools;
using System.Xml.Serialization;
using System.Windows.Shapes;
using System.Windows.Threading;
using Path = System.IO.Path;
using Color = System.Windows.Media.Color;

namespace VisualEditor
{
    /// <summary>
    /// Главное окно VisualEditor
    /// </summary>
    public partial class MainWindow : MetroWindow, IRibbonWindow
    {

        #region Таблицы переименований для выбранных элементов

        /// <summary>
        /// Метод добавления новой кнопки в список переименования
        /// </summary>
        /// <param name="IconColor"></param>
        /// <param name="panel"></param>
        /// <returns></returns>
        private Fluent.MenuItem CreateNewCustomList(Color IconColor, StackPanel panel)
        {
            // Builds the menu item for a table and replaces any earlier panel or item with the
            // same name. Calling this twice with the name "Таблица1" leaves one panel on the
            // canvas and one item in the menu, both from the second call.
            Fluent.MenuItem newCustomList = new Fluent.MenuItem();

            // The icon is a 16x16 grid: a light-gray 1-pixel frame around a 12x12 square filled
            // with IconColor.
            Grid g = new Grid();
            g.Width = 16;
            g.Height = 16;

            Border b = new Border();
            b.BorderThickness = new Thickness(1);
            b.VerticalAlignment = VerticalAlignment.Bottom;
            b.Height = 16;
            b.BorderBrush = System.Windows.Media.Brushes.LightGray;
            Border b2 = new Border();
            b2.BorderThickness = new Thickness(0);
            b2.HorizontalAlignment = HorizontalAlignment.Center;
            b2.VerticalAlignment = VerticalAlignment.Center;
            b2.Width = 12;
            b2.Height = 12;
            // One brush is shared by three things: the swatch, the panel background and the menu
            // item's BorderBrush. CustomNamesListSelect_Click later reads BorderBrush to colour
            // the drop-down indicator.
            b2.Background = new SolidColorBrush(IconColor);
            b.Child = b2;
            g.Children.Add(b);

            newCustomList.Icon = g;

            // The Header is the panel's Uid. That name is the only link between the item, the
            // panel on the canvas and the name stored on elements.
            newCustomList.Header = panel.Uid;
            panel.Background = b2.Background;
            newCustomList.BorderBrush = b2.Background;

            StackPanel s = null;

            // Only the first StackPanel with a matching Uid is found, and the loop breaks there.
            // It is removed after the loop because removing a child while enumerating
            // canvas.Children would throw.
            foreach (FrameworkElement item in canvas.Children)
            {
                if (item is StackPanel && panel.Uid == item.Uid)
                {
                    s = item as StackPanel;
                    break;
                }
            }
            if (s != null)
            {
                canvas.Children.Remove(s);
            }


            // Header is typed object, so the texts are compared by value: an edited table comes
            // back from the dialog as another string instance with the same name.
            Fluent.MenuItem m = null;

            // The foreach casts every entry to Fluent.MenuItem, so any other kind of entry in
            // CustomNamesPanel.Items throws InvalidCastException here. The matching item is
            // removed after the loop for the same enumeration reason as above.
            foreach (Fluent.MenuItem item in CustomNamesPanel.Items)
            {
                if (Equals(item.Header, newCustomList.Header))
                {
                    m = item;
                    break;
                }
            }

            if (m != null)
            {
                CustomNamesPanel.Items.Remove(m);
            }

            // The new panel goes onto the canvas. RenameListDropDownButton_Click looks the table
            // up there by Uid.
            canvas.Children.Add(panel);

            // Clicking the item assigns this table to the current selection.
            newCustomList.Click += CustomNamesListSelect_Click;

            CustomNamesPanel.Items.Add(newCustomList);
            // The colour indicator switches to the new table's colour, but the drop-down header
            // text is left as it was.
            RenameListDropDownButtonColor.Background = newCustomList.BorderBrush;

            return newCustomList;
        }

        /// <summary>
        /// Окно переименования таблиц-переименований
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RenameListDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            // Looks up the table named by the drop-down header and loads it into the dialog. If no
            // panel matches, for example while the header reads "События", InitializeValues is
            // never called. There is no break, so with several matches the last one loaded wins.
            // CreateNewCustomList keeps at most one panel per Uid, though.
            CustomNameWindow cnw = new CustomNameWindow();

            foreach (FrameworkElement item in canvas.Children)
            {
                if (item is StackPanel && RenameListDropDownButton.Header.ToString() == item.Uid)
                {
                    cnw.InitializeValues(item as StackPanel, item.Uid);
                }
            }

            // The dialog is passed on whether or not a table was loaded into it.
            EditCustomNames(cnw);

        }

        /// <summary>
        /// Назначение выбранной таблицы переименований выделенным элементам
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomNamesListSelect_Click(object sender, RoutedEventArgs e)
        {
            // Without an active tool there is no selection to change.
            if (selectedTool == null) return;
            object shownHeader = RenameListDropDownButton.Header;
            selectedTool.Selection.ForEach(s =>
            {
                // Images and link buttons never receive a rename table. Every other selected
                // element is handled one by one.
                if (!(s is ImageBorder) && !(s is ButtonLinkBorder))
                {
                    Fluent.MenuItem selectedItem = sender as Fluent.MenuItem;
                    // Reference comparison on object. Picking the table already shown in the
                    // header is a no-op only when the header holds the same instance that was
                    // assigned from this item. The header shown before the loop is compared, so
                    // every selected element gets the table.
                    if (shownHeader != selectedItem.Header)
                    {

                        // A named table is stored on the element by its Header text. The reserved
                        // «Без переименования» entry instead clears the element's table and resets
                        // the header to "События".
                        if (selectedItem.Header.ToString() != "Без переименования")
                        {
                            // Each element gets its own history entry, added before its table
                            // changes. With three eligible elements selected, three entries are
                            // added.
                            List<FrameworkElement> HistList = new List<FrameworkElement>();
                            HistList.Add(s);
                            HistoryItem hi = new HistoryItem()
                            {
                                Action = "Изменены таблицы переименований",
                                FrameworkElementQueue = HistList,
                                Remove = false
                            };
                            SelectedTool_AddHistoryAction(hi);
                            Prop.SetCustomNames(s, selectedItem.Header.ToString());
                            // The header is given the item's own Header instance. A later click on
                            // the same item then compares equal by reference and does nothing. The
                            // loop compares against shownHeader, so this assignment does not stop
                            // the remaining elements from being updated.
                            RenameListDropDownButton.Header = selectedItem.Header;
                        }
                        else
                        {
                            // This test compares string values, unlike the reference test above.
                            // When the header already reads "События", choosing «Без
                            // переименования» records nothing and clears nothing. Trace: the
                            // header shows "Таблица1" and the user picks «Без переименования». The
                            // reference test passes, this test passes, the table is set to null
                            // and the header becomes "События".
                            if (shownHeader.ToString() != "События")
                            {
                                List<FrameworkElement> HistList = new List<FrameworkElement>();
                                HistList.Add(s);
                                HistoryItem hi = new HistoryItem()
                                {
                                    Action = "Изменены таблицы переименований",
                                    FrameworkElementQueue = HistList,
                                    Remove = false
                                };
                                SelectedTool_AddHistoryAction(hi);
                                Prop.SetCustomNames(s, null);
                                RenameListDropDownButton.Header = "События";
                            }

                        }
                        // The colour indicator is updated once per eligible element and in both
                        // branches, even when the second branch skipped the change.
                        RenameListDropDownButtonColor.Background = selectedItem.BorderBrush;
                    }
                }
            }
            );
        }

        #endregion

        #region LostFocusSlider and updown
        /// <summary>
        /// Подсветка NumericUpDown`а при input <byte>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpDown_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Xceed.Wpf.Toolkit.ByteUpDown).Tag = "Focused";
        }

        /// <summary>
        /// Снятие подсветки NumericUpDown`а при input <byte>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpDown_LostFocus(object sender, RoutedEventArgs e)
        {
            (sender as Xceed.Wpf.Toolkit.ByteUpDown).Tag = null;
        }

        /// <summary>
        /// Подсветка NumericUpDown`а при input-e от 0.1 - UM_Speed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoubleUpDown_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Xceed.Wpf.Toolkit.DoubleUpDown).Tag = "Focused";
        }

        /// <summary>
        /// Снятие подсветки NumericUpDown`а при input-e от 0.1 - UM_Speed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoubleUpDown_LostFocus(object sender, RoutedEventArgs e)
        {
            (sender as Xceed.Wpf.Toolkit.DoubleUpDown).Tag = null;
        }
        #endregion

        #region Установка текста слева || справа && Выравнивание текста по горизонтали и вертикали
        /// <summary>
        /// The three horizontal buttons behave as a radio group: the clicked one is checked and the
        /// other two are unchecked. When updatePopup is false, only the buttons' checked state and
        /// colours change. The TextSample preview and the tool's horizontalalignment keep their
        /// values.
        /// </summary>
        private void LeftTextAlignButton_Click(object sender, RoutedEventArgs e)
        {
            LeftTextAlignButton.IsChecked = true;
            RightTextAlignButton.IsChecked = false;
            HorizontalCenterTextAlignButton.IsChecked = false;
            if (updatePopup)
            {
                TextSample.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                if (selectedTool != null) selectedTool.horizontalalignment = System.Windows.HorizontalAlignment.Left;
            }
            // The same brush is passed to all three buttons. ColorToggleButton picks the look from
            // each button's IsChecked, which is why IsChecked is set first.
            Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CC2B579A"));
            ColorToggleButton(LeftTextAlignButton, brush);
            ColorToggleButton(HorizontalCenterTextAlignButton, brush);
            ColorToggleButton(RightTextAlignButton, brush);
        }

        /// <summary>
        /// Centre variant of the horizontal group. It follows the same steps as
        /// LeftTextAlignButton_Click and sets IsChecked before recolouring.
        /// </summary>
        private void HorizontalCenterTextAlignButton_Click(object sender, RoutedEventArgs e)
        {
            HorizontalCenterTextAlignButton.IsChecked = true;
            RightTextAlignButton.IsChecked = false;
            LeftTextAlignButton.IsChecked = false;
            if (updatePopup)
            {
                TextSample.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                if (selectedTool != null) selectedTool.horizontalalignment = System.Windows.HorizontalAlignment.Center;
            }
            Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CC2B579A"));
            ColorToggleButton(LeftTextAlignButton, brush);
            ColorToggleButton(HorizontalCenterTextAlignButton, brush);
            ColorToggleButton(RightTextAlignButton, brush);
        }

        /// <summary>
        /// Right variant of the horizontal group. Only the alignment value differs from the other
        /// two handlers.
        /// </summary>
        private void RightTextAlignButton_Click(object sender, RoutedEventArgs e)
        {
            RightTextAlignButton.IsChecked = true;
            LeftTextAlignButton.IsChecked = false;
            HorizontalCenterTextAlignButton.IsChecked = false;
            if (updatePopup)
            {
                TextSample.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                if (selectedTool != null) selectedTool.horizontalalignment = System.Windows.HorizontalAlignment.Right;
            }
            Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CC2B579A"));
            ColorToggleButton(LeftTextAlignButton, brush);
            ColorToggleButton(HorizontalCenterTextAlignButton, brush);
            ColorToggleButton(RightTextAlignButton, brush);
        }

        /// <summary>
        /// The vertical buttons form their own group of three. They change only the vertical
        /// alignment of the preview and the tool, so the horizontal choice is kept.
        /// </summary>
        private void TopTextAlignButton_Click(object sender, RoutedEventArgs e)
        {
            TopTextAlignButton.IsChecked = true;
            BottomTextAlignButton.IsChecked = false;
            VerticalCenterTextAlignButton.IsChecked = false;
            if (updatePopup)
            {
                TextSample.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                if (selectedTool != null) selectedTool.verticalalignment = System.Windows.VerticalAlignment.Top;
            }
            Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CC2B579A"));
            ColorToggleButton(TopTextAlignButton, brush);
            ColorToggleButton(VerticalCenterTextAlignButton, brush);
            ColorToggleButton(BottomTextAlignButton, brush);
        }

        /// <summary>
        /// Centre variant of the vertical group, gated by updatePopup like the others.
        /// </summary>
        private void VerticalCenterTextAlignButton_Click(object sender, RoutedEventArgs e)
        {
            VerticalCenterTextAlignButton.IsChecked = true;
            BottomTextAlignButton.IsChecked = false;
            TopTextAlignButton.IsChecked = false;
            if (updatePopup)
            {
                TextSample.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                if (selectedTool != null) selectedTool.verticalalignment = System.Windows.VerticalAlignment.Center;
            }

            Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CC2B579A"));
            ColorToggleButton(TopTextAlignButton, brush);
            ColorToggleButton(VerticalCenterTextAlignButton, brush);
            ColorToggleButton(BottomTextAlignButton, brush);
        }

        /// <summary>
        /// Bottom variant of the vertical group. As in every alignment handler, the checked states
        /// are set before ColorToggleButton reads them.
        /// </summary>
        private void BottomTextAlignButton_Click(object sender, RoutedEventArgs e)
        {
            BottomTextAlignButton.IsChecked = true;
            TopTextAlignButton.IsChecked = false;
            VerticalCenterTextAlignButton.IsChecked = false;
            if (updatePopup)
            {
                TextSample.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                if (selectedTool != null) selectedTool.verticalalignment = System.Windows.VerticalAlignment.Bottom;
            }

            Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CC2B579A"));
            ColorToggleButton(TopTextAlignButton, brush);
            ColorToggleButton(VerticalCenterTextAlignButton, brush);
            ColorToggleButton(BottomTextAlignButton, brush);
        }
        #endregion

        #region PopupInfo и NumericUpDown`ы и слайдеры приложения
        /// <summary>
        /// The combo box marks itself with the Tag "Focused" while it has focus and resets the Tag
        /// to null when focus leaves.
        /// </summary>
        private void lineWidthComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            lineWidthComboBox.Tag = null;
        }

        private void lineWidthComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            lineWidthComboBox.Tag = "Focused";
        }

        /// <summary>
        /// Focus on the combo box marks ActivatorValueUpDown, not the combo box itself.
        /// </summary>
        private void ActivatorComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ActivatorValueUpDown.Tag = "Focused";

        }

        private void ActivatorComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ActivatorValueUpDown.Tag = null;
        }

        /// <summary>
        /// Each slider marks its paired up-down (CC, CS or PP) rather than itself, so the numeric
        /// field is the one that shows the highlight.
        /// </summary>
        private void CC_Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            CC_ValueUpDown.Tag = "Focused";
        }

        private void CC_Slider_LostFocus(object sender, RoutedEventArgs e)
        {

            CC_ValueUpDown.Tag = null;
        }

        private void CS_Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            CS_ValueUpDown.Tag = "Focused";
        }

        private void CS_Slider_LostFocus(object sender, RoutedEventArgs e)
        {

            CS_ValueUpDown.Tag = null;
        }

        private void PP_Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            PP_ValueUpDown.Tag = "Focused";
        }

        private void PP_Slider_LostFocus(object sender, RoutedEventArgs e)
        {

            PP_ValueUpDown.Tag = null;
        }
        #endregion

        #region  кнопка переименования и изменения текста на кнопке-ссылке
        /// <summary>
        /// Acts only when exactly one ButtonLinkBorder is selected and the text box has focus. Text
        /// put into the box while it is unfocused changes nothing and records no history. Each text
        /// change adds a history entry, so typing "OK" adds two. The new text is read from
        /// ButtonNameTextBox, and the border's Child must be a Button.
        /// </summary>
        private void ButtonNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Xceed.Wpf.Toolkit.WatermarkTextBox tBox = sender as Xceed.Wpf.Toolkit.WatermarkTextBox;
            if (selectedTool != null)
            {
                if (selectedTool.Selection.Count == 1)
                {
                    FrameworkElement element = selectedTool.Selection.First();
                    if (element is ButtonLinkBorder)
                    {
                        if (tBox.IsFocused)
                        {
                            List<FrameworkElement> HistList = new List<FrameworkElement>();
                            HistList.Add(element);
                            HistoryItem hi = new HistoryItem()
                            {
                                Action = "Изменен текст на кнопке-ссылке",
                                FrameworkElementQueue = HistList,
                                Remove = false
                            };
                            SelectedTool_AddHistoryAction(hi);

                            ((element as ButtonLinkBorder).Child as System.Windows.Controls.Button).Content = ButtonNameTextBox.Text;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the .vme file that a single selected link button points to. History is added only
        /// after the user confirms the dialog. Cancelling changes nothing.
        /// </summary>
        private void ButtonLink_Click(object sender, RoutedEventArgs e)
        {
            if (selectedTool != null)
            {
                if (selectedTool.Selection.Count == 1)
                {
                    FrameworkElement element = selectedTool.Selection.First();
                    if (element is ButtonLinkBorder)
                    {
                        Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();
                        openDialog.CheckFileExists = true;
                        openDialog.CheckPathExists = true;
                        openDialog.ValidateNames = true;
                        openDialog.Multiselect = false;
                        openDialog.DefaultExt = ".vme";
                        openDialog.Filter = "Файл VisualEditor|*.vme";
                        openDialog.FilterIndex = 0;
                        if (openDialog.ShowDialog().Value)
                        {
                            List<FrameworkElement> HistList = new List<FrameworkElement>();
                            HistList.Add(element);
                            HistoryItem hi = new HistoryItem()
                            {
                                Action = "Изменен путь ссылки",
                                FrameworkElementQueue = HistList,
                                Remove = false
                            };
                            SelectedTool_AddHistoryAction(hi);
                            // Only the bare file name is kept, without folder or extension.
                            // Choosing maps\level1.vme stores and shows "level1".
                            string filename = Path.GetFileNameWithoutExtension(openDialog.FileName);
                            ButtonLink.Content = filename;
                            Prop.SetButtonFilename(element, filename);
                        }
                    }
                }
            }
        }
        #endregion

        #region new Item menus

        /// <summary>
        /// Resets the window to an empty document. The steps are: clear the rename tables, reset
        /// the tool and the canvas, empty the panels, clear undo and redo, and mark the document as
        /// saved.
        /// </summary>
        private void NewFileMainMenuButton_MouseDown(object sender, RoutedEventArgs e)
        {
            // The tables are removed from the menu, and the header and colour indicator return to
            // their neutral state of "События" and transparent.
            ClearCustomNamesPanel();
            RenameListDropDownButton.Header = "События";
            RenameListDropDownButtonColor.Background = System.Windows.Media.Brushes.Transparent;

            // SetToolType is called before ClearAll so no drawing operation is active while
            // elements are removed. selectedTool is not null-checked here, unlike in the other
            // handlers.
            selectedTool.SetToolType(DrawToolType.Pointer);
            selectedTool.ClearAll();
            ElementsPanel.Items.Clear();
            ImageInRibbonGallery.Items.Clear();

            // Called after ImageInRibbonGallery has been emptied.
            CreateConnectedImageList();

            ElementsPanelLabel.Content = "Всего элементов: 0";

            // Both history stacks are emptied along with their panels. Their buttons are then
            // disabled, and their icons are dimmed to 0.25 opacity.
            UndoPanel.Items.Clear();
            HistoryUndo.Clear();

            RedoPanel.Items.Clear();
            HistoryRedo.Clear();

            UndoSplitButton.IsEnabled = false;
            UndoIcon.Opacity = 0.25;

            RedoSplitButton.IsEnabled = false;
            RedoIcon.Opacity = 0.25;

            UpdateButtons();

            // An empty document counts as saved, so closing right away shows no prompt. An empty
            // openedfilepath means no file yet, and metroWindow_Closing uses that to pick between
            // Save and cmd_Save.
            SimpleSaveButton.IsEnabled = false;
            saved = true;
            openedfilepath = "";
            TitleFileNameLabel.Text = openedfilepath;
            UnsavedStarLabel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Drops the event tables from the menu, keeping the reserved «Без переименования» item.
        /// </summary>
        private void ClearCustomNamesPanel()
        {
            // ToList takes a copy first, so items can be removed while looping. OfType skips
            // entries that are not menu items. An item whose Header is null would throw on
            // ToString.
            foreach (Fluent.MenuItem item in CustomNamesPanel.Items.OfType<Fluent.MenuItem>().ToList())
                if (item.Header.ToString() != "Без переименования")
                    CustomNamesPanel.Items.Remove(item);
        }
        #endregion

        /// <summary>
        /// The slider value is used for both axes, so zooming never distorts the drawing. A value
        /// of 2 doubles both width and height.
        /// </summary>
        private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            scaleTransform.ScaleX = zoomSlider.Value;
            scaleTransform.ScaleY = zoomSlider.Value;
            // The scroll bars follow the new scale once the window is laid out.
            if (IsLoaded) { CalculateScrollBar(); }
        }

        /// <summary>
        /// Closing raises metroWindow_Closing, so unsaved work still brings up the prompt.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SimpleSaveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Saves to the current path with the same arguments that the save branch in
            // metroWindow_Closing uses.
            Save(openedfilepath, "no");
        }

        private void metroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Asks only when there are unsaved changes. A dialog result of false cancels the
            // close. A result of null is not equal to false, so it falls through to the else
            // branch and the window closes. Only the action "save" saves anything: a known path
            // goes to Save, and otherwise cmd_Save runs and the close is cancelled unless saveok
            // is set. Any other action closes without saving.
            if (!saved)
            {
                Unsaved unsavedWindow = new Unsaved();
                if (unsavedWindow.ShowDialog() == false)
                {
                    e.Cancel = true;
                }
                else
                {
                    if (unsavedWindow.action == "save")
                    {
                        if (openedfilepath != "")
                        {
                            Save(openedfilepath, "no");
                        }
                        else
                        {
                            cmd_Save(null, null);
                            if (!saveok)
                            {
                                e.Cancel = true;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Index 0 disables all four edge-alignment buttons, and any other index enables them. The
        /// guard tests only AlignTopToBottom, so the other three buttons are assumed to exist
        /// whenever it does.
        /// </summary>
        private void AlignmentTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (AlignTopToBottom != null) //Проверка для инициализации 
            {
                if (AlignmentTarget.SelectedIndex == 0)
                {
                    AlignLeftToRight.IsEnabled = false;
                    AlignRigthToLeft.IsEnabled = false;
                    AlignTopToBottom.IsEnabled = false;
                    AlignBottomToTop.IsEnabled = false;

                }
                else
                {
                    AlignLeftToRight.IsEnabled = true;
                    AlignRigthToLeft.IsEnabled = true;
                    AlignTopToBottom.IsEnabled = true;
                    AlignBottomToTop.IsEnabled = true;
                }
            }
        }



        private void About_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally, so the main window waits until it closes.
            new About().ShowDialog();
        }

        private void StackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseDown tunnels, so text editing ends before any child of the panel handles
            // the click. selectedTool is used without a null check.
            selectedTool.MakeTextNotEditable();
        }

        private void DeviderTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // e.Text holds only the newly typed characters, not the whole box content. Setting
            // Handled rejects them: typing "a" is blocked, while "5", "," and a space are
            // accepted.
            Regex regex = new Regex("^[0-9,\\s]*$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void CCNumberTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits get through, so typing "-" or "." is blocked.
            Regex regex = new Regex("^[0-9]*$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void CurrentTextTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Works like ButtonNameTextBox_TextChanged but for one selected Label. The Label's
            // Content must be a TextBlock, and its text is replaced with CurrentTextInEdit.Text. A
            // history entry is added on each focused change.
            Xceed.Wpf.Toolkit.WatermarkTextBox tBox = sender as Xceed.Wpf.Toolkit.WatermarkTextBox;
            if (selectedTool != null)
            {
                if (selectedTool.Selection.Count == 1)
                {
                    FrameworkElement element = selectedTool.Selection.First();
                    if (element is Label)
                    {
                        if (tBox.IsFocused)
                        {
                            List<FrameworkElement> HistList = new List<FrameworkElement>();
                            HistList.Add(element);
                            HistoryItem hi = new HistoryItem()
                            {
                                Action = "Правка текста",
                                FrameworkElementQueue = HistList,
                                Remove = false
                            };
                            SelectedTool_AddHistoryAction(hi);

                            ((element as Label).Content as TextBlock).Text = CurrentTextInEdit.Text;
                        }
                    }
                }
            }
        }

        private void CrazyDeviderUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Value is nullable; a cleared up-down counts as 1. Above 1 the divider list is locked
            // to the single value 128, and at 1 or below it is editable again while keeping its
            // last text.
            if (CrazyDeviderUpDown.Value > 1)
            {
                DeviderTextBox.IsEnabled = false;
                DeviderTextBox.Text = "128";
            }
            else
            {
                DeviderTextBox.IsEnabled = true;
            }
        }
    }
}
