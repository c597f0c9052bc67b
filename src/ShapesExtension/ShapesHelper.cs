using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace VisualEditor.ShapesExtension
{
	/// <summary>
	/// Вспомогательные методы для графических фигур.
	/// </summary>
	public static class ShapesHelper
	{
		/// <summary>
		/// Отображение фигуры, помеченной на удаление.
		/// </summary>
		private static readonly Effect deletingEffect = createDeletingEffect();

		private static Effect createDeletingEffect()
		{
			var effect = new DropShadowEffect { Color = Colors.Red, ShadowDepth = 0, BlurRadius = 12, Opacity = 1 };
			effect.Freeze();
			return effect;
		}

		/// <summary>
		/// Возвращает ломаную первой фигуры пути.
		/// </summary>
		/// <param name="path">-путь, геометрия которого - PathGeometry.</param>
		public static PolyLineSegment GetSegment(this Path path)
		{
			return ((PathGeometry)path.Data).Figures[0].Segments.OfType<PolyLineSegment>().First();
		}

		/// <summary>
		/// Применяет преобразование к точкам пути (начальным точкам фигур и точкам ломаных).
		/// </summary>
		/// <param name="path">-путь, геометрия которого - PathGeometry.</param>
		/// <param name="transform">-преобразование.</param>
		public static void Transform(Path path, Transform transform)
		{
			foreach (var figure in ((PathGeometry)path.Data).Figures)
			{
				figure.StartPoint = transform.Transform(figure.StartPoint);

				foreach (var segment in figure.Segments.OfType<PolyLineSegment>())
				{
					for (int i = 0; i < segment.Points.Count; i++)
						segment.Points[i] = transform.Transform(segment.Points[i]);
				}
			}
		}

		/// <summary>
		/// Устанавливает или снимает отметку удаления у фигур.
		/// </summary>
		/// <param name="elements">-фигуры.</param>
		/// <param name="deleting">-true - отметить на удаление, false - снять отметку.</param>
		public static void SetDeletingStyle(List<FrameworkElement> elements, bool deleting)
		{
			foreach (var element in elements)
			{
				// Only shapes carry a ShapeTag; any other Tag is left alone. Opacity is not used
				// here, because it marks an element bound to a device.
				if (!(element.Tag is ShapeTag))
					continue;

				var tag = (ShapeTag)element.Tag;

				if (deleting)
				{
					element.Tag = tag | ShapeTag.Deleting;
					element.Effect = deletingEffect;
				}
				else
				{
					element.Tag = tag & ~ShapeTag.Deleting;
					if (element.Effect == deletingEffect)
						element.ClearValue(UIElement.EffectProperty);
				}
			}
		}
	}
}
