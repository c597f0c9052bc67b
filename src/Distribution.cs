using System.Windows;

namespace VisualEditor
{
    /// <summary>
    /// Элемент и его середина по оси при равномерной расстановке.
    /// </summary>
    public class Distribution
    {
        /// <summary>
        /// The element being distributed.
        /// </summary>
        public FrameworkElement FE;

        /// <summary>
        /// The element's centre along the distribution axis; the elements are sorted by it.
        /// </summary>
        public double midValue;
    }
}
