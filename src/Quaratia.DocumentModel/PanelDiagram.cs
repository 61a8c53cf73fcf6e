/*
 * A sub-diagram belonging to a dynamic panel. Its parent diagram is the panel's, so RootOwner
 * resolves through the panel to the owning package. Each instance gets a new random PackageId.
 */
using System;
using Quaratia.DocumentModel.Objects;

namespace Quaratia.DocumentModel
{
	public class PanelDiagram : SubDiagram
	{
		public PanelDiagram(DynamicPanel parentPanel, string name)
		{
			ParentPanel = parentPanel;
			Name = name;
		}

		public DynamicPanel ParentPanel { get; }
		public string Name { get; }
		public Guid PackageId { get; } = Guid.NewGuid();
		public override Diagram ParentDiagram => ParentPanel.ParentDiagram;
	}
}
