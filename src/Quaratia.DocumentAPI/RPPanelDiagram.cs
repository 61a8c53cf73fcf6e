/*
 * Diagram for one dynamic-panel state, owned by its panel.
 */
using Quaratia.DocumentAPI.Widgets;

namespace Quaratia.DocumentAPI
{
	public class RPPanelDiagram : RPDiagram
	{
		public RPPanelDiagram(RPDynamicPanel panel, string stateName) : base(panel, stateName)
		{
		}
	}
}
