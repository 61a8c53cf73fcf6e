/*
 * A block list holding a style and items in the order they were added. Items are exposed only as
 * an enumerable, so Add is the way to append.
 */
using System.Collections.Generic;

namespace Quaratia.Generators.FormattedDocument
{
	public class List : BlockElement
	{
		private readonly List<BlockElement> _ListItems = new List<BlockElement>();

		public ListStyle ListStyle { get; set; }
		public IEnumerable<BlockElement> ListItems => _ListItems;

		public void Add(BlockElement item)
		{
			_ListItems.Add(item);
		}
	}
}
