/*
 * Holds the handle dots of a DrawToolDots set and turns their coordinates into handle positions.
 * Dots are numbered as they are added, each dot keeps its owner for the hit test, and the
 * converter places a square handle centred on a dot.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Linq;

namespace VisualEditor.Tools
{
	public class DrawToolDotsCollection : ObservableCollection<DrawToolDot>
	{
		/// <summary>
		/// Добавляет точки в коллекцию.
		/// </summary>
		/// <param name="parent">Родительский набор точек.</param>
		/// <param name="points">Точки.</param>
		public void AddPoints(DrawToolDots parent, IEnumerable<Point> points)
		{
			// Numbering continues after the highest DotID present; on an empty collection Empty's
			// DotID of -1 makes the first new dot 0.
			var nextId = this.DefaultIfEmpty(DrawToolDot.Empty).Max(p => p.DotID) + 1;
			foreach(var p in points)
			{
				this.Add(new DrawToolDot(parent, nextId, p.X, p.Y));
				nextId++;
			}
		}

		/// <summary>
		/// Получить доступ к точке по ID: id.
		/// </summary>
		/// <param name="ID">Идентификатор точки.</param>
		/// <returns>Точка.</returns>
		public DrawToolDot this[int ID] => this.Where(p => p.DotID == ID).DefaultIfEmpty(DrawToolDot.Empty).First();

		/// <summary>
		/// Looks a box handle up by its RectPoints value; a missing ID yields a new Empty dot
		/// (DotID -1), never null. The int indexer above hides the positional one of Collection, so
		/// an int index on this type is a DotID, not a position.
		/// </summary>
		public DrawToolDot this[RectPoints pt] => this[(int)pt];

		public DrawToolDotsCollection()
		{
        }
	}

	public class DrawToolDot
	{
		public DrawToolDots Parent {get; private set;}

		public static DrawToolDot Empty { get => new DrawToolDot(null, -1, 0, 0); }

		public int DotID {get; set;}

		public double X {get; set;}

		public double Y {get; set;}

		public Point Point { get => new Point(this.X, this.Y); }

		/// <summary>
		/// IDs 0 to 8 map onto RectPoints; a higher ID, such as the tenth vertex of a polyline, is
		/// None.
		/// </summary>
		public RectPoints RectPoint { get { return DotID <= 8 ? (RectPoints)DotID : RectPoints.None; } }

		public DrawToolDot(DrawToolDots parent, int id, double x = 0, double y = 0)
		{
			Parent = parent;
			this.DotID = id;
			this.X = x;
			this.Y = y;
		}

		/// <summary>
		/// Two dots meet when both coordinates differ by at most the first dot's DotSize, e.g. with
		/// DotSize 9, (10,10) and (18,15) meet; d1 needs a parent.
		/// </summary>
		public static bool IsDotsIntersect(DrawToolDot d1, DrawToolDot d2)
		{
			var dotSize = d1.Parent.DotSize;
			return Math.Abs(d1.X - d2.X) <= dotSize && Math.Abs(d1.Y - d2.Y) <= dotSize;
		}
	}

    public class PointsToDotsCoorsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                return DependencyProperty.UnsetValue;

            if (!(values[0] is double) || !(values[1] is double))
                return DependencyProperty.UnsetValue;

            // values[0] is a dot coordinate and values[1] the DotSize; subtracting half the size
            // centres the square, e.g. X 100 with size 9 gives Canvas.Left 95.5.
            return (double)(values[0]) - (double)(values[1]) / 2.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
