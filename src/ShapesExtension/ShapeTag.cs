using System;

namespace VisualEditor.ShapesExtension
{
	/// <summary>
	/// Специальные метки для графических фигур.
	/// </summary>
	[Flags] public enum ShapeTag : byte
	{
		/// <summary>
		/// Отметка отсутствует.
		/// </summary>
		None,

		/// <summary>
		/// Отметка выделенной фигуры.
		/// </summary>
		Select,

		/// <summary>
		/// Отметка фигуры, помеченной на удаление.
		/// </summary>
		Deleting = 4
	}
}
