/*
 * Computes the handle points for one shape and keeps them as DrawToolDot objects in an observable
 * collection. SetSource clears the old dots, sizes the handles from the shape's stroke thickness
 * and picks a layout by shape type. Labels, images, button links, ellipses, rectangles and Path
 * shapes whose Uid starts with "Rect" get nine box handles. Other Paths and Polylines get one dot
 * per vertex. The collection is emptied first, so new dots are numbered from 0: a box handle's
 * DotID equals its RectPoints value, and a vertex dot's DotID is its vertex index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;


namespace VisualEditor.Tools
{
	/// <summary>
	/// Набор точек, используемых для определения границ фигуры.
	/// </summary>
	public class DrawToolDots
	{
		#region Инициация

		/// <summary>
		/// Источник фигуры.
		/// </summary>
		public FrameworkElement Source {get; private set;}

		/// <summary>
		/// Размер метки инструмента рисования.
		/// </summary>
		public double DotSize {get; private set;}

		/// <summary>
		/// Коллекция точек, определяющих границы фигуры.
		/// </summary>
		public DrawToolDotsCollection Dots {get; private set;}

		/// <summary>
		/// Создает новый экземпляр класса <see cref="DrawToolDots"/>.
		/// </summary>
		public DrawToolDots() => Dots = new DrawToolDotsCollection();

		/// <summary>
		/// Создает новый экземпляр класса <see cref="DrawToolDots"/>.
		/// </summary>
		/// <param name="shape">-исходная фигура.</param>
		public DrawToolDots(FrameworkElement shape) : this() => SetSource(shape);

		#endregion

		#region Настройки свойства

		/// <summary>
		/// Очистить.
		/// </summary>
		public void Clear() => Dots.Clear();

		/// <summary>
		/// Устанавливает фигуру- источник.
		/// </summary>
		/// <param name="shape">-источник фигуры.</param>
		public void SetSource(FrameworkElement shape)
		{
			Source = shape;

			// The size is reset for every source, null included, so a thick previous shape does
			// not enlarge the next shape's handles.
			DotSize = 9;

			// Clear raises a Reset notification, and listeners rebuild their handle visuals from
			// the dots added next; emptying first also restarts DotID numbering at 0 (see
			// AddPoints).
			Dots.Clear();

			// With no shape the collection stays empty, so no handles are shown.
			if (shape == null)
				return;

			// Only a StrokeThickness setter in the shape's own Style counts, and its value is cast
			// to double.
			var setters = shape.Style.Setters.OfType<Setter>().Where(ss => ss.Property == Shape.StrokeThicknessProperty);
			if (setters != null && setters.Count() > 0)
			{
				// Handles grow with the stroke, e.g. a thickness of 3 gives DotSize 12.
				DotSize = 9.0 + (double)setters.First().Value;
			}

			// A type not listed here gets no dots.
			if (shape is Path)
				setPathSource(shape as Path);
			else if (shape is Polyline)
				setPolylineSource(shape as Polyline);
			else if (shape is Label)
				setTextSource(shape as Label);
			else if (shape is ImageBorder)
				setTextSource(shape as ImageBorder);
			else if (shape is ButtonLinkBorder)
				setTextSource(shape as ButtonLinkBorder);
			else if (shape is Ellipse)
				setTextSource(shape as Ellipse);
			else if (shape is Rectangle)
				setTextSource(shape as Rectangle);
		}

		/// <summary>
		/// Установить источник.
		/// </summary>
		/// <param name="element">-элемент в качестве источника текста.</param>
		private void setTextSource(FrameworkElement element)
		{
			// Canvas.Left and Top are read as stored, so the corners below are in canvas
			// coordinates.
			var Left = (double)element.GetValue(Canvas.LeftProperty);
			var Top = (double)element.GetValue(Canvas.TopProperty);
			Path p = new Path();
			PolyLineSegment poly = new PolyLineSegment();
			// Corners go top-left, top-right, bottom-right, bottom-left of the unrotated box; this
			// order fixes which handle index means which side.
			poly.Points = new PointCollection(new Point[] {     new Point(Left, Top),
																new Point(Left + element.Width, Top),
																new Point(Left + element.Width , Top + element.Height),
																new Point(Left, Top + element.Height)});
			PathFigure pf = new PathFigure();
			pf.IsClosed = true;
			pf.StartPoint = new Point(Left,  Top + element.Height);
			pf.Segments.Add(poly);
			var pathGm = new PathGeometry();
			pathGm.Figures.Add(pf);

			RotateTransform rt = null;
			RotateTransform rtGm = new RotateTransform();

			// When a TransformGroup holds RotateTransforms, the last one wins, and its centre,
			// kept relative to the element, is shifted by Left and Top into canvas coordinates; a
			// RotateTransform set directly as RenderTransform is not looked at here.
			if (element.RenderTransform is TransformGroup)
			{
				foreach(var transform in (element.RenderTransform as TransformGroup).Children)
				{
					if (transform is RotateTransform)
					{
						rt = transform as RotateTransform;
					}
				}

				if (rt!= null)
				{
					rtGm.Angle = rt.Angle;
					rtGm.CenterX = Left + rt.CenterX;
					rtGm.CenterY = Top + rt.CenterY;
				}
			}

			p.Data = pathGm;

			if (rt != null)
			{
				// The handle path is rotated like the element, so the handles follow the rotated
				// corners.
				ShapesExtension.ShapesHelper.Transform(p, rtGm);
			}

			var corners = ShapesExtension.ShapesHelper.GetSegment(p).Points.ToArray();
			// Each edge midpoint is the average of two corners, written as the smaller coordinate
			// plus half the difference; the fifth point takes X from the 0-2 diagonal and Y from
			// the 1-3 diagonal, which cross at the centre. Example: Left 10, Top 20, 100 by 50,
			// unrotated: corners (10,20), (110,20), (110,70), (10,70), top midpoint (60,20),
			// centre (60,45).
			var midpoints = new Point[]{   new Point(Math.Min(corners[0].X, corners[1].X) +  Math.Abs(corners[0].X - corners[1].X) / 2,
										Math.Min(corners[0].Y, corners[1].Y) +  Math.Abs(corners[0].Y - corners[1].Y) / 2),

									new Point(Math.Min(corners[1].X, corners[2].X) +  Math.Abs(corners[1].X - corners[2].X) / 2,
										Math.Min(corners[1].Y, corners[2].Y) +  Math.Abs(corners[1].Y - corners[2].Y) / 2),

									new Point(Math.Min(corners[2].X, corners[3].X) +  Math.Abs(corners[2].X - corners[3].X) / 2,
										Math.Min(corners[2].Y, corners[3].Y) +  Math.Abs(corners[2].Y - corners[3].Y) / 2),

		   							new Point(Math.Min(corners[3].X, corners[0].X) +  Math.Abs(corners[3].X - corners[0].X) / 2,
										Math.Min(corners[3].Y, corners[0].Y) +  Math.Abs(corners[3].Y - corners[0].Y) / 2),

									new Point(Math.Min(corners[0].X, corners[2].X) +  Math.Abs(corners[0].X - corners[2].X) / 2,
										Math.Min(corners[3].Y, corners[1].Y) +  Math.Abs(corners[3].Y - corners[1].Y) / 2)};

			// The order centre, top-left, top, top-right, right, bottom-right, bottom,
			// bottom-left, left gives DotIDs 0 to 8, matching RectPoints, which resizing uses to
			// choose the edges that move.
			var handlePoints = new Point[] { midpoints[4],
								   corners[0], midpoints[0],
								   corners[1], midpoints[1],
								   corners[2], midpoints[2],
								   corners[3], midpoints[3]
			                     };

			Dots.AddPoints(this, handlePoints);
		}

		/// <summary>
		/// Установить исходный путь.
		/// </summary>
		/// <param name="path">Путь- источник.</param>
		private void setPathSource(Path path)
		{
			// For a path without the "Rect" prefix each vertex gets one dot whose DotID is its
			// index, which is how a vertex drag finds the point to move.
			var corners = ShapesExtension.ShapesHelper.GetSegment(path).Points.ToArray();
			var handlePoints = corners;

			// A "Rect" path gets the same nine box handles as setTextSource, built from its first
			// four vertices and with no rotation applied.
			if ((path.Uid ?? string.Empty).StartsWith("Rect", StringComparison.Ordinal))
			{
				var midpoints = new Point[]{new Point(Math.Min(corners[0].X, corners[1].X) +  Math.Abs(corners[0].X - corners[1].X) / 2,
										Math.Min(corners[0].Y, corners[1].Y) +  Math.Abs(corners[0].Y - corners[1].Y) / 2),

									new Point(Math.Min(corners[1].X, corners[2].X) +  Math.Abs(corners[1].X - corners[2].X) / 2,
										Math.Min(corners[1].Y, corners[2].Y) +  Math.Abs(corners[1].Y - corners[2].Y) / 2),

									new Point(Math.Min(corners[2].X, corners[3].X) +  Math.Abs(corners[2].X - corners[3].X) / 2,
										Math.Min(corners[2].Y, corners[3].Y) +  Math.Abs(corners[2].Y - corners[3].Y) / 2),

		   							new Point(Math.Min(corners[3].X, corners[0].X) +  Math.Abs(corners[3].X - corners[0].X) / 2,
										Math.Min(corners[3].Y, corners[0].Y) +  Math.Abs(corners[3].Y - corners[0].Y) / 2),

									new Point(Math.Min(corners[0].X, corners[2].X) +  Math.Abs(corners[0].X - corners[2].X) / 2,
										Math.Min(corners[3].Y, corners[1].Y) +  Math.Abs(corners[3].Y - corners[1].Y) / 2)};

				handlePoints = new Point[] { midpoints[4],
								   corners[0], midpoints[0],
			                       corners[1], midpoints[1],
								   corners[2], midpoints[2],
								   corners[3], midpoints[3]
				                 };
			}

			Dots.AddPoints(this, handlePoints);
		}

		/// <summary>
		/// Установить источник - ломаную.
		/// </summary>
		/// <param name="p">Ломаная - источник.</param>
		private void setPolylineSource(Polyline p)
		{
			// One dot per polyline vertex, numbered from 0 in vertex order.
			Dots.AddPoints(this, p.Points);
		}

		#endregion
	}
}
