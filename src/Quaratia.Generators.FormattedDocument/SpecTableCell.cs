/*
 * A table cell whose content is a list of block elements.
 */
using System.Collections.Generic;

namespace Quaratia.Generators.FormattedDocument
{
	public class SpecTableCell : BlockElement
	{
		public List<BlockElement> Content { get; } = new List<BlockElement>();
	}
}
