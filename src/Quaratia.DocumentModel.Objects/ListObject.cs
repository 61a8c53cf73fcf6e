/*
 * Holds a list of option strings plus a separate list of selected integer indices.
 */
using System.Collections.Generic;

namespace Quaratia.DocumentModel.Objects
{
	public class ListObject : DiagramObject
	{
		public List<string> Options { get; } = new List<string>();
		public List<int> SelectedIndices { get; } = new List<int>();
	}
}
