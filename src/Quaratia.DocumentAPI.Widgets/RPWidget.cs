/*
 * Base widget holding child widgets, common properties and the layout queries. The Add methods
 * here and in RPDiagram set Parent, and Diagram, FootnoteNumber and OffsetFrom all walk that chain
 * upward.
 */
using System.Collections.Generic;
using System.Linq;
using Quaratia.Platform.ObjectPersistanceContext;

namespace Quaratia.DocumentAPI.Widgets
{
	public class RPWidget : IRPWidgetContainer
	{
		private readonly List<RPWidget> _Widgets = new List<RPWidget>();
		private RPRectangle _Rectangle = new RPRectangle(0, 0, 0, 0);

		public IRPWidgetContainer Parent { get; internal set; }
		public IEnumerable<RPWidget> Widgets => _Widgets;
		public IEnumerable<RPWidget> WidgetsDeep => _Widgets.SelectMany(widget => new[] { widget }.Concat(widget.WidgetsDeep));
		public bool HasChildren => _Widgets.Count > 0;
		public string Name { get; set; }
		public string ToolTip { get; set; }
		public RPInteraction Interaction { get; set; }
		public bool HasInteraction => Interaction != null;
		public bool Placed { get; set; } = true;
		public RPDiagram Diagram => Parent as RPDiagram ?? (Parent as RPWidget)?.Diagram;

		/// <summary>
		/// Checks the package's current adaptive view for an override, then each base view in turn;
		/// the stored rectangle is used only when no view in the chain has one.
		/// </summary>
		public RPRectangle Rectangle
		{
			get
			{
				for (var view = (Diagram?.Package as RPDiagramPackage)?.CurrentView; view != null; view = view.BaseView)
				{
					if (view.Rectangles.TryGetValue(this, out var rectangle))
						return rectangle;
				}
				return _Rectangle;
			}
			set { _Rectangle = value; }
		}

		public Point Location => Rectangle.Location;
		/// <summary>
		/// Top-right corner of the rectangle that is currently in effect.
		/// </summary>
		public Point FootnoteLocation => new Point(Rectangle.X + Rectangle.Width, Rectangle.Y);

		/// <summary>
		/// Uses the first annotation owned by this widget in its resolved diagram; no annotation,
		/// or a non-numeric footnote, gives -1.
		/// </summary>
		public int FootnoteNumber =>
			int.TryParse(Diagram?.Annotations.FirstOrDefault(annotation => annotation.Owner == this)?.Footnote, out var number) ? number : -1;

		public T Add<T>(T widget) where T : RPWidget
		{
			widget.Parent = this;
			_Widgets.Add(widget);
			return widget;
		}

		/// <summary>
		/// Sums the locations of this widget and of each widget ancestor below ancestor; a widget
		/// at (10,10) inside a top-level panel at (20,80) gives (30,90) with a null ancestor.
		/// </summary>
		public Point OffsetFrom(RPWidget ancestor)
		{
			var offset = Point.EMPTY;
			for (var widget = this; widget != null && widget != ancestor; widget = widget.Parent as RPWidget)
				offset += widget.Location;
			return offset;
		}
	}
}
