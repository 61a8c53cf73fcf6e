/*
 * Dynamic panel object holding one diagram per panel state.
 */
using System.Collections.Generic;

namespace Quaratia.DocumentModel.Objects
{
	public class DynamicPanel : DiagramObject
	{
		public List<PanelDiagram> PanelDiagrams { get; } = new List<PanelDiagram>();
	}
}
