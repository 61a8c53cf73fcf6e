/*
 * Holds a diagram's objects and annotations and records the package that owns it. Sub-diagrams
 * override RootOwner to reach their parent's owner instead. AnnTree builds a new AnnotationTree on
 * every read. ObjectsOfType filters a deep walk of the object collection by runtime type.
 */
using System.Collections.Generic;
using System.Linq;
using Quaratia.DocumentModel.Objects;

namespace Quaratia.DocumentModel
{
	public class Diagram
	{
		private readonly PackageObject _Owner;

		public Diagram(PackageObject owner)
		{
			_Owner = owner;
			DiagramObjects = new DiagramObjectCollection(this);
		}

		public virtual PackageObject RootOwner => _Owner;
		public DiagramObjectCollection DiagramObjects { get; }
		public List<Annotation> Annotations { get; } = new List<Annotation>();
		public AnnotationTree AnnTree => new AnnotationTree(this);

		public IEnumerable<T> ObjectsOfType<T>(bool includeChildren, bool includePanelStates)
		{
			return DiagramObjects.Deep(includeChildren, includePanelStates).OfType<T>();
		}
	}
}
