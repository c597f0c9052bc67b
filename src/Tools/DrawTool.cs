using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using VisualEditor.ShapesExtension;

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

	/// <summary>
	/// Инструмент редактирования: выделяет, перемещает и изменяет фигуры на странице, рисует
	/// новые и записывает каждое изменение в историю.
	/// </summary>
	/// <remarks>
	/// Only document shapes live in <c>canvas.Children</c>. Handles, selection frames, the rubber
	/// band, drawing previews and the in-place text box live on an overlay canvas hosted by an
	/// adorner of <c>canvas</c>, so Save and the history writers never see them.
	/// </remarks>
	public class DrawTool
	{
		#region Инициация

		/// <summary>What the pressed left button is doing.</summary>
		private enum Gesture { None, Press, Move, Resize, RubberBand, DrawBox }

		/// <summary>State of one element when a move or resize gesture started.</summary>
		private sealed class Snapshot
		{
			public FrameworkElement Element;
			/// <summary>Left, Top, Width and Height of a box shape.</summary>
			public Rect Box;
			/// <summary>Rotation of a box shape, null when it has none.</summary>
			public RotateTransform Rotation;
			/// <summary>Vertices of a Path or Polyline, null for a box shape.</summary>
			public Point[] Points;
		}

		/// <summary>Hosts the overlay canvas above the document canvas, in its coordinates.</summary>
		private sealed class OverlayAdorner : Adorner
		{
			private readonly Canvas layer;

			public OverlayAdorner(UIElement adorned, Canvas layer) : base(adorned)
			{
				this.layer = layer;
				// Clipped like the page itself, so handles never paint over the ribbon.
				IsClipEnabled = true;
				AddVisualChild(layer);
			}

			protected override int VisualChildrenCount => 1;

			protected override Visual GetVisualChild(int index) => layer;

			protected override Size MeasureOverride(Size constraint)
			{
				layer.Measure(constraint);
				return AdornedElement.RenderSize;
			}

			protected override Size ArrangeOverride(Size finalSize)
			{
				layer.Arrange(new Rect(finalSize));
				return finalSize;
			}
		}

		private const double MinSize = 1;
		private const double MinZoom = 0.1, MaxZoom = 4, ZoomStep = 1.1;
		private const double HitTolerance = 3;
		private const double DefaultTextWidth = 200;
		private const string ImageFilter = "JPG Files (*.jpg)|*.jpg|" +
			"JPEG Files (*.jpeg)|*.jpeg|" +
			"PNG Files (*.png)|*.png|" +
			"GIF Files (*.gif)|*.gif|" +
			"TIFF Files (*.tiff)|*.tiff|" +
			"TIFF Files (*.tif)|*.tif|" +
			"BMP Files (*.bmp)|*.bmp|" +
			"ICO Files (*.ico)|*.ico";

		private readonly Window window;
		private readonly Canvas workspace;
		private readonly Border border;
		private readonly Canvas canvas;
		private readonly ScaleTransform scaleTransform;

		private readonly Canvas overlay = new Canvas();
		private AdornerLayer adornerLayer;
		private OverlayAdorner adorner;
		private readonly List<Rectangle> handles = new List<Rectangle>();
		private readonly List<Rectangle> frames = new List<Rectangle>();
		private readonly PointsToDotsCoorsConverter dotConverter = new PointsToDotsCoorsConverter();

		private Gesture gesture;
		private Point startPoint;
		/// <summary>Shape pressed by the pointer; a click without a drag selects it alone.</summary>
		private FrameworkElement pressed;
		private DrawToolDot dragDot;
		private List<Snapshot> snapshots;
		private bool historyRaised;
		/// <summary>Rubber band, box preview or preview of the Polyline/Path being drawn.</summary>
		private Shape preview;
		/// <summary>Vertices of the Polyline or Path being drawn.</summary>
		private readonly List<Point> points = new List<Point>();
		/// <summary>Shape marked by the Delete tool under the mouse.</summary>
		private FrameworkElement hovered;
		private Label editedLabel;
		private TextBox editBox;

		private Brush currentBrush = new SolidColorBrush(Colors.Black);
		private Brush currentBorderBrush = new SolidColorBrush(Colors.Black);
		private double currentLineWidth = 1;
		private FontFamily family = new FontFamily("Courier New");
		private double size = 18;
		private FontWeight weight = FontWeights.Bold;
		private FontStyle style = FontStyles.Normal;
		private HorizontalAlignment hAlignment = HorizontalAlignment.Left;
		private VerticalAlignment vAlignment = VerticalAlignment.Top;

		/// <summary>
		/// Создает инструмент для страницы <paramref name="border"/> с документом
		/// <paramref name="canvas"/>.
		/// </summary>
		/// <param name="window">-окно; в нем обрабатываются клавиши.</param>
		/// <param name="workspace">-холст, на котором лежит страница.</param>
		/// <param name="border">-страница.</param>
		/// <param name="canvas">-холст документа внутри страницы.</param>
		/// <param name="type">-начальный инструмент.</param>
		/// <param name="scaleTransform">-масштаб страницы.</param>
		public DrawTool(MainWindow window, Canvas workspace, Border border, Canvas canvas, DrawToolType type, ScaleTransform scaleTransform)
		{
			this.window = window;
			this.workspace = workspace;
			this.border = border;
			this.canvas = canvas;
			this.scaleTransform = scaleTransform;

			Selection = new List<FrameworkElement>();
			dots = new DrawToolDots();
			dots.Dots.CollectionChanged += Dots_CollectionChanged;

			// Empty parts of the page must take clicks, and the canvas takes keyboard focus on a
			// click so that the ribbon fields let go of theirs.
			if (canvas.Background == null)
				canvas.Background = Brushes.Transparent;
			canvas.Focusable = true;
			canvas.FocusVisualStyle = null;

			canvas.MouseDown += (s, e) => OnMouseDown(e, ShapeAt(e.GetPosition(canvas)));
			canvas.MouseMove += (s, e) => OnMouseMove(e, null);
			canvas.MouseUp += (s, e) => OnMouseUp(e);
			canvas.MouseLeave += (s, e) => Unhover();
			canvas.LostMouseCapture += (s, e) => { if (e.OriginalSource == canvas && gesture != Gesture.None) CancelDrawing(); };
			canvas.Loaded += (s, e) => AttachOverlay();
			// Undo and redo rebuild elements behind the tool's back, so the selection drops those
			// that left the canvas before anything (Ctrl+X, the ribbon) uses it again.
			canvas.LayoutUpdated += (s, e) => { PruneSelection(); if (frames.Count > 0 || Selection.Count > 0) UpdateFrames(); };
			workspace.MouseWheel += Workspace_MouseWheel;
			window.PreviewKeyDown += Window_PreviewKeyDown;

			SetToolType(type);
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Выделенные фигуры в порядке выделения (первая и последняя - цели выравнивания).
		/// </summary>
		public List<FrameworkElement> Selection { get; private set; }

		/// <summary>
		/// Метки изменения размера единственной выделенной фигуры.
		/// </summary>
		public DrawToolDots dots { get; private set; }

		/// <summary>
		/// Следующий свободный номер для Uid новых фигур.
		/// </summary>
		public int UidCounter { get; set; }

		/// <summary>
		/// Текущий инструмент.
		/// </summary>
		public DrawToolType ToolType { get; private set; }

		/// <summary>
		/// Заливка новых фигур (у линии - цвет линии, у текста - цвет текста); применяется к
		/// выделенным фигурам.
		/// </summary>
		public Brush CurrentBrush
		{
			get { return currentBrush; }
			set
			{
				currentBrush = value;
				Restyle("Изменен цвет", value, null, null);
			}
		}

		/// <summary>
		/// Цвет контура новых фигур; применяется к выделенным фигурам.
		/// </summary>
		public Brush CurrentBorderBrush
		{
			get { return currentBorderBrush; }
			set
			{
				currentBorderBrush = value;
				Restyle("Изменен цвет контура", null, value, null);
			}
		}

		/// <summary>
		/// Толщина линии новых фигур; применяется к выделенным фигурам.
		/// </summary>
		public double CurrentLineWidth
		{
			get { return currentLineWidth; }
			set
			{
				currentLineWidth = value;
				Restyle("Изменена толщина линии", null, null, value);
			}
		}

		/// <summary>
		/// Шрифт нового текста и кнопок; применяется к выделенному тексту и кнопкам.
		/// </summary>
		public FontFamily fontFamily
		{
			get { return family; }
			set
			{
				family = value;
				ChangeText("Изменен шрифт", c => c.FontFamily?.Source == value?.Source ? null : (Action)(() => c.FontFamily = value));
			}
		}

		public double fontSize
		{
			get { return size; }
			set
			{
				size = value;
				ChangeText("Изменен размер шрифта", c => c.FontSize == value ? null : (Action)(() => c.FontSize = value));
			}
		}

		public FontWeight fontWeight
		{
			get { return weight; }
			set
			{
				weight = value;
				ChangeText("Изменено начертание", c => c.FontWeight == value ? null : (Action)(() => c.FontWeight = value));
			}
		}

		public FontStyle fontStyle
		{
			get { return style; }
			set
			{
				style = value;
				ChangeText("Изменено начертание", c => c.FontStyle == value ? null : (Action)(() => c.FontStyle = value));
			}
		}

		public HorizontalAlignment horizontalalignment
		{
			get { return hAlignment; }
			set
			{
				hAlignment = value;
				ChangeText("Изменено выравнивание", c => c.HorizontalContentAlignment == value ? null : (Action)(() =>
				{
					c.HorizontalContentAlignment = value;
					// A label's TextBlock aligns its wrapped lines the same way, as LoadText does.
					if (c is Label label && label.Content is TextBlock text)
						text.TextAlignment = ToTextAlignment(value);
				}));
			}
		}

		public VerticalAlignment verticalalignment
		{
			get { return vAlignment; }
			set
			{
				vAlignment = value;
				ChangeText("Изменено выравнивание", c => c.VerticalContentAlignment == value ? null : (Action)(() => c.VerticalContentAlignment = value));
			}
		}

		#endregion

		#region События

		/// <summary>После каждого изменения выделения.</summary>
		public event EventHandler SelectionChange;

		/// <summary>После перемещения или изменения размера выделенных фигур.</summary>
		public event EventHandler MoveItem;

		/// <summary>После изменения масштаба страницы.</summary>
		public event EventHandler ZoomChange;

		/// <summary>После прокрутки страницы колесом мыши.</summary>
		public event EventHandler ScrollChange;

		/// <summary>Перед изменением фигур или после создания новых.</summary>
		public event Action<HistoryItem> AddHistoryAction;

		/// <summary>Ctrl+Z.</summary>
		public event EventHandler DoUndo;

		/// <summary>Ctrl+Y.</summary>
		public event EventHandler DoRedo;

		/// <summary>После добавления изображения: его миниатюра 45x45 для галереи.</summary>
		public event Action<Image> AddImage;

		/// <summary>Ctrl+C, Ctrl+X и Ctrl+V.</summary>
		public event Action<Key> AddClipboardAction;

		/// <summary>Когда начинается правка текста на месте.</summary>
		public event EventHandler TextBoxEdit;

		#endregion

		#region Стили

		public static Style CalculateShapeStyle(Brush fill, Brush stroke, double thickness)
		{
			var result = new Style(typeof(Shape));
			result.Setters.Add(new Setter(Shape.FillProperty, fill));
			result.Setters.Add(new Setter(Shape.StrokeProperty, stroke));
			result.Setters.Add(new Setter(Shape.StrokeThicknessProperty, thickness));
			return result;
		}

		public static Style CalculateRectangleStyle(Brush fill, Brush stroke, double thickness)
		{
			return CalculateShapeStyle(fill, stroke, thickness);
		}

		public static Style CalculatePolylineStyle(Brush stroke, double thickness)
		{
			var result = new Style(typeof(Shape));
			result.Setters.Add(new Setter(Shape.StrokeProperty, stroke));
			result.Setters.Add(new Setter(Shape.StrokeThicknessProperty, thickness));
			return result;
		}

		public static Style CalculateControlStyle(Brush foreground)
		{
			var result = new Style(typeof(Control));
			result.Setters.Add(new Setter(Control.ForegroundProperty, foreground));
			return result;
		}

		public static Style CalculateBorderStyle(Brush background)
		{
			var result = new Style(typeof(Border));
			result.Setters.Add(new Setter(Border.BackgroundProperty, background));
			return result;
		}

		/// <summary>
		/// Moves the rotation centre of <paramref name="el"/> from that of <paramref name="oldRt"/>
		/// to that of <paramref name="newRt"/> and shifts Canvas.Left/Top so that, under the old
		/// angle, the element stays where it was on screen.
		/// </summary>
		public static void CalculateRotationFix(FrameworkElement el, RotateTransform newRt, RotateTransform oldRt)
		{
			// A local point p is drawn at Left + c + R(p - c). With centre c' the same picture
			// needs Left' = Left + d - R(d), where d = c - c'.
			var d = new Point(oldRt.CenterX - newRt.CenterX, oldRt.CenterY - newRt.CenterY);
			var rotated = new RotateTransform(oldRt.Angle).Transform(d);
			Canvas.SetLeft(el, Left(el) + d.X - rotated.X);
			Canvas.SetTop(el, Top(el) + d.Y - rotated.Y);
		}

		#endregion

		#region Инструмент и выделение

		/// <summary>
		/// Меняет инструмент: завершает рисование и правку текста, для всех инструментов кроме
		/// выбора снимает выделение.
		/// </summary>
		public void SetToolType(DrawToolType type)
		{
			MakeTextNotEditable();
			CancelDrawing();
			Unhover();
			ToolType = type;
			switch (type)
			{
				case DrawToolType.Pointer: canvas.Cursor = Cursors.Arrow; break;
				case DrawToolType.Delete: canvas.Cursor = Cursors.Hand; break;
				case DrawToolType.Text: canvas.Cursor = Cursors.IBeam; break;
				case DrawToolType.None: canvas.Cursor = null; break;
				default: canvas.Cursor = Cursors.Cross; break;
			}
			if (type != DrawToolType.Pointer && Selection.Count > 0)
				selectShape(null, true);
		}

		/// <summary>
		/// Выделяет фигуру: clear - только ее (null снимает выделение), иначе добавляет ее.
		/// </summary>
		public void selectShape(FrameworkElement el, bool clear)
		{
			if (clear)
				ClearSelection();
			if (el != null && !Selection.Contains(el))
			{
				Selection.Add(el);
				MarkSelected(el, true);
			}
			OnSelectionChanged();
		}

		/// <summary>
		/// Выделяет ровно эти фигуры; null снимает выделение.
		/// </summary>
		public void selectShapes(List<FrameworkElement> elements)
		{
			ClearSelection();
			if (elements != null)
			{
				foreach (var el in elements.Where(el => el != null && !Selection.Contains(el)).ToList())
				{
					Selection.Add(el);
					MarkSelected(el, true);
				}
			}
			OnSelectionChanged();
		}

		/// <summary>
		/// Удаляет все фигуры документа и прерывает любое действие.
		/// </summary>
		public void ClearAll()
		{
			CancelDrawing();
			if (editedLabel != null)
			{
				overlay.Children.Remove(editBox);
				editedLabel = null;
				editBox = null;
			}
			hovered = null;
			canvas.Children.Clear();
			bool hadSelection = Selection.Count > 0;
			Selection.Clear();
			dots.SetSource(null);
			UpdateFrames();
			if (hadSelection)
				SelectionChange?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Удаляет выделенные фигуры.
		/// </summary>
		public void DeleteSelected()
		{
			CancelDrawing();
			DeleteElements(Selection.ToList());
		}

		private void ClearSelection()
		{
			foreach (var el in Selection)
				MarkSelected(el, false);
			Selection.Clear();
		}

		private void Deselect(FrameworkElement el)
		{
			Selection.Remove(el);
			MarkSelected(el, false);
			OnSelectionChanged();
		}

		private static void MarkSelected(FrameworkElement el, bool selected)
		{
			if (el.Tag is ShapeTag tag)
				el.Tag = selected ? tag | ShapeTag.Select : tag & ~ShapeTag.Select;
		}

		/// <summary>
		/// Drops selected elements that are no longer children of the canvas (grouped, ungrouped
		/// or rebuilt by undo meanwhile).
		/// </summary>
		private void PruneSelection()
		{
			if (Selection.RemoveAll(el => el.Parent != canvas) > 0)
				OnSelectionChanged();
		}

		private void OnSelectionChanged()
		{
			dots.SetSource(Selection.Count == 1 ? Selection[0] : null);
			if (Selection.Count == 1)
				LoadCurrentValues(Selection[0]);
			UpdateFrames();
			SelectionChange?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Takes the colours and line width of a single selected shape into the current values,
		/// without applying them back, so the ribbon can show them.
		/// </summary>
		private void LoadCurrentValues(FrameworkElement el)
		{
			Brush fill = null, stroke = null;
			double? width = null;
			if (el is Polyline)
			{
				fill = SetterValue(el, Shape.StrokeProperty) as Brush;
				width = SetterValue(el, Shape.StrokeThicknessProperty) as double?;
			}
			else if (el is Shape)
			{
				fill = SetterValue(el, Shape.FillProperty) as Brush;
				stroke = SetterValue(el, Shape.StrokeProperty) as Brush;
				width = SetterValue(el, Shape.StrokeThicknessProperty) as double?;
			}
			else if (el is Label)
				fill = SetterValue(el, Control.ForegroundProperty) as Brush;

			if (fill is SolidColorBrush)
				currentBrush = fill;
			if (stroke is SolidColorBrush)
				currentBorderBrush = stroke;
			if (width.HasValue)
				currentLineWidth = width.Value;
		}

		#endregion

		#region Изменение выделенных фигур

		/// <summary>
		/// Applies a change to the selected shapes: <paramref name="plan"/> returns the change for
		/// one shape, or null when the shape would stay as it is. One history item holding the
		/// shapes that change is raised before any of them changes; none when nothing changes.
		/// </summary>
		private void ChangeSelection(string action, Func<FrameworkElement, Action> plan)
		{
			var changes = Selection.Where(el => canvas.Children.Contains(el))
				.Select(el => new { Element = el, Apply = plan(el) })
				.Where(c => c.Apply != null)
				.ToList();
			if (changes.Count == 0)
				return;
			RaiseHistory(action, changes.Select(c => c.Element).ToList(), false);
			foreach (var c in changes)
				c.Apply();
			if (Selection.Count == 1)
				dots.SetSource(Selection[0]);
		}

		/// <summary>
		/// Gives the selected shapes a new style with the given fill (Polyline: stroke; Label:
		/// foreground), stroke or width; null keeps a value as it is.
		/// </summary>
		private void Restyle(string action, Brush fill, Brush stroke, double? width)
		{
			ChangeSelection(action, el =>
			{
				var restyled = RestyledStyle(el, fill, stroke, width);
				return restyled == null ? null : (Action)(() => el.Style = restyled);
			});
		}

		/// <summary>
		/// The style <paramref name="el"/> gets with the given values, or null when they change
		/// nothing (or do not apply to it: images, buttons and groups keep their style).
		/// </summary>
		private static Style RestyledStyle(FrameworkElement el, Brush fill, Brush stroke, double? width)
		{
			if (el is Polyline)
			{
				var oldStroke = SetterValue(el, Shape.StrokeProperty) as Brush;
				var oldWidth = SetterValue(el, Shape.StrokeThicknessProperty) as double? ?? 1;
				if (SameColor(fill ?? oldStroke, oldStroke) && (width ?? oldWidth) == oldWidth)
					return null;
				return CalculatePolylineStyle(fill ?? oldStroke, width ?? oldWidth);
			}
			if (el is Rectangle || el is Ellipse || el is Path)
			{
				var oldFill = SetterValue(el, Shape.FillProperty) as Brush;
				var oldStroke = SetterValue(el, Shape.StrokeProperty) as Brush;
				var oldWidth = SetterValue(el, Shape.StrokeThicknessProperty) as double? ?? 1;
				if (SameColor(fill ?? oldFill, oldFill) && SameColor(stroke ?? oldStroke, oldStroke) && (width ?? oldWidth) == oldWidth)
					return null;
				return el is Path
					? CalculateRectangleStyle(fill ?? oldFill, stroke ?? oldStroke, width ?? oldWidth)
					: CalculateShapeStyle(fill ?? oldFill, stroke ?? oldStroke, width ?? oldWidth);
			}
			if (el is Label && fill != null)
			{
				if (SameColor(fill, SetterValue(el, Control.ForegroundProperty) as Brush))
					return null;
				return CalculateControlStyle(fill);
			}
			return null;
		}

		/// <summary>
		/// Applies a font or alignment change to the selected labels and to the buttons of the
		/// selected button links.
		/// </summary>
		private void ChangeText(string action, Func<Control, Action> plan)
		{
			ChangeSelection(action, el =>
			{
				var control = el is Label ? (Control)el : (el as ButtonLinkBorder)?.Child as Button;
				return control == null ? null : plan(control);
			});
		}

		private static object SetterValue(FrameworkElement el, DependencyProperty property)
		{
			return el.Style?.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == property)?.Value;
		}

		private static bool SameColor(Brush a, Brush b)
		{
			if (a is SolidColorBrush sa && b is SolidColorBrush sb)
				return sa.Color == sb.Color && sa.Opacity == sb.Opacity;
			return a == b;
		}

		private static TextAlignment ToTextAlignment(HorizontalAlignment alignment)
		{
			switch (alignment)
			{
				case HorizontalAlignment.Center: return TextAlignment.Center;
				case HorizontalAlignment.Right: return TextAlignment.Right;
				default: return TextAlignment.Left;
			}
		}

		#endregion

		#region История

		private void RaiseHistory(string action, List<FrameworkElement> queue, bool remove, List<int> indices = null)
		{
			if (queue.Count == 0)
				return;
			AddHistoryAction?.Invoke(new HistoryItem
			{
				Action = action,
				FrameworkElementQueue = queue,
				Remove = remove,
				IsGroup = 0,
				indexInCollection = indices
			});
		}

		/// <summary>
		/// Records the move or resize gesture in progress, once, before its first change.
		/// </summary>
		private void RecordGesture(string action)
		{
			if (historyRaised)
				return;
			historyRaised = true;
			RaiseHistory(action, snapshots.Select(s => s.Element).ToList(), false);
		}

		/// <summary>
		/// Removes the shapes from the document; the history item lists them with their indices
		/// in canvas.Children in ascending order, so undo puts them back in place.
		/// </summary>
		private void DeleteElements(List<FrameworkElement> elements)
		{
			var doomed = elements.Where(el => canvas.Children.Contains(el))
				.OrderBy(el => canvas.Children.IndexOf(el))
				.ToList();
			if (doomed.Count == 0)
				return;
			var indices = doomed.Select(el => canvas.Children.IndexOf(el)).ToList();
			RaiseHistory(doomed.Count == 1 ? "Объект удален" : "Объекты удалены", doomed.ToList(), false, indices);
			ShapesHelper.SetDeletingStyle(doomed, false);
			foreach (var el in doomed)
				canvas.Children.Remove(el);
			if (doomed.Contains(hovered))
				hovered = null;
			ClearSelection();
			OnSelectionChanged();
		}

		/// <summary>
		/// Adds a shape made by a drawing tool, records it, returns to the pointer and selects it.
		/// </summary>
		private void AddCreated(FrameworkElement shape, string action)
		{
			shape.Tag = ShapeTag.None;
			canvas.Children.Add(shape);
			RaiseHistory(action, new List<FrameworkElement> { shape }, true);
			SetToolType(DrawToolType.Pointer);
			selectShape(shape, true);
		}

		#endregion

		#region Мышь

		public void Butt_MouseDown(object sender, MouseButtonEventArgs e)
		{
			OnMouseDown(e, ButtonOwner(sender));
			e.Handled = true;
		}

		public void Butt_MouseMove(object sender, MouseEventArgs e)
		{
			OnMouseMove(e, ButtonOwner(sender));
			e.Handled = true;
		}

		public void Butt_MouseUp(object sender, MouseButtonEventArgs e)
		{
			OnMouseUp(e);
			e.Handled = true;
		}

		/// <summary>The button link holding the pressed button, when it lies on the page.</summary>
		private FrameworkElement ButtonOwner(object sender)
		{
			var owner = (sender as FrameworkElement)?.Parent as FrameworkElement;
			return owner != null && owner.Parent == canvas ? owner : null;
		}

		private void OnMouseDown(MouseButtonEventArgs e, FrameworkElement target)
		{
			if (e.ChangedButton != MouseButton.Left)
				return;
			e.Handled = true;
			AttachOverlay();
			MakeTextNotEditable();
			canvas.Focus();
			PruneSelection();
			var p = e.GetPosition(canvas);
			switch (ToolType)
			{
				case DrawToolType.Pointer:
					PointerDown(p, target, e.ClickCount);
					break;
				case DrawToolType.Polyline:
				case DrawToolType.Path:
					AddPoint(p, e.ClickCount);
					break;
				case DrawToolType.Delete:
					if (target != null)
					{
						Unhover();
						DeleteElements(new List<FrameworkElement> { target });
					}
					break;
				case DrawToolType.Rectangle:
				case DrawToolType.Ellipse:
				case DrawToolType.Text:
				case DrawToolType.Image:
				case DrawToolType.ButtonLink:
					Begin(Gesture.DrawBox, p);
					SetPreview(ToolType == DrawToolType.Ellipse ? (Shape)new Ellipse() : new Rectangle(), false);
					SetPreviewBox(new Rect(p, p));
					break;
			}
		}

		private void PointerDown(Point p, FrameworkElement target, int clickCount)
		{
			bool ctrl = CtrlPressed;
			// A handle of the single selected shape: resize the box or move the vertex; the
			// centre handle of a box moves it.
			if (!ctrl && Selection.Count == 1 && dots.Source == Selection[0])
			{
				var dot = HandleAt(p);
				var el = Selection[0];
				// The centre handle is a press on the shape (a drag moves it), and a double-click
				// on any handle of a label still opens its editing.
				if (dot != null && (IsBoxLike(el) && dot.RectPoint == RectPoints.Center || clickCount == 2 && el is Label))
					target = el;
				else if (dot != null)
				{
					snapshots = new List<Snapshot> { Take(el) };
					dragDot = dot;
					Begin(Gesture.Resize, p);
					return;
				}
			}

			if (target == null)
			{
				if (!ctrl && Selection.Count > 0)
					selectShape(null, true);
				Begin(Gesture.RubberBand, p);
				SetPreview(new Rectangle(), true);
				SetPreviewBox(new Rect(p, p));
				return;
			}

			if (ctrl)
			{
				if (Selection.Contains(target))
					Deselect(target);
				else
					selectShape(target, false);
				return;
			}

			if (!Selection.Contains(target))
				selectShape(target, true);
			if (clickCount == 2 && target is Label label)
			{
				StartTextEdit(label);
				return;
			}
			pressed = target;
			Begin(Gesture.Press, p);
		}

		private void OnMouseMove(MouseEventArgs e, FrameworkElement buttonTarget)
		{
			var p = e.GetPosition(canvas);
			if (gesture != Gesture.None)
			{
				if (e.LeftButton == MouseButtonState.Pressed)
					Drag(p);
			}
			else if (points.Count > 0)
				UpdatePointsPreview(p);
			else if (ToolType == DrawToolType.Delete)
				Hover(buttonTarget ?? ShapeAt(p));
		}

		private void Drag(Point p)
		{
			var delta = Snap(p - startPoint);
			switch (gesture)
			{
				case Gesture.Press:
					if (!IsDrag(p))
						return;
					snapshots = Selection.Select(Take).ToList();
					gesture = Gesture.Move;
					goto case Gesture.Move;
				case Gesture.Move:
					if (delta.Length == 0 && !historyRaised)
						return;
					RecordGesture("Перемещение");
					foreach (var s in snapshots)
					{
						if (s.Points != null)
							SetPoints(s.Element, s.Points.Select(pt => pt + delta).ToList());
						else
						{
							Canvas.SetLeft(s.Element, s.Box.X + delta.X);
							Canvas.SetTop(s.Element, s.Box.Y + delta.Y);
						}
					}
					AfterStep();
					break;
				case Gesture.Resize:
					if (delta.Length == 0 && !historyRaised)
						return;
					RecordGesture("Изменение размера");
					Resize(snapshots[0], dragDot, delta);
					AfterStep();
					break;
				case Gesture.RubberBand:
				case Gesture.DrawBox:
					SetPreviewBox(new Rect(startPoint, p));
					break;
			}
		}

		private void AfterStep()
		{
			if (Selection.Count == 1)
				dots.SetSource(Selection[0]);
			UpdateFrames();
			if (Selection.Count > 0)
				MoveItem?.Invoke(this, EventArgs.Empty);
		}

		private void OnMouseUp(MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left || gesture == Gesture.None)
				return;
			e.Handled = true;
			var p = e.GetPosition(canvas);
			var ended = gesture;
			var target = pressed;
			// The gesture is over before the capture goes, so LostMouseCapture leaves it alone.
			gesture = Gesture.None;
			pressed = null;
			dragDot = null;
			snapshots = null;
			RemovePreview();
			if (canvas.IsMouseCaptured)
				canvas.ReleaseMouseCapture();
			switch (ended)
			{
				case Gesture.Press:
					// A click on one of several selected shapes selects it alone.
					if (Selection.Count > 1 && target != null)
						selectShape(target, true);
					break;
				case Gesture.RubberBand:
					if (IsDrag(p))
						SelectInside(new Rect(startPoint, p));
					break;
				case Gesture.DrawBox:
					FinishBox(p);
					break;
			}
		}

		private void Begin(Gesture g, Point p)
		{
			gesture = g;
			startPoint = p;
			historyRaised = false;
			canvas.CaptureMouse();
		}

		/// <summary>
		/// Drops any drawing, rubber band or drag in progress; a move or resize stays where it is.
		/// </summary>
		private void CancelDrawing()
		{
			gesture = Gesture.None;
			pressed = null;
			dragDot = null;
			snapshots = null;
			points.Clear();
			RemovePreview();
			if (canvas.IsMouseCaptured)
				canvas.ReleaseMouseCapture();
		}

		private void SelectInside(Rect band)
		{
			var inside = Shapes().Where(el =>
			{
				var bounds = GetBounds(el);
				return !bounds.IsEmpty && band.Contains(bounds);
			});
			selectShapes(CtrlPressed ? Selection.Concat(inside).Distinct().ToList() : inside.ToList());
		}

		private void Hover(FrameworkElement el)
		{
			if (el == hovered)
				return;
			Unhover();
			if (el == null)
				return;
			hovered = el;
			ShapesHelper.SetDeletingStyle(new List<FrameworkElement> { el }, true);
		}

		private void Unhover()
		{
			if (hovered == null)
				return;
			ShapesHelper.SetDeletingStyle(new List<FrameworkElement> { hovered }, false);
			hovered = null;
		}

		private void Workspace_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			e.Handled = true;
			if (CtrlPressed)
			{
				double scale = scaleTransform.ScaleX * (e.Delta > 0 ? ZoomStep : 1 / ZoomStep);
				scale = Math.Max(MinZoom, Math.Min(MaxZoom, scale));
				if (scale == scaleTransform.ScaleX)
					return;
				// The page scales about its centre (RenderTransformOrigin 0.5, 0.5).
				scaleTransform.ScaleX = scale;
				scaleTransform.ScaleY = scale;
				// A new scale alone starts no layout pass, so the overlay is told to follow.
				adornerLayer?.Update();
				ZoomChange?.Invoke(this, EventArgs.Empty);
				return;
			}

			// The page moves only within the range the scroll bars cover: its centred position
			// plus or minus half of the part that does not fit into the workspace.
			bool horizontal = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
			double step = e.Delta / 3.0;
			double page = horizontal ? border.ActualWidth : border.ActualHeight;
			double view = horizontal ? workspace.ActualWidth : workspace.ActualHeight;
			double range = page * scaleTransform.ScaleX - view;
			if (range <= 0)
				return;
			double middle = (view - page) / 2;
			double current = horizontal ? Canvas.GetLeft(border) : Canvas.GetTop(border);
			if (double.IsNaN(current))
				current = middle;
			double moved = Math.Max(middle - range / 2, Math.Min(middle + range / 2, current + step));
			if (moved == current)
				return;
			if (horizontal)
				Canvas.SetLeft(border, moved);
			else
				Canvas.SetTop(border, moved);
			ScrollChange?.Invoke(this, EventArgs.Empty);
		}

		private static bool CtrlPressed => (Keyboard.Modifiers & ModifierKeys.Control) != 0;

		/// <summary>Whether the mouse went far enough from the press to count as a drag.</summary>
		private bool IsDrag(Point p)
		{
			double scale = scaleTransform.ScaleX > 0 ? scaleTransform.ScaleX : 1;
			return Math.Abs(p.X - startPoint.X) * scale >= SystemParameters.MinimumHorizontalDragDistance
				|| Math.Abs(p.Y - startPoint.Y) * scale >= SystemParameters.MinimumVerticalDragDistance;
		}

		private static Vector Snap(Vector v) => new Vector(Math.Round(v.X), Math.Round(v.Y));

		private static Point Snap(Point p) => new Point(Math.Round(p.X), Math.Round(p.Y));

		#endregion

		#region Клавиатура

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Text boxes (the ribbon fields, the in-place editor) keep their keys.
			if (Keyboard.FocusedElement is TextBoxBase)
				return;
			var key = e.Key == Key.System ? e.SystemKey : e.Key;
			if (CtrlPressed)
			{
				switch (key)
				{
					case Key.C:
					case Key.X:
						if (Selection.Count > 0)
						{
							CancelDrawing();
							AddClipboardAction?.Invoke(key);
							e.Handled = true;
						}
						break;
					case Key.V:
						CancelDrawing();
						AddClipboardAction?.Invoke(key);
						e.Handled = true;
						break;
					case Key.Z:
						CancelDrawing();
						DoUndo?.Invoke(this, EventArgs.Empty);
						e.Handled = true;
						break;
					case Key.Y:
						CancelDrawing();
						DoRedo?.Invoke(this, EventArgs.Empty);
						e.Handled = true;
						break;
				}
			}
			else if (key == Key.Delete && Selection.Count > 0)
			{
				DeleteSelected();
				e.Handled = true;
			}
			else if (key == Key.Escape && (gesture != Gesture.None || points.Count > 0))
			{
				CancelDrawing();
				e.Handled = true;
			}
		}

		#endregion

		#region Перемещение и изменение размера

		private static Snapshot Take(FrameworkElement el)
		{
			var s = new Snapshot { Element = el, Points = GetPoints(el) };
			if (s.Points == null)
			{
				s.Box = new Rect(Left(el), Top(el), Width(el), Height(el));
				s.Rotation = GetRotation(el);
			}
			return s;
		}

		/// <summary>
		/// Applies a handle drag of <paramref name="delta"/> to the shape as it was at the start.
		/// </summary>
		private static void Resize(Snapshot s, DrawToolDot dot, Vector delta)
		{
			var el = s.Element;
			if (s.Points == null)
			{
				ResizeBox(s, dot.RectPoint, delta);
			}
			else if (IsRectPath(el))
			{
				// A rectangle path is resized as its bounding box: every vertex keeps its place
				// relative to the box.
				var from = PointsBounds(s.Points);
				var to = ResizedBox(from, dot.RectPoint, delta);
				double sx = from.Width > 0 ? to.Width / from.Width : 1;
				double sy = from.Height > 0 ? to.Height / from.Height : 1;
				SetPoints(el, s.Points.Select(pt => new Point(to.X + (pt.X - from.X) * sx, to.Y + (pt.Y - from.Y) * sy)).ToList());
			}
			else if (dot.DotID >= 0 && dot.DotID < s.Points.Length)
			{
				var moved = s.Points.ToArray();
				moved[dot.DotID] += delta;
				SetPoints(el, moved);
			}
		}

		/// <summary>
		/// Resizes a box shape in its own (unrotated) axes; the edges the handle does not move
		/// stay where they are on screen and the rotation centre stays at (W/2, H/2).
		/// </summary>
		private static void ResizeBox(Snapshot s, RectPoints handle, Vector delta)
		{
			var el = s.Element;
			double angle = s.Rotation?.Angle ?? 0;
			var local = (Vector)new RotateTransform(-angle).Transform((Point)delta);
			var box = ResizedBox(new Rect(s.Box.Size), handle, local);
			el.Width = box.Width;
			el.Height = box.Height;
			Canvas.SetLeft(el, s.Box.X + box.X);
			Canvas.SetTop(el, s.Box.Y + box.Y);
			if (s.Rotation == null)
				return;
			// With the old centre, taken relative to the new corner, the picture has not moved;
			// the fix then brings the centre back to the middle of the new box.
			var oldRt = new RotateTransform(angle, s.Rotation.CenterX - box.X, s.Rotation.CenterY - box.Y);
			var newRt = new RotateTransform { CenterX = box.Width / 2, CenterY = box.Height / 2 };
			CalculateRotationFix(el, newRt, oldRt);
			newRt.Angle = angle;
			var group = new TransformGroup();
			group.Children.Add(newRt);
			el.RenderTransform = group;
		}

		/// <summary>
		/// The box with the edges named by <paramref name="handle"/> moved by
		/// <paramref name="d"/>, never narrower or lower than MinSize.
		/// </summary>
		private static Rect ResizedBox(Rect box, RectPoints handle, Vector d)
		{
			double x0 = box.Left, y0 = box.Top, x1 = box.Right, y1 = box.Bottom;
			if (handle == RectPoints.TopLeft || handle == RectPoints.Left || handle == RectPoints.BottomLeft)
				x0 = Math.Min(x0 + d.X, x1 - MinSize);
			if (handle == RectPoints.TopRight || handle == RectPoints.Right || handle == RectPoints.BottomRight)
				x1 = Math.Max(x1 + d.X, x0 + MinSize);
			if (handle == RectPoints.TopLeft || handle == RectPoints.Top || handle == RectPoints.TopRight)
				y0 = Math.Min(y0 + d.Y, y1 - MinSize);
			if (handle == RectPoints.BottomLeft || handle == RectPoints.Bottom || handle == RectPoints.BottomRight)
				y1 = Math.Max(y1 + d.Y, y0 + MinSize);
			return new Rect(new Point(x0, y0), new Point(x1, y1));
		}

		#endregion

		#region Рисование

		/// <summary>
		/// Polyline and Path tools: a click adds a vertex, a double-click ends the shape once it
		/// has enough vertices (the first click of the double-click already added the last one).
		/// </summary>
		private void AddPoint(Point p, int clickCount)
		{
			if (clickCount >= 2)
			{
				if (points.Count >= (ToolType == DrawToolType.Path ? 3 : 2))
					FinishPoints();
				return;
			}
			points.Add(Snap(p));
			UpdatePointsPreview(p);
		}

		private void UpdatePointsPreview(Point mouse)
		{
			if (preview == null)
				SetPreview(ToolType == DrawToolType.Path ? (Shape)new Polygon() : new Polyline(), false);
			var shown = new PointCollection(points) { Snap(mouse) };
			if (preview is Polygon polygon)
				polygon.Points = shown;
			else if (preview is Polyline polyline)
				polyline.Points = shown;
		}

		private void FinishPoints()
		{
			var vertices = points.ToList();
			bool isPath = ToolType == DrawToolType.Path;
			CancelDrawing();
			if (isPath)
			{
				AddCreated(new Path
				{
					Data = MakePathGeometry(vertices, true),
					Style = CalculateRectangleStyle(CurrentBrush, CurrentBorderBrush, CurrentLineWidth),
					Uid = "Path" + UidCounter++
				}, "Добавлена фигура");
			}
			else
			{
				AddCreated(new Polyline
				{
					Points = new PointCollection(vertices),
					Style = CalculatePolylineStyle(CurrentBrush, CurrentLineWidth),
					Uid = "Line" + UidCounter++
				}, "Добавлена линия");
			}
		}

		/// <summary>
		/// Box tools: makes the shape for the dragged box. A mere click gives Text a default box
		/// and Image the picture's own size; the other box tools need a drag.
		/// </summary>
		private void FinishBox(Point end)
		{
			var box = new Rect(Snap(startPoint), Snap(end));
			bool click = box.Width < 2 * MinSize || box.Height < 2 * MinSize;
			FrameworkElement shape;
			string action;
			switch (ToolType)
			{
				case DrawToolType.Rectangle:
					if (click)
						return;
					shape = new Rectangle { Style = CalculateShapeStyle(CurrentBrush, CurrentBorderBrush, CurrentLineWidth), Uid = "Rect" + UidCounter++ };
					action = "Добавлен прямоугольник";
					break;
				case DrawToolType.Ellipse:
					if (click)
						return;
					shape = new Ellipse { Style = CalculateShapeStyle(CurrentBrush, CurrentBorderBrush, CurrentLineWidth), Uid = "Ellipse" + UidCounter++ };
					action = "Добавлен эллипс";
					break;
				case DrawToolType.Text:
					if (click)
						box.Size = new Size(DefaultTextWidth, Math.Ceiling(fontSize * 1.5));
					shape = CreateLabel();
					action = "Добавлен текст";
					break;
				case DrawToolType.Image:
					shape = CreateImage(ref box, click);
					if (shape == null)
						return;
					action = "Добавлено изображение";
					break;
				case DrawToolType.ButtonLink:
					if (click)
						return;
					shape = CreateButtonLink();
					action = "Добавлена кнопка-ссылка";
					break;
				default:
					return;
			}
			Canvas.SetLeft(shape, box.X);
			Canvas.SetTop(shape, box.Y);
			shape.Width = box.Width;
			shape.Height = box.Height;
			AddCreated(shape, action);

			if (shape is ImageBorder)
			{
				// The gallery gets its own thumbnail of the file, as LoadImage does.
				var filename = MainWindow.Prop.GetImageFilename(shape);
				AddImage?.Invoke(new Image
				{
					Source = BitmapFrame.Create(new Uri(filename, UriKind.RelativeOrAbsolute)),
					ToolTip = filename,
					Width = 45,
					Height = 45
				});
			}
			else if (shape is Label label)
				StartTextEdit(label);
		}

		private Label CreateLabel()
		{
			return new Label
			{
				Padding = new Thickness(0),
				Content = new TextBlock { TextWrapping = TextWrapping.Wrap, TextAlignment = ToTextAlignment(horizontalalignment) },
				FontFamily = fontFamily,
				FontSize = fontSize,
				FontWeight = fontWeight,
				FontStyle = fontStyle,
				HorizontalContentAlignment = horizontalalignment,
				VerticalContentAlignment = verticalalignment,
				Style = CalculateControlStyle(CurrentBrush),
				Uid = "Text" + UidCounter++
			};
		}

		/// <summary>
		/// Asks for the picture; null when the dialog is cancelled. A click takes the picture's
		/// own size for <paramref name="box"/>.
		/// </summary>
		private ImageBorder CreateImage(ref Rect box, bool click)
		{
			var dialog = new OpenFileDialog
			{
				CheckFileExists = true,
				CheckPathExists = true,
				ValidateNames = true,
				Multiselect = false,
				DefaultExt = ".jpg",
				Filter = ImageFilter,
				FilterIndex = 0
			};
			if (dialog.ShowDialog(window) != true)
				return null;
			var source = BitmapFrame.Create(new Uri(dialog.FileName, UriKind.RelativeOrAbsolute));
			if (click)
				box.Size = new Size(source.Width, source.Height);
			var image = new ImageBorder
			{
				Child = new Image { Source = source },
				Style = CalculateBorderStyle(Brushes.Transparent),
				Uid = "Image" + UidCounter++
			};
			MainWindow.Prop.SetImageFilename(image, dialog.FileName);
			return image;
		}

		private ButtonLinkBorder CreateButtonLink()
		{
			var button = new Button
			{
				Content = "Кнопка",
				FontFamily = fontFamily,
				FontSize = fontSize,
				FontWeight = fontWeight,
				FontStyle = fontStyle,
				HorizontalContentAlignment = horizontalalignment,
				VerticalContentAlignment = verticalalignment
			};
			// The editor drags the button instead of clicking it.
			button.PreviewMouseDown += Butt_MouseDown;
			button.PreviewMouseMove += Butt_MouseMove;
			button.PreviewMouseUp += Butt_MouseUp;
			return new ButtonLinkBorder
			{
				Child = button,
				Style = CalculateBorderStyle(Brushes.Transparent),
				Uid = "Button" + UidCounter++
			};
		}

		#endregion

		#region Правка текста

		/// <summary>
		/// Lays a text box over the label; MakeTextNotEditable writes its text back.
		/// </summary>
		private void StartTextEdit(Label label)
		{
			MakeTextNotEditable();
			var text = label.Content as TextBlock;
			if (text == null)
				return;
			AttachOverlay();
			editedLabel = label;
			editBox = new TextBox
			{
				Text = text.Text,
				AcceptsReturn = true,
				TextWrapping = TextWrapping.Wrap,
				TextAlignment = text.TextAlignment,
				VerticalContentAlignment = label.VerticalContentAlignment,
				FontFamily = label.FontFamily,
				FontSize = label.FontSize,
				FontWeight = label.FontWeight,
				FontStyle = label.FontStyle,
				Foreground = label.Foreground,
				Background = Brushes.White,
				Padding = new Thickness(0),
				Width = Width(label),
				Height = Height(label),
				RenderTransform = label.RenderTransform.Clone()
			};
			Canvas.SetLeft(editBox, Left(label));
			Canvas.SetTop(editBox, Top(label));
			Panel.SetZIndex(editBox, 2);
			editBox.PreviewKeyDown += (s, e) =>
			{
				if (e.Key == Key.Escape)
				{
					MakeTextNotEditable();
					e.Handled = true;
				}
			};
			editBox.Loaded += (s, e) =>
			{
				var box = (TextBox)s;
				box.Focus();
				box.SelectAll();
			};
			overlay.Children.Add(editBox);
			TextBoxEdit?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Завершает правку текста на месте и записывает текст в надпись.
		/// </summary>
		public void MakeTextNotEditable()
		{
			if (editedLabel == null)
				return;
			var label = editedLabel;
			var box = editBox;
			editedLabel = null;
			editBox = null;
			overlay.Children.Remove(box);
			var text = label.Content as TextBlock;
			if (text == null || text.Text == box.Text || !canvas.Children.Contains(label))
				return;
			RaiseHistory("Правка текста", new List<FrameworkElement> { label }, false);
			text.Text = box.Text;
			if (Selection.Contains(label))
				SelectionChange?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Оверлей

		private void AttachOverlay()
		{
			if (adorner != null)
				return;
			adornerLayer = AdornerLayer.GetAdornerLayer(canvas);
			if (adornerLayer == null)
				return;
			adorner = new OverlayAdorner(canvas, overlay);
			adornerLayer.Add(adorner);
		}

		/// <summary>
		/// Keeps one square per dot of <see cref="dots"/>, DotSize wide and centred on its point.
		/// </summary>
		private void Dots_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (DrawToolDot dot in e.NewItems)
					AddHandle(dot);
				return;
			}
			foreach (var handle in handles)
				overlay.Children.Remove(handle);
			handles.Clear();
			foreach (var dot in dots.Dots)
				AddHandle(dot);
		}

		private void AddHandle(DrawToolDot dot)
		{
			var handle = new Rectangle
			{
				Width = dots.DotSize,
				Height = dots.DotSize,
				Fill = Brushes.White,
				Stroke = Brushes.Black,
				StrokeThickness = 1,
				IsHitTestVisible = false
			};
			handle.SetBinding(Canvas.LeftProperty, DotBinding(dot, "X"));
			handle.SetBinding(Canvas.TopProperty, DotBinding(dot, "Y"));
			Panel.SetZIndex(handle, 1);
			handles.Add(handle);
			overlay.Children.Add(handle);
		}

		private MultiBinding DotBinding(DrawToolDot dot, string coordinate)
		{
			// One-time: the dots never change (SetSource makes new ones), and a live binding to
			// these plain objects would keep every discarded handle alive.
			var binding = new MultiBinding { Converter = dotConverter, Mode = BindingMode.OneTime };
			binding.Bindings.Add(new Binding(coordinate) { Source = dot, Mode = BindingMode.OneTime });
			binding.Bindings.Add(new Binding("DotSize") { Source = dots, Mode = BindingMode.OneTime });
			return binding;
		}

		/// <summary>
		/// Dashed frames around the selected shapes that have no handles (several selected, or a
		/// group).
		/// </summary>
		private void UpdateFrames()
		{
			var framed = dots.Dots.Count == 0 ? Selection : new List<FrameworkElement>();
			while (frames.Count < framed.Count)
			{
				var frame = new Rectangle
				{
					Stroke = Brushes.DodgerBlue,
					StrokeThickness = 1,
					StrokeDashArray = new DoubleCollection { 4, 2 },
					IsHitTestVisible = false
				};
				frames.Add(frame);
				overlay.Children.Add(frame);
			}
			while (frames.Count > framed.Count)
			{
				overlay.Children.Remove(frames[frames.Count - 1]);
				frames.RemoveAt(frames.Count - 1);
			}
			for (int i = 0; i < framed.Count; i++)
			{
				var bounds = GetBounds(framed[i]);
				if (bounds.IsEmpty)
					bounds = new Rect();
				Canvas.SetLeft(frames[i], bounds.X);
				Canvas.SetTop(frames[i], bounds.Y);
				frames[i].Width = bounds.Width;
				frames[i].Height = bounds.Height;
			}
		}

		/// <summary>
		/// Shows <paramref name="shape"/> as the rubber band (<paramref name="band"/>) or as a
		/// drawing preview.
		/// </summary>
		private void SetPreview(Shape shape, bool band)
		{
			RemovePreview();
			AttachOverlay();
			shape.Stroke = band ? Brushes.DodgerBlue : Brushes.Black;
			shape.StrokeThickness = 1;
			shape.StrokeDashArray = new DoubleCollection { 4, 2 };
			shape.Fill = band ? new SolidColorBrush(Color.FromArgb(0x22, 0x1E, 0x90, 0xFF)) : null;
			shape.IsHitTestVisible = false;
			preview = shape;
			overlay.Children.Add(shape);
		}

		private void SetPreviewBox(Rect box)
		{
			if (preview == null)
				return;
			Canvas.SetLeft(preview, box.X);
			Canvas.SetTop(preview, box.Y);
			preview.Width = box.Width;
			preview.Height = box.Height;
		}

		private void RemovePreview()
		{
			if (preview == null)
				return;
			overlay.Children.Remove(preview);
			preview = null;
		}

		#endregion

		#region Геометрия

		/// <summary>
		/// Shapes of the document; the invisible event tables in canvas are not shapes.
		/// </summary>
		private IEnumerable<FrameworkElement> Shapes()
		{
			return canvas.Children.OfType<FrameworkElement>().Where(el => el.Tag is ShapeTag && el.Visibility == Visibility.Visible);
		}

		/// <summary>
		/// The topmost shape at <paramref name="p"/>; a group is one shape, its members are not
		/// reachable.
		/// </summary>
		private FrameworkElement ShapeAt(Point p)
		{
			return Shapes().Select((el, index) => new { el, index })
				.OrderByDescending(x => Panel.GetZIndex(x.el))
				.ThenByDescending(x => x.index)
				.Select(x => x.el)
				.FirstOrDefault(el => Hits(el, p));
		}

		private bool Hits(FrameworkElement el, Point p)
		{
			double tolerance = HitTolerance / (scaleTransform.ScaleX > 0 ? scaleTransform.ScaleX : 1);
			if (el is Polyline line)
			{
				double reach = StrokeWidth(el) / 2 + tolerance;
				for (int i = 1; i < line.Points.Count; i++)
					if (DistanceToSegment(p, line.Points[i - 1], line.Points[i]) <= reach)
						return true;
				return line.Points.Count == 1 && (line.Points[0] - p).Length <= reach;
			}
			if (el is Path path)
			{
				return path.Data != null
					&& (path.Data.FillContains(p) || path.Data.StrokeContains(new Pen(Brushes.Black, StrokeWidth(el) + 2 * tolerance), p));
			}
			var local = p - new Vector(Left(el), Top(el));
			var rotation = GetRotation(el);
			if (rotation != null)
				local = rotation.Inverse.Transform(local);
			double w = Width(el), h = Height(el);
			if (el is Ellipse)
			{
				double dx = (local.X - w / 2) / (w / 2), dy = (local.Y - h / 2) / (h / 2);
				return dx * dx + dy * dy <= 1;
			}
			return local.X >= 0 && local.Y >= 0 && local.X <= w && local.Y <= h;
		}

		private DrawToolDot HandleAt(Point p)
		{
			var probe = new DrawToolDot(dots, -1, p.X, p.Y);
			return dots.Dots.Where(d => DrawToolDot.IsDotsIntersect(d, probe))
				.OrderBy(d => (d.Point - p).LengthSquared)
				.FirstOrDefault();
		}

		private static double DistanceToSegment(Point p, Point a, Point b)
		{
			var ab = b - a;
			double t = ab.LengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, (p - a) * ab / ab.LengthSquared));
			return (p - (a + t * ab)).Length;
		}

		/// <summary>
		/// Bounds on the canvas: the vertices of a Path or Polyline, the rotated box otherwise.
		/// </summary>
		private static Rect GetBounds(FrameworkElement el)
		{
			var vertices = GetPoints(el);
			if (vertices != null)
				return PointsBounds(vertices);
			double left = Left(el), top = Top(el), w = Width(el), h = Height(el);
			var rotation = GetRotation(el);
			var corners = new[] { new Point(0, 0), new Point(w, 0), new Point(w, h), new Point(0, h) };
			return PointsBounds(corners.Select(c => rotation == null ? c : rotation.Transform(c))
				.Select(c => new Point(c.X + left, c.Y + top)));
		}

		private static Rect PointsBounds(IEnumerable<Point> vertices)
		{
			var bounds = Rect.Empty;
			foreach (var v in vertices)
				bounds.Union(v);
			return bounds;
		}

		private static bool IsRectPath(FrameworkElement el)
		{
			return el is Path && (el.Uid ?? string.Empty).StartsWith("Rect", StringComparison.Ordinal);
		}

		/// <summary>Whether the shape has the nine box handles.</summary>
		private static bool IsBoxLike(FrameworkElement el)
		{
			return !(el is Polyline) && (!(el is Path) || IsRectPath(el));
		}

		private static Point[] GetPoints(FrameworkElement el)
		{
			if (el is Polyline line)
				return line.Points.ToArray();
			if (el is Path path)
				return path.GetSegment().Points.ToArray();
			return null;
		}

		private static void SetPoints(FrameworkElement el, IList<Point> vertices)
		{
			if (el is Polyline line)
			{
				line.Points = new PointCollection(vertices);
				return;
			}
			var path = (Path)el;
			var figure = (path.Data as PathGeometry)?.Figures.FirstOrDefault();
			path.Data = MakePathGeometry(vertices, figure == null || figure.IsClosed);
		}

		private static PathGeometry MakePathGeometry(IList<Point> vertices, bool closed)
		{
			var figure = new PathFigure { IsClosed = closed, StartPoint = vertices[0] };
			figure.Segments.Add(new PolyLineSegment { Points = new PointCollection(vertices) });
			var geometry = new PathGeometry();
			geometry.Figures.Add(figure);
			return geometry;
		}

		private static RotateTransform GetRotation(FrameworkElement el)
		{
			if (el.RenderTransform is TransformGroup group)
				return group.Children.OfType<RotateTransform>().LastOrDefault();
			return el.RenderTransform as RotateTransform;
		}

		private static double StrokeWidth(FrameworkElement el)
		{
			return SetterValue(el, Shape.StrokeThicknessProperty) as double? ?? 1;
		}

		private static double Left(FrameworkElement el)
		{
			double v = Canvas.GetLeft(el);
			return double.IsNaN(v) ? 0 : v;
		}

		private static double Top(FrameworkElement el)
		{
			double v = Canvas.GetTop(el);
			return double.IsNaN(v) ? 0 : v;
		}

		private static double Width(FrameworkElement el) => double.IsNaN(el.Width) ? el.ActualWidth : el.Width;

		private static double Height(FrameworkElement el) => double.IsNaN(el.Height) ? el.ActualHeight : el.Height;

		#endregion
	}
}
