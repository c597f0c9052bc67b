/*
 * Keeps the ribbon's property panels in step with the drawing tool's selection and active tool.
 * When the selection changes, the tool toggle buttons are restyled first. Then one of three paths
 * runs: a single element gets its geometry inputs enabled and its type-specific values loaded,
 * several elements show only the first one's device values, and an empty selection disables
 * everything. The device-value groups are switched on only by GetSystemValues and off only by
 * DisableSystemValues, so the order of those two calls in each branch decides what stays editable.
 * The mouse enter and leave handlers toggle a deleting style over a multi-element selection.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Fluent;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls.Primitives;

namespace VisualEditor
{
    public partial class MainWindow : MetroWindow, IRibbonWindow
    {
        #region Скетч исполнительных модулей

        private void selectedTool_SelectionChange(object sender, EventArgs e)
        {
            // Runs before the count check, so the toggle buttons follow ToolType even when nothing
            // is selected.
            UpdateButtons();
            if (selectedTool.Selection.Count == 1)
            {
                FrameworkElement item = selectedTool.Selection.First();
                // The image branch never calls GetSystemValues and leaves the colour galleries
                // alone. DisableSystemValues at its end greys out the address groups.
                if (item is ImageBorder)
                {
                    WidthDoubleUpDown.IsEnabled = true;
                    HeightDoubleUpDown.IsEnabled = true;
                    X_DoubleUpDown.IsEnabled = true;
                    Y_DoubleUpDown.IsEnabled = true;
                    Z_DoubleUpDown.IsEnabled = true;
                    AngleDoubleUpDown.IsEnabled = true;
                    GetEditableValues(item);
                    // An ImageBorder's child is cast with "as", so an ImageBorder without an Image
                    // child leaves image null and the next line throws.
                    Image image = (((ImageBorder)item).Child as Image);
                    currentImageButton.Source = image.Source;
                    DisableSystemValues();
                }
                else
                {
                    Brush fontbrush = selectedTool.CurrentBrush;
                    Brush borderbrush = selectedTool.CurrentBorderBrush;
                    // Clearing updatePopup stops the colorGallery SelectedColorChanged handlers
                    // from writing the colours set below back into selectedTool or rebuilding the
                    // elements panel. This method never sets the flag back to true.
                    updatePopup = false;
                    // Both current brushes must be SolidColorBrush, because the hard casts throw
                    // for any other brush type.
                    colorGalleryStandard.SelectedColor = ((SolidColorBrush)fontbrush).Color;
                    colorGalleryBorder.SelectedColor = ((SolidColorBrush)borderbrush).Color;
                    TextSample.Foreground = fontbrush;
                    // The combo index is the line width rounded to a whole number. For example, a
                    // width of 2.6 selects index 3, and 2.5 rounds to even and selects index 2.
                    lineWidthComboBox.SelectedIndex = (int)Math.Round(selectedTool.CurrentLineWidth);
                    // Device values are loaded for every non-image type before the type checks.
                    // Label, Ellipse and Rectangle keep them enabled. ButtonLinkBorder,
                    // GroupBorder and Polyline disable them again below; DeviceNameGroupBox and
                    // the loaded values are left as they are.
                    GetSystemValues(item);
                    if (item is Label)
                    {
                        Label lbl = item as Label;
                        bool bold = false;
                        bool italic = false;
                        // Only exactly Bold and exactly Italic count, so SemiBold or Oblique text
                        // is reported as plain.
                        if (lbl.FontWeight == FontWeights.Bold) { bold = true; }
                        if (lbl.FontStyle == FontStyles.Italic) { italic = true; }
                        setFontPopup(lbl.FontFamily, lbl.FontSize, bold, italic, lbl.HorizontalContentAlignment, lbl.VerticalContentAlignment);
                        // Label content is expected to be a TextBlock; the cast throws for any
                        // other content.
                        CurrentTextInEdit.Text = ((TextBlock)lbl.Content).Text;
                        WidthDoubleUpDown.IsEnabled = true;
                        HeightDoubleUpDown.IsEnabled = true;
                        X_DoubleUpDown.IsEnabled = true;
                        Y_DoubleUpDown.IsEnabled = true;
                        Z_DoubleUpDown.IsEnabled = true;
                        AngleDoubleUpDown.IsEnabled = true;
                        GetEditableValues(item);
                    }
                    else if (item is ButtonLinkBorder)
                    {
                        // The button is the border's child, taken with "as".
                        System.Windows.Controls.Button btn = ((ButtonLinkBorder)item).Child as System.Windows.Controls.Button;
                        bool bold = false;
                        bool italic = false;
                        if (btn.FontWeight == FontWeights.Bold) { bold = true; }
                        if (btn.FontStyle == FontStyles.Italic) { italic = true; }
                        setFontPopup(btn.FontFamily, btn.FontSize, bold, italic, btn.HorizontalContentAlignment, btn.VerticalContentAlignment);
                        ButtonNameTextBox.Text = btn.Content.ToString();
                        ButtonLink.Content = Prop.GetButtonFilename(item);
                        // When no filename is stored, "..." is shown so the link button is never
                        // blank.
                        if (ButtonLink.Content == null) { ButtonLink.Content = "..."; }
                        WidthDoubleUpDown.IsEnabled = true;
                        HeightDoubleUpDown.IsEnabled = true;
                        X_DoubleUpDown.IsEnabled = true;
                        Y_DoubleUpDown.IsEnabled = true;
                        Z_DoubleUpDown.IsEnabled = true;
                        AngleDoubleUpDown.IsEnabled = true;
                        GetEditableValues(item);
                        DisableSystemValues();
                    }
                    else if (item is Ellipse)
                    {
                        WidthDoubleUpDown.IsEnabled = true;
                        HeightDoubleUpDown.IsEnabled = true;
                        X_DoubleUpDown.IsEnabled = true;
                        Y_DoubleUpDown.IsEnabled = true;
                        Z_DoubleUpDown.IsEnabled = true;
                        AngleDoubleUpDown.IsEnabled = true;
                        GetEditableValues(item);
                    }
                    else if (item is Rectangle)
                    {
                        WidthDoubleUpDown.IsEnabled = true;
                        HeightDoubleUpDown.IsEnabled = true;
                        X_DoubleUpDown.IsEnabled = true;
                        Y_DoubleUpDown.IsEnabled = true;
                        Z_DoubleUpDown.IsEnabled = true;
                        AngleDoubleUpDown.IsEnabled = true;
                        GetEditableValues(item);
                    }
                    else if (item is GroupBorder)
                    {
                        WidthDoubleUpDown.IsEnabled = true;
                        HeightDoubleUpDown.IsEnabled = true;
                        X_DoubleUpDown.IsEnabled = true;
                        Y_DoubleUpDown.IsEnabled = true;
                        Z_DoubleUpDown.IsEnabled = true;
                        // Groups can be moved and resized but not rotated, so the angle input
                        // stays disabled.
                        AngleDoubleUpDown.IsEnabled = false;
                        GetEditableValues(item);
                        DisableSystemValues();
                    }
                    else if (item is Polyline)
                    {
                        // For a polyline the geometry inputs are not touched and keep whatever
                        // enabled state they had before.
                        DisableSystemValues();
                    }
                    // Runs for every non-image single selection, including types that match none
                    // of the branches above.
                    setColorPopupBrush(fontbrush, borderbrush);
                }
            }
            else if (selectedTool.Selection.Count > 1)
            {
                // With several elements selected, only the first one's device values are shown,
                // and the geometry inputs keep their previous state.
                FrameworkElement item = selectedTool.Selection.First();
                GetSystemValues(item);
            }
            else
            {
                WidthDoubleUpDown.IsEnabled = false;
                HeightDoubleUpDown.IsEnabled = false;
                X_DoubleUpDown.IsEnabled = false;
                Y_DoubleUpDown.IsEnabled = false;
                Z_DoubleUpDown.IsEnabled = false;
                AngleDoubleUpDown.IsEnabled = false;
                // DeviceNameGroupBox is disabled here explicitly because DisableSystemValues does
                // not cover it.
                DeviceNameGroupBox.IsEnabled = false;
                DisableSystemValues();
            }
        }

        /// <summary>
        /// Only disables controls; the values already in the up-downs and the device name text stay
        /// in place.
        /// </summary>
        private void DisableSystemValues()
        {
            CC_GroupBox.IsEnabled = false;
            CS_GroupBox.IsEnabled = false;
            PP_GroupBox.IsEnabled = false;
            ActivatorGroupBox.IsEnabled = false;
            RenameListDropDownButton.IsEnabled = false;
            ClearDeviceValues.IsEnabled = false;
        }

        /// <summary>
        /// Copies the element's stored addresses, activator value and ID into the inputs, then
        /// enables every device group, including DeviceNameGroupBox.
        /// </summary>
        private void GetSystemValues(FrameworkElement s)
        {
            CC_ValueUpDown.Value = Prop.GetCCAdr(s);
            CS_ValueUpDown.Value = Prop.GetCSAdr(s);
            PP_ValueUpDown.Value = Prop.GetPPAdr(s);
            ActivatorValueUpDown.Value = Prop.GetIO(s);
            DeviceNameTextBox.Text = Prop.GetID(s);
            CC_GroupBox.IsEnabled = true;
            CS_GroupBox.IsEnabled = true;
            PP_GroupBox.IsEnabled = true;
            ActivatorGroupBox.IsEnabled = true;
            DeviceNameGroupBox.IsEnabled = true;
            // The first menu item whose header matches the stored name is shown on the button and
            // the search stops; while no match has been found, each item reset the button to the
            // default "События" header with a transparent colour. An empty list leaves the header
            // unchanged.
            foreach (Fluent.MenuItem mi in CustomNamesPanel.Items)
            {
                // Prop.GetCustomNames(s) is called again on each pass and compared with the header
                // text by exact string equality.
                if (mi.Header.ToString() == Prop.GetCustomNames(s))
                {
                    RenameListDropDownButton.Header = mi.Header;
                    RenameListDropDownButtonColor.Background = mi.BorderBrush;
                    break;
                }
                else
                {
                    RenameListDropDownButton.Header = "События";
                    RenameListDropDownButtonColor.Background = Brushes.Transparent;
                }
            }
            RenameListDropDownButton.IsEnabled = true;
            ClearDeviceValues.IsEnabled = true;
        }

        /// <summary>
        /// A toggle is checked only when ToolType equals its listed value. Any other ToolType
        /// leaves all nine unchecked. One hover brush is built per call and shared by all nine
        /// buttons.
        /// </summary>
        private void UpdateButtons()
        {
            // The hex string is parsed as an ARGB colour.
            Brush hover = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CC2B579A"));

            addPolylineButton.IsChecked = selectedTool.ToolType == Tools.DrawToolType.Polyline;
            ColorToggleButton(addPolylineButton, hover);

            addRectangleButton.IsChecked = selectedTool.ToolType == Tools.DrawToolType.Rectangle;
            ColorToggleButton(addRectangleButton, hover);

            addTextButton.IsChecked = selectedTool.ToolType == Tools.DrawToolType.Text;
            ColorToggleButton(addTextButton, hover);

            addImageButton.IsChecked = selectedTool.ToolType == Tools.DrawToolType.Image;
            ColorToggleButton(addImageButton, hover);

            addPathFButton.IsChecked = selectedTool.ToolType == Tools.DrawToolType.Path;
            ColorToggleButton(addPathFButton, hover);

            addEllipseFButton.IsChecked = selectedTool.ToolType == Tools.DrawToolType.Ellipse;
            ColorToggleButton(addEllipseFButton, hover);

            addButtonLinkButton.IsChecked = selectedTool.ToolType == Tools.DrawToolType.ButtonLink;
            ColorToggleButton(addButtonLinkButton, hover);

            deleteButton.IsChecked = selectedTool.ToolType == Tools.DrawToolType.Delete;
            ColorToggleButton(deleteButton, hover);

            pointerButton.IsChecked = selectedTool.ToolType == Tools.DrawToolType.Pointer;
            ColorToggleButton(pointerButton, hover);
        }

        /// <summary>
        /// Acts only on toggle buttons whose content is a Rectangle icon. IsChecked must not be
        /// null, since .Value is read directly.
        /// </summary>
        private void ColorToggleButton(System.Windows.Controls.Primitives.ToggleButton t, Brush b)
        {
            Rectangle icon = t.Content as Rectangle;
            if (icon != null)
            {
                if (t.IsChecked.Value)
                    icon.SetResourceReference(Rectangle.FillProperty, SystemColors.ControlLightLightBrushKey);
                else
                    icon.Fill = b;
            }
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            // The deleting style is applied only to multi-element selections, but leaving the
            // image always clears it.
            if (selectedTool.Selection.Count > 1)
                VisualEditor.ShapesExtension.ShapesHelper.SetDeletingStyle(selectedTool.Selection, true);
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualEditor.ShapesExtension.ShapesHelper.SetDeletingStyle(selectedTool.Selection, false);
        }

        #endregion
    }
}
