/*
 * Handles window layout and ribbon input: recentres the drawing border when the window resizes,
 * applies colour gallery picks to the drawing tool while updatePopup allows it, and filters typed
 * and pasted text in the numeric fields. Font size is clamped to 6–100 when its box loses focus.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fluent;
using MahApps.Metro.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VisualEditor
{
    public partial class MainWindow : MetroWindow, IRibbonWindow
    {
        #region Скетч исполнительных модулей

        #region ОКНО ПРИЛОЖЕНИЯ

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The border is centred in the workspace; for example, a 1000-wide workspace and a
            // 600-wide border give a left offset of 200. The offset goes negative when the border
            // is larger than the workspace.
            Point p = new Point((workspace.ActualWidth - border.ActualWidth) / 2, (workspace.ActualHeight - border.ActualHeight) / 2);
            Canvas.SetLeft(border, p.X);
            // The offsets are stored before CalculateScrollBar runs, which may read them.
            LMiddleofWorkspace = p.X;
            Canvas.SetTop(border, p.Y);
            TMiddleofWorkspace = p.Y;
            CalculateScrollBar();
        }

        #endregion

        #region КОЛОНКИ ВВОДА ЗНАЧЕНИЙ

        private void colorGalleryStandard_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            // updatePopup is false while the selection handler fills the galleries, so
            // programmatic changes are ignored.
            if (updatePopup)
            {
                Brush brush = new SolidColorBrush(colorGalleryStandard.SelectedColor.Value);
                TextSample.Foreground = brush;
                if (selectedTool != null)
                {
                    selectedTool.CurrentBrush = brush;
                    // The elements panel entry is refreshed only for a single selected element.
                    if (selectedTool.Selection.Count == 1)
                    {
                        MakeItemsForElementsPanel(selectedTool.Selection.First());
                    }
                }
            }
        }

        private void colorGalleryBorder_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            if (updatePopup)
            {
                Brush brush = new SolidColorBrush(colorGalleryBorder.SelectedColor.Value);
                if (selectedTool != null)
                {
                    // A border colour change updates only the tool's brush; no panel entry is
                    // rebuilt.
                    selectedTool.CurrentBorderBrush = brush;
                }
            }
        }

        /// <summary>
        /// Strict mode accepts digits only, while lenient mode also allows ',' and '-'. For
        /// example, "-1,5" passes lenient mode and fails strict mode. An empty string returns
        /// false, so it is accepted. char.IsDigit also accepts non-ASCII decimal digits.
        /// </summary>
        private bool HasDisallowedChars(string s, bool strict)
        {
            foreach (var c in s)
            {
                if (!strict)
                {
                    if (!System.Char.IsDigit(c) && c != ',' && c != '-') { return true; }
                }
                else { if (!System.Char.IsDigit(c)) { return true; } }
            }
            return false;
        }

        private void FontSizeTB_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed chunk is checked separately, so only whole digit input reaches the font
            // size box.
            if (HasDisallowedChars(e.Text, true))
            {
                e.Handled = true;
            }
        }

        private void FontSizePasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            bool accepted = false;
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = e.DataObject.GetData(typeof(string)) as string;
                if (!HasDisallowedChars(text, true)) { accepted = true; }
            }
            // A paste is cancelled when it carries no string data or when its text contains a
            // disallowed character.
            if (!accepted) { e.CancelCommand(); }
        }

        private void DoubleUpDownPasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            bool accepted = false;
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = e.DataObject.GetData(typeof(string)) as string;
                if (!HasDisallowedChars(text, false)) { accepted = true; }
            }
            if (!accepted) { e.CancelCommand(); }
        }

        private void FontSizeTB_LostFocus(object sender, RoutedEventArgs e)
        {
            // SelectedIndex -1 means the text was typed rather than picked from the list.
            if ((sender as Fluent.ComboBox).SelectedIndex == -1)
            {
                int v;
                // When parsing fails, v stays 0 and is then clamped to 6. A typed "250" becomes
                // 100.
                int.TryParse(FontSizeTB.Text, out v);
                if (v > 100) { v = 100; }
                else if (v < 6) { v = 6; }
                FontSizeTB.Text = v.ToString();
                FontSlider.Value = v;
            }
            else { FontSlider.Value = (int)FontSizeTB.SelectedValue; }
        }

        private void FontSizeTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter moves focus off the font size box and then clears keyboard focus, so
                // typing ends and the box's LostFocus handling can run.
                BoldCB.Focus();
                Keyboard.ClearFocus();
            }
        }
        #endregion

        #endregion
    }
}
