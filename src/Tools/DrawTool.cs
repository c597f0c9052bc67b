using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace VisualEditor.Tools
{
	/// <summary>
	/// Тип инструмента редактирования.
	/// </summary>
	public enum DrawToolType : byte
	{
		None,
		Pointer,
		Rectangle,
		Polyline,
		Delete,
		Text,
		Image,
		Path,
		Ellipse,
        ButtonLink
	}

	/// <summary>
	/// Center is 0 and the rest run clockwise from TopLeft = 1 to Left = 8, matching the order in
	/// which DrawToolDots adds the handle points.
	/// </summary>
	public enum RectPoints : int { None = -1, TopLeft = 1, Top, TopRight, Right, BottomRight, Bottom, BottomLeft, Left, Center = 0 }
}
