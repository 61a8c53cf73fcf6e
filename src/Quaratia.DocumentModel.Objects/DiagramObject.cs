/*
 * Persistable object with a Guid identity, geometry, interactions and a child collection that
 * makes each added child's Parent this object. ParentDiagram climbs Parent links up to a Diagram,
 * and RootOwner asks that diagram; a null Parent makes ParentDiagram throw.
 */
using System;

namespace Quaratia.DocumentModel.Objects
{
	public class DiagramObject : IDiagramObjectContainer
	{
		public DiagramObject()
		{
			DiagramObjects = new DiagramObjectCollection(this);
		}

		public Guid UniqueIdentifier { get; } = Guid.NewGuid();
		public string Name { get; set; }
		public string Text { get; set; }
		public string ToolTip { get; set; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public IxTreeMap IxMap { get; } = new IxTreeMap();
		public DiagramObjectCollection DiagramObjects { get; }
		public object Parent { get; internal set; }
		public Diagram ParentDiagram => Parent as Diagram ?? ((DiagramObject)Parent).ParentDiagram;
		public PackageObject RootOwner => ParentDiagram.RootOwner;
	}
}
