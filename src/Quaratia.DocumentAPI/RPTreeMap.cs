/*
 * Tree of pages or masters, held as a list of root nodes.
 */
using System.Collections.Generic;

namespace Quaratia.DocumentAPI
{
	public class RPTreeMap
	{
		public List<RPTreeMapNode> RootNodes { get; } = new List<RPTreeMapNode>();
	}
}
