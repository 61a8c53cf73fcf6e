/*
 * Inline element type with no members beyond its base style overrides.
 */
namespace Quaratia.Generators.FormattedDocument
{
	public class ColumnBreak : InlineElement
	{
	}
}
