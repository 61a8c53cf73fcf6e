/*
 * A block holding inline elements in order, plus a paragraph type. AddInlineElement appends to
 * Content.
 */
using System.Collections.Generic;

namespace Quaratia.Generators.FormattedDocument
{
	public class Paragraph : BlockElement
	{
		public ParagraphType Type { get; set; }
		public List<InlineElement> Content { get; } = new List<InlineElement>();

		public void AddInlineElement(InlineElement element)
		{
			Content.Add(element);
		}
	}
}
