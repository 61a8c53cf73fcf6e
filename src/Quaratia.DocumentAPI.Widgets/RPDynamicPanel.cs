/*
 * Dynamic panel whose states are separate diagrams owned by the panel.
 */
using System.Collections.Generic;

namespace Quaratia.DocumentAPI.Widgets
{
	public class RPDynamicPanel : RPWidget
	{
		public List<RPPanelDiagram> PanelStates { get; } = new List<RPPanelDiagram>();
	}
}
