/*
 * Inline tab element; CreateIndentedListParagraph adds one per indent level.
 */
namespace Quaratia.Generators.FormattedDocument
{
	public class Tab : InlineElement
	{
	}
}
