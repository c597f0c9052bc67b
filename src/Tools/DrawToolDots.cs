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
		/// <param name="s">-исходная фигура.</param>
		public DrawToolDots(FrameworkElement s) : this() => SetSource(s);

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
			// Every call resets DotSize and the dots, so a null shape leaves an empty collection
			// and the default size.
			Source = shape;

			DotSize = 9;

			Dots.Clear();

			if (shape == null)
				return;

			var setters = shape.Style.Setters.OfType<Setter>().Where(ss => ss.Property == Shape.StrokeThicknessProperty);
			if (setters != null && setters.Count() > 0)
			{
				// The handle grows with the styled stroke thickness, so with a thickness of 2 the
				// size is 11. The cast requires the setter value to be a boxed double.
				DotSize = 9.0 + (double)setters.First().Value;
			}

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
		/// <param name="r">-элемент в качестве источника текста.</param>
		private void setTextSource(FrameworkElement r)
		{
			var Left = (double)r.GetValue(Canvas.LeftProperty);
			var Top = (double)r.GetValue(Canvas.TopProperty);
			Path p = new Path();
			PolyLineSegment poly = new PolyLineSegment();
			poly.Points = new PointCollection(new Point[] {     new Point(Left, Top),
																new Point(Left + r.Width, Top),
																new Point(Left + r.Width , Top + r.Height),
																new Point(Left, Top + r.Height)});
			PathFigure pf = new PathFigure();
			pf.IsClosed = true;
			// The figure starts at the bottom-left corner and the polyline then visits TL, TR, BR
			// and BL. Its points, not StartPoint, become the four corners read back below.
			pf.StartPoint = new Point(Left,  Top + r.Height);
			pf.Segments.Add(poly);
			var pathGm = new PathGeometry();
			pathGm.Figures.Add(pf);

			RotateTransform rt = null;
			RotateTransform rtGm = new RotateTransform();

			if (r.RenderTransform is TransformGroup)
			{
				foreach(var tg in (r.RenderTransform as TransformGroup).Children)
				{
					if (tg is RotateTransform)
					{
						rt = tg as RotateTransform;
					}
				}

				if (rt!= null)
				{
					rtGm.Angle = rt.Angle;
					// The rotation centre is relative to the element, so it is shifted by Canvas
					// Left/Top to match the path's absolute canvas coordinates.
					rtGm.CenterX = Left + rt.CenterX;
					rtGm.CenterY = Top + rt.CenterY;
				}
			}

			p.Data = pathGm;

			if (rt != null)
			{
				ShapesExtension.ShapesHelper.Transform(p, rtGm);
			}

			// The corners are read back after the rotation was applied, so the handles follow the
			// rotated outline.
			var ppp = ShapesExtension.ShapesHelper.GetSegment(p).Points.ToArray();
			// Handle order is centre, then each corner followed by the midpoint of the edge
			// leading to the next corner. This matches RectPoints: Center = 0, TopLeft = 1, Top =
			// 2 and so on. Reordering this array changes which handle each RectPoints value names.
			var p6 = new Point[]{   new Point(Math.Min(ppp[0].X, ppp[1].X) +  Math.Abs(ppp[0].X - ppp[1].X) / 2,
										Math.Min(ppp[0].Y, ppp[1].Y) +  Math.Abs(ppp[0].Y - ppp[1].Y) / 2),

									new Point(Math.Min(ppp[1].X, ppp[2].X) +  Math.Abs(ppp[1].X - ppp[2].X) / 2,
										Math.Min(ppp[1].Y, ppp[2].Y) +  Math.Abs(ppp[1].Y - ppp[2].Y) / 2),

									new Point(Math.Min(ppp[2].X, ppp[3].X) +  Math.Abs(ppp[2].X - ppp[3].X) / 2,
										Math.Min(ppp[2].Y, ppp[3].Y) +  Math.Abs(ppp[2].Y - ppp[3].Y) / 2),

		   							new Point(Math.Min(ppp[3].X, ppp[0].X) +  Math.Abs(ppp[3].X - ppp[0].X) / 2,
										Math.Min(ppp[3].Y, ppp[0].Y) +  Math.Abs(ppp[3].Y - ppp[0].Y) / 2),

									new Point(Math.Min(ppp[0].X, ppp[2].X) +  Math.Abs(ppp[0].X - ppp[2].X) / 2,
										Math.Min(ppp[3].Y, ppp[1].Y) +  Math.Abs(ppp[3].Y - ppp[1].Y) / 2)};

			var pp = new Point[] { p6[4],
								   ppp[0], p6[0],
								   ppp[1], p6[1],
								   ppp[2], p6[2],
								   ppp[3], p6[3]
			                     };

			Dots.AddPoints(this, pp);
		}

		/// <summary>
		/// Установить исходный путь.
		/// </summary>
		/// <param name="r">Путь- источник.</param>
		private void setPathSource(Path r)
		{
			// Only a Uid starting with "Rect" is treated as four corners and expanded into nine
			// handles. Any other path gets one handle per segment point, in segment order.
			var ppp = ShapesExtension.ShapesHelper.GetSegment(r).Points.ToArray();
			var pp = ppp;

			if ((r.Uid ?? string.Empty).StartsWith("Rect", StringComparison.Ordinal))
			{
				var p6 = new Point[]{new Point(Math.Min(ppp[0].X, ppp[1].X) +  Math.Abs(ppp[0].X - ppp[1].X) / 2,
										Math.Min(ppp[0].Y, ppp[1].Y) +  Math.Abs(ppp[0].Y - ppp[1].Y) / 2),

									new Point(Math.Min(ppp[1].X, ppp[2].X) +  Math.Abs(ppp[1].X - ppp[2].X) / 2,
										Math.Min(ppp[1].Y, ppp[2].Y) +  Math.Abs(ppp[1].Y - ppp[2].Y) / 2),

									new Point(Math.Min(ppp[2].X, ppp[3].X) +  Math.Abs(ppp[2].X - ppp[3].X) / 2,
										Math.Min(ppp[2].Y, ppp[3].Y) +  Math.Abs(ppp[2].Y - ppp[3].Y) / 2),

		   							new Point(Math.Min(ppp[3].X, ppp[0].X) +  Math.Abs(ppp[3].X - ppp[0].X) / 2,
										Math.Min(ppp[3].Y, ppp[0].Y) +  Math.Abs(ppp[3].Y - ppp[0].Y) / 2),

									new Point(Math.Min(ppp[0].X, ppp[2].X) +  Math.Abs(ppp[0].X - ppp[2].X) / 2,
										Math.Min(ppp[3].Y, ppp[1].Y) +  Math.Abs(ppp[3].Y - ppp[1].Y) / 2)};

				pp = new Point[] { p6[4],
								   ppp[0], p6[0],
			                       ppp[1], p6[1],
								   ppp[2], p6[2],
								   ppp[3], p6[3]
				                 };
			}

			Dots.AddPoints(this, pp);
		}

		/// <summary>
		/// Установить источник - ломаную.
		/// </summary>
		/// <param name="p">Ломаная - источник.</param>
		private void setPolylineSource(Polyline p)
		{
			Dots.AddPoints(this, p.Points);
		}

		#endregion
	}
}
