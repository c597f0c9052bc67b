/*
 * Undo and redo replay HistoryItem snapshots kept on the HistoryUndo and HistoryRedo stacks, each
 * mirrored by a list whose newest entry sits at index 0. A click pops as many items as are
 * selected in the drop-down list. For each item it rebuilds fresh elements from the stored XML,
 * finds matching canvas children by Uid, and swaps removed and rebuilt elements according to the
 * item's Remove and IsGroup fields. It then serializes the element set back into the item and
 * pushes it, with a new list entry, onto the opposite stack. For IsGroup 1 and 2, undo and redo
 * mirror each other: the queue element that one side removes at index 0 (or at every other index)
 * is the one the other side re-adds.
 */
using System.Windows;
using Fluent;
using MahApps.Metro.Controls;
using Xceed.Wpf.Toolkit;
using System.Linq;
using System.Windows.Controls;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System;
using System.Text;
using System.Windows.Input;
using VisualEditor.ShapesExtension;

namespace VisualEditor
{
    public partial class MainWindow : MetroWindow, IRibbonWindow
    {
        #region Скетч исполнительных модулей

        #region ОТМЕНИТЬ ДЕЙСТВИЕ

        /// <summary>
        /// The count is captured once because removing list items changes SelectedItems. Each pass
        /// removes list entry 0 and pops the stack, so the list and HistoryUndo must stay in the
        /// same order for the entry and the item to correspond.
        /// </summary>
        private void UndoSplitButton_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0, count = UndoPanel.SelectedItems.Count; i < count; i++)
            {
                UndoPanel.Items.RemoveAt(0);
                HistoryItem h = HistoryUndo.Pop();
                if (UndoPanel.Items.Count < 1)
                {
                    UndoSplitButton.IsEnabled = false;
                    UndoIcon.Opacity = 0.25;
                }
                // This test uses the previous queue, before it is cleared below. Large replays
                // hide the canvas until the swap is done, and the canvas is shown again after the
                // buffer pass.
                if (h.FrameworkElementQueue.Count > defaultLoadingScreenValue)
                {
                    canvas.Visibility = Visibility.Hidden;
                }
                XmlDocument doc = new XmlDocument();
                // MainLoadingElements receives the emptied queue for each child node of the root.
                // The queue is then walked as the set of rebuilt elements.
                doc.LoadXml(h.Serialize);
                h.FrameworkElementQueue.Clear();
                // The first half of the progress bar is split over the XML nodes; for example, 10
                // nodes advance it by 5 each.
                double increaseP = 50 / (double)doc.DocumentElement.ChildNodes.Count;
                // The progress counters are reset so that each history item's progress starts from
                // zero.
                statusprogress = 0; progressreport = 0;
                foreach (XmlNode item in doc.DocumentElement.ChildNodes.OfType<XmlNode>())
                {
                    MainLoadingElements(item, h.FrameworkElementQueue, null, false);
                }
                // The elements panel is hidden while its entries are rebuilt and sorted, and shown
                // again after SortElementsPanel.
                ElementsPanel.Visibility = Visibility.Hidden;
                List<FrameworkElement> buffer = new List<FrameworkElement>();
                for (int index = 0; index < h.FrameworkElementQueue.Count; index++)
                {
                    // A Remove item is undone by taking its elements off the canvas and out of the
                    // elements panel. The second pass inserts nothing back for it.
                    if (h.Remove)
                    {
                        FrameworkElement itemToDelete = new FrameworkElement();
                        // Matching is by Uid, and the first canvas child with that Uid is taken.
                        foreach (FrameworkElement existingItem in canvas.Children) { if (existingItem.Uid == h.FrameworkElementQueue[index].Uid) { itemToDelete = existingItem; break; } }
                        canvas.Children.Remove(itemToDelete);
                        RemoveItemFromElementsPanel(itemToDelete);
                    }
                    else if (h.IsGroup == 1)
                    {
                        // For IsGroup 1, only the element at index 0 is removed here; the others
                        // are inserted in the second pass.
                        if (index == 0)
                        {
                            FrameworkElement itemToDelete = new FrameworkElement();
                            foreach (FrameworkElement existingItem in canvas.Children) { if (existingItem.Uid == h.FrameworkElementQueue[index].Uid) { itemToDelete = existingItem; break; } }
                            canvas.Children.Remove(itemToDelete);
                        }
                    }
                    else if (h.IsGroup == 2)
                    {
                        // For IsGroup 2 the roles are reversed: every element except index 0 is
                        // removed, and index 0 is inserted later.
                        if (index != 0)
                        {
                            FrameworkElement itemToDelete = new FrameworkElement();
                            foreach (FrameworkElement existingItem in canvas.Children) { if (existingItem.Uid == h.FrameworkElementQueue[index].Uid) { itemToDelete = existingItem; break; } }
                            canvas.Children.Remove(itemToDelete);
                        }
                    }
                    else
                    {
                        // In the plain case the old canvas element is removed and kept in buffer,
                        // and the rebuilt element gets the panel entry.
                        FrameworkElement itemToDelete = new FrameworkElement();
                        foreach (FrameworkElement existingItem in canvas.Children) { if (existingItem.Uid == h.FrameworkElementQueue[index].Uid) { itemToDelete = existingItem; break; } }
                        canvas.Children.Remove(itemToDelete);
                        buffer.Add(itemToDelete);
                        MakeItemsForElementsPanel(h.FrameworkElementQueue[index]);
                        if (h.FrameworkElementQueue.Count > defaultLoadingScreenValue) { ShowProcessingProgress(increaseP, 100); }
                    }
                }
                SortElementsPanel();
                ElementsPanel.Visibility = Visibility.Visible;

                // The second half of the progress bar is split over the rebuilt elements; for
                // example, 4 elements advance it by 12.5 each, so together with the first pass a
                // plain item reaches 100.
                increaseP = 50 / (double)h.FrameworkElementQueue.Count;
                for (int index = 0; index < h.FrameworkElementQueue.Count; index++)
                {
                    if (h.Remove)
                    {
                        selectedTool.selectShape(null, true);
                    }
                    else if (h.IsGroup == 1)
                    {
                        if (index != 0)
                        {
                            h.FrameworkElementQueue[index].Tag = ShapeTag.None;
                            // When indexInCollection is present, the element is inserted at its
                            // recorded position in canvas.Children, which is looked up by queue
                            // position. Without it the element is appended on top.
                            if (h.indexInCollection != null) { canvas.Children.Insert(h.indexInCollection[index], h.FrameworkElementQueue[index]); }
                            else { canvas.Children.Add(h.FrameworkElementQueue[index]); }
                        }
                    }
                    else if (h.IsGroup == 2)
                    {
                        if (index == 0)
                        {
                            h.FrameworkElementQueue[index].Tag = ShapeTag.None;
                            if (h.indexInCollection != null) { canvas.Children.Insert(h.indexInCollection[index], h.FrameworkElementQueue[index]); }
                            else { canvas.Children.Add(h.FrameworkElementQueue[index]); }
                        }
                    }
                    else
                    {
                        h.FrameworkElementQueue[index].Tag = ShapeTag.None;
                        if (h.indexInCollection != null) { canvas.Children.Insert(h.indexInCollection[index], h.FrameworkElementQueue[index]); }
                        else { canvas.Children.Add(h.FrameworkElementQueue[index]); }
                    }
                    if (h.FrameworkElementQueue.Count > defaultLoadingScreenValue) { ShowProcessingProgress(increaseP, 100); }
                }
                // After the replay, a Remove item clears the selection, a plain item selects its
                // last rebuilt element, and group items leave the selection as it was.
                if (h.Remove) { selectedTool.selectShape(null, true); }
                else if (h.IsGroup != 1 && h.IsGroup != 2) { selectedTool.selectShape(h.FrameworkElementQueue[h.FrameworkElementQueue.Count - 1], true); }
                // Each queue entry is replaced by the removed canvas instance with the same Uid.
                // The item then describes what was on the canvas before this undo, which is what
                // redo puts back. Group and Remove items fill no buffer, so their queue keeps the
                // rebuilt elements.
                for (int index = 0; index < h.FrameworkElementQueue.Count; index++)
                {
                    foreach (FrameworkElement bufferItem in buffer)
                    {
                        if (bufferItem.Uid == h.FrameworkElementQueue[index].Uid)
                        {
                            h.FrameworkElementQueue[index] = bufferItem;
                        }
                    }
                }
                canvas.Visibility = Visibility.Visible;
                // The queue is written as child elements of a "Root" document, replacing
                // h.Serialize for the next replay.
                StringBuilder outputString = new StringBuilder();
                using (StringWriter textWriter = new StringWriter(outputString))
                {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(textWriter))
                    {
                        xmlWriter.WriteStartDocument();
                        xmlWriter.WriteStartElement("Root");
                        WriteFrameworkElements(xmlWriter, h.FrameworkElementQueue, null);
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndDocument();
                    }
                }
                h.Serialize = outputString.ToString();
                // The redo entry is inserted at index 0 to match the top of HistoryRedo. Its
                // "redo" tag tells the shared list handlers which list it belongs to.
                HistoryRedo.Push(h);
                ListBoxItem lbi = new ListBoxItem();
                lbi.Content = h.Action;
                lbi.Tag = "redo";
                lbi.MouseEnter += ListBoxItem_MouseEnter;
                lbi.PreviewMouseDown += ListBoxItem_MouseDown;
                RedoPanel.Items.Insert(0, lbi);
                RedoSplitButton.IsEnabled = true;
                RedoIcon.Opacity = 1;
                RedoPanelLabel.Content = "Вернуть 1 действие.";
                RedoPanel.SelectedIndex = 0;
                StatusText.Content = "Отменено: " + h.Action;
                // Every undone step marks the document unsaved and shows the unsaved star.
                saved = false;
                UnsavedStarLabel.Visibility = Visibility.Visible;
            }
            // Once all selected steps are undone, the selection is reset to the newest remaining
            // entry.
            UndoPanel.SelectedIndex = 0;
        }

        #endregion

        #region ВОЗВРАТИТЬ ДЕЙСТВИЕ

        /// <summary>
        /// Mirrors UndoSplitButton_Click, with some differences. Remove items get their elements
        /// appended back and listed in the first pass. Delete and cut actions take elements off the
        /// canvas and out of the panel without re-adding them. Every insert appends, and
        /// indexInCollection is ignored.
        /// </summary>
        private void RedoSplitButton_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0, count = RedoPanel.SelectedItems.Count; i < count; i++)
            {
                RedoPanel.Items.RemoveAt(0);
                HistoryItem h = HistoryRedo.Pop();
                if (RedoPanel.Items.Count < 1)
                {
                    RedoSplitButton.IsEnabled = false;
                    RedoIcon.Opacity = 0.25;
                }
                if (h.FrameworkElementQueue.Count > defaultLoadingScreenValue) { canvas.Visibility = Visibility.Hidden; }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(h.Serialize);
                h.FrameworkElementQueue.Clear();
                double increaseP = 50 / (double)doc.DocumentElement.ChildNodes.Count;
                statusprogress = 0; progressreport = 0;
                foreach (XmlNode item in doc.DocumentElement.ChildNodes.OfType<XmlNode>())
                {
                    MainLoadingElements(item, h.FrameworkElementQueue, null, false);
                }
                ElementsPanel.Visibility = Visibility.Hidden;
                List<FrameworkElement> buffer = new List<FrameworkElement>();
                for (int index = 0; index < h.FrameworkElementQueue.Count; index++)
                {
                    // Here Remove marks the elements that redo adds back; only the other items
                    // take elements off the canvas in this pass.
                    if (!h.Remove)
                    {
                        if (h.IsGroup == 2)
                        {
                            if (index == 0)
                            {
                                FrameworkElement itemToDelete = new FrameworkElement();
                                foreach (FrameworkElement existingItem in canvas.Children) { if (existingItem.Uid == h.FrameworkElementQueue[index].Uid) { itemToDelete = existingItem; break; } }
                                canvas.Children.Remove(itemToDelete);
                            }
                        }
                        else if (h.IsGroup == 1)
                        {
                            if (index != 0)
                            {
                                FrameworkElement itemToDelete = new FrameworkElement();
                                foreach (FrameworkElement existingItem in canvas.Children) { if (existingItem.Uid == h.FrameworkElementQueue[index].Uid) { itemToDelete = existingItem; break; } }
                                canvas.Children.Remove(itemToDelete);
                            }
                        }
                        else
                        {
                            FrameworkElement itemToDelete = new FrameworkElement();
                            foreach (FrameworkElement existingItem in canvas.Children) { if (existingItem.Uid == h.FrameworkElementQueue[index].Uid) { itemToDelete = existingItem; break; } }
                            canvas.Children.Remove(itemToDelete);
                            buffer.Add(itemToDelete);
                            // Delete and cut actions are recognised only by these exact action
                            // labels. Any other label goes down the path that re-adds and lists
                            // elements.
                            if (h.Action != "Объекты удалены" && h.Action != "Объект удален" && h.Action != "Вырезать") { MakeItemsForElementsPanel(h.FrameworkElementQueue[index]); }
                            else { RemoveItemFromElementsPanel(itemToDelete); }
                            if (h.FrameworkElementQueue.Count > defaultLoadingScreenValue) { ShowProcessingProgress(increaseP, 100); }
                        }
                    }
                    // Added elements are listed before SortElementsPanel updates the count.
                    else { MakeItemsForElementsPanel(h.FrameworkElementQueue[index]); }
                }
                SortElementsPanel();
                ElementsPanel.Visibility = Visibility.Visible;

                increaseP = 50 / (double)h.FrameworkElementQueue.Count;
                for (int index = 0; index < h.FrameworkElementQueue.Count; index++)
                {
                    if (h.Remove)
                    {
                        h.FrameworkElementQueue[index].Tag = ShapeTag.None;
                        // Elements come back appended to the end of canvas.Children, whatever
                        // their earlier position.
                        canvas.Children.Add(h.FrameworkElementQueue[index]);
                    }
                    else if (h.IsGroup == 2)
                    {
                        if (index != 0)
                        {
                            h.FrameworkElementQueue[index].Tag = ShapeTag.None;
                            canvas.Children.Add(h.FrameworkElementQueue[index]);
                        }
                    }
                    else if (h.IsGroup == 1)
                    {
                        if (index == 0)
                        {
                            h.FrameworkElementQueue[index].Tag = ShapeTag.None;
                            canvas.Children.Add(h.FrameworkElementQueue[index]);
                        }
                    }
                    else if (h.Action != "Объекты удалены" && h.Action != "Объект удален" && h.Action != "Вырезать")
                    {
                        h.FrameworkElementQueue[index].Tag = ShapeTag.None;
                        canvas.Children.Add(h.FrameworkElementQueue[index]);
                    }
                    if (h.FrameworkElementQueue.Count > defaultLoadingScreenValue) { ShowProcessingProgress(increaseP, 100); }
                }
                // Delete and cut actions clear the selection. Other non-group items select their
                // last element, and group items leave the selection unchanged.
                if (h.Action == "Объекты удалены" || h.Action == "Объект удален" || h.Action == "Вырезать") { selectedTool.selectShape(null, true); }
                else if (h.IsGroup != 1 && h.IsGroup != 2) { selectedTool.selectShape(h.FrameworkElementQueue[h.FrameworkElementQueue.Count - 1], true); }
                for (int index = 0; index < h.FrameworkElementQueue.Count; index++)
                {
                    foreach (FrameworkElement bufferItem in buffer)
                    {
                        if (bufferItem.Uid == h.FrameworkElementQueue[index].Uid)
                        {
                            h.FrameworkElementQueue[index] = bufferItem;
                        }
                    }
                }
                canvas.Visibility = Visibility.Visible;
                StringBuilder outputString = new StringBuilder();
                using (StringWriter textWriter = new StringWriter(outputString))
                {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(textWriter))
                    {
                        xmlWriter.WriteStartDocument();
                        xmlWriter.WriteStartElement("Root");
                        WriteFrameworkElements(xmlWriter, h.FrameworkElementQueue, null);
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndDocument();
                    }
                }
                h.Serialize = outputString.ToString();
                // The entry goes back onto HistoryUndo with its refreshed XML, so the same item
                // can be undone again.
                HistoryUndo.Push(h);
                ListBoxItem lbi = new ListBoxItem();
                lbi.Content = h.Action;
                lbi.Tag = "undo";
                lbi.MouseEnter += ListBoxItem_MouseEnter;
                lbi.PreviewMouseDown += ListBoxItem_MouseDown;
                UndoPanel.Items.Insert(0, lbi);
                UndoSplitButton.IsEnabled = true;
                UndoIcon.Opacity = 1;
                UndoPanelLabel.Content = "Отменить 1 действие.";
                UndoPanel.SelectedIndex = 0;
                StatusText.Content = "Возврат: " + h.Action;
                saved = false;
                UnsavedStarLabel.Visibility = Visibility.Visible;
            }
            // Once all selected steps are redone, the selection is reset to the newest remaining
            // entry.
            RedoPanel.SelectedIndex = 0;
        }

        private void ToolBarTray_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A preview (tunnelling) event, so text editing ends before the pressed toolbar
            // control handles the click.
            selectedTool.MakeTextNotEditable();
        }
        #endregion

        #endregion
    }
}
