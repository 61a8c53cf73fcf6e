/*
 * Child list that stamps its owner as Parent on typed adds and can flatten its contents lazily.
 * Deep yields each object, then its children, then the objects in each panel state, all
 * depth-first. GetObjectById returns the first object in that order whose UniqueIdentifier
 * matches, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quaratia.DocumentModel.Objects
{
	public class DiagramObjectCollection : List<DiagramObject>
	{
		private readonly object _Owner;

		public DiagramObjectCollection(object owner)
		{
			_Owner = owner;
		}

		/// <summary>
		/// Returns the argument with its own type, so the caller can keep using it as that type.
		/// </summary>
		public T Add<T>(T diagramObject) where T : DiagramObject
		{
			diagramObject.Parent = _Owner;
			base.Add(diagramObject);
			return diagramObject;
		}

		public IEnumerable<DiagramObject> Deep(bool includeChildren, bool includePanelStates)
		{
			foreach (var diagramObject in this)
			{
				yield return diagramObject;
				// Children recurse with includeChildren true, while panel states receive the
				// caller's includeChildren.
				var inner = includeChildren ? diagramObject.DiagramObjects.Deep(true, includePanelStates) : Enumerable.Empty<DiagramObject>();
				if (includePanelStates && diagramObject is DynamicPanel panel)
					inner = inner.Concat(panel.PanelDiagrams.SelectMany(state => state.DiagramObjects.Deep(includeChildren, true)));
				foreach (var innerObject in inner)
					yield return innerObject;
			}
		}

		public DiagramObject GetObjectById(Guid id, bool includeChildren, bool includePanelStates, bool includeMasters)
		{
			return Deep(includeChildren, includePanelStates).FirstOrDefault(diagramObject => diagramObject.UniqueIdentifier == id);
		}
	}
}
