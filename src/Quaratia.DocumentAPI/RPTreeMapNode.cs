/*
 * Node of a sitemap or master map; NodeValue is untyped and holds, for example, a folder name or a
 * package handle.
 */
using System.Collections.Generic;

namespace Quaratia.DocumentAPI
{
	public class RPTreeMapNode
	{
		public RPTreeMapNode(RPTreeMapNodeType nodeType, object nodeValue)
		{
			NodeType = nodeType;
			NodeValue = nodeValue;
		}

		public RPTreeMapNodeType NodeType { get; }
		public object NodeValue { get; }
		public List<RPTreeMapNode> ChildNodes { get; } = new List<RPTreeMapNode>();
	}
}
