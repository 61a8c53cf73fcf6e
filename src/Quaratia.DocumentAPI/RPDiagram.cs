/*
 * Holds the top-level widgets and the annotations of a page, a master, a panel state or a
 * repeater. A diagram is owned either by a package or by a widget. In the second case, Package
 * follows the owning widget's diagram upward until a package-owned diagram answers.
 */
using System;
using System.Collections.Generic;
using Quaratia.DocumentAPI.Widgets;
using System.Linq;

namespace Quaratia.DocumentAPI
{
	public class RPDiagram : IRPWidgetContainer
	{
		private readonly List<RPWidget> _Widgets = new List<RPWidget>();
		private readonly object _Package;
		private readonly RPWidget _Owner;

		public RPDiagram(RPDiagramPackage package, string diagramName)
		{
			_Package = package;
			DiagramName = diagramName;
		}

		protected RPDiagram(RPWidget owner, string diagramName)
		{
			_Owner = owner;
			DiagramName = diagramName;
		}

		public string DiagramName { get; set; }
		public IEnumerable<RPWidget> Widgets => _Widgets;
		public List<RPAnnotation> Annotations { get; } = new List<RPAnnotation>();
		public object Package => _Package ?? _Owner?.Diagram?.Package;

		/// <summary>
		/// Union of the top-level widget rectangles, using the view-aware Rectangle. For example,
		/// (10,10,120,40) and (150,20,200,24) give (10,10,340,40); an empty diagram gives a zero
		/// rectangle.
		/// </summary>
		public RPRectangle BoundingRectangle
		{
			get
			{
				if (!_Widgets.Any())
					return new RPRectangle(0, 0, 0, 0);
				var left = _Widgets.Select(widget => widget.Rectangle.X).Min();
				var top = _Widgets.Select(widget => widget.Rectangle.Y).Min();
				var right = _Widgets.Select(widget => widget.Rectangle.X + widget.Rectangle.Width).Max();
				var bottom = _Widgets.Select(widget => widget.Rectangle.Y + widget.Rectangle.Height).Max();
				return new RPRectangle(left, top, right - left, bottom - top);
			}
		}

		public T Add<T>(T widget) where T : RPWidget
		{
			widget.Parent = this;
			_Widgets.Add(widget);
			return widget;
		}

		/// <summary>
		/// True when the view overrides any widget here or any child at any depth; panel states and
		/// repeater contents are not searched.
		/// </summary>
		public bool IsViewAffectedFromParent(RPAdaptiveView view)
		{
			return _Widgets.Any(widget => view.Rectangles.ContainsKey(widget) || widget.WidgetsDeep.Any(view.Rectangles.ContainsKey));
		}
	}
}
