/*
 * Lazily flattens widgets depth-first in pre-order: each widget is yielded, then, as the flags
 * allow, its children, panel-state widgets, repeater contents and master contents. The
 * excludedMasters set is shared by the whole recursion and is filled during enumeration when
 * firstUseOnly is set, so each master is expanded once and the caller's set changes.
 */
using System.Collections.Generic;
using Quaratia.DocumentAPI.Widgets;
using Quaratia.Linq.Collections;

namespace Quaratia.DocumentAPI.Utils
{
	public static class RPWidgetUtils
	{
		public static IEnumerable<RPWidget> FlattenWidgets(this IEnumerable<RPWidget> widgets, bool children, bool panelStates,
			bool repeaters, bool masters, bool firstUseOnly, AxSet<RPPackageHandle> excludedMasters)
		{
			foreach (var widget in widgets)
			{
				yield return widget;

				// Contents are gathered in this order: children, panel states, repeater, master.
				// They are then flattened with the same flags.
				var inner = new List<RPWidget>();
				if (children)
					inner.AddRange(widget.Widgets);
				if (panelStates && widget is RPDynamicPanel panel)
					panel.PanelStates.ForEach(state => inner.AddRange(state.Widgets));
				if (repeaters && widget is RPRepeater repeater)
					inner.AddRange(repeater.BaseDiagram.Widgets);
				if (masters && widget is RPMasterInstance instance && instance.Master != null && !excludedMasters.Contains(instance.Master.PackageHandle))
				{
					if (firstUseOnly)
						excludedMasters.Add(instance.Master.PackageHandle);
					inner.AddRange(instance.Master.Diagram.Widgets);
				}

				foreach (var flattened in inner.FlattenWidgets(children, panelStates, repeaters, masters, firstUseOnly, excludedMasters))
					yield return flattened;
			}
		}
	}
}
