using System.Collections.Generic;
using System.Windows;

namespace VisualEditor
{
    /// <summary>
    /// Одно действие в истории отмены/возврата.
    /// </summary>
    public class HistoryItem
    {
        /// <summary>
        /// Caption shown in the undo/redo lists and the status bar. Deletions and cuts are
        /// recognised by their exact captions ("Объект удален", "Объекты удалены", "Вырезать").
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// The elements the action touched. Undo and redo clear and refill this list in place.
        /// </summary>
        public List<FrameworkElement> FrameworkElementQueue { get; set; }

        /// <summary>
        /// True for a creation: undo takes the elements off the canvas, redo puts them back.
        /// </summary>
        public bool Remove { get; set; }

        /// <summary>
        /// 0 for a plain change, 1 for a grouping, 2 for an ungrouping; in both group cases the
        /// group comes first in the queue, followed by its members.
        /// </summary>
        public int IsGroup { get; set; }

        /// <summary>
        /// Original canvas.Children index of each queued element, used by undo to put them back
        /// in place; null when not recorded.
        /// </summary>
        public List<int> indexInCollection { get; set; }

        /// <summary>
        /// XML snapshot (a Root element holding Shape elements) of the queued elements.
        /// </summary>
        public string Serialize { get; set; }
    }
}
