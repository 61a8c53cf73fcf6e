/*
 * A heading block holding a level and its inline content in order.
 */
using System.Collections.Generic;

namespace Quaratia.Generators.FormattedDocument
{
	public class Heading : BlockElement
	{
		public int HeadingLevel { get; set; }
		public List<InlineElement> Content { get; } = new List<InlineElement>();
	}
}
