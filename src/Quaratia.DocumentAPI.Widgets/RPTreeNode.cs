/*
 * Tree node widget; IsRoot holds when the parent isn't a tree node, and ExpandAllChildNodes
 * expands this node and every descendant node.
 */
using System.Linq;

namespace Quaratia.DocumentAPI.Widgets
{
	public class RPTreeNode : RPWidget
	{
		public bool IsExpanded { get; set; }
		public bool IsRoot => !(Parent is RPTreeNode);

		public void ExpandAllChildNodes()
		{
			IsExpanded = true;
			foreach (var node in WidgetsDeep.OfType<RPTreeNode>())
				node.IsExpanded = true;
		}
	}
}
