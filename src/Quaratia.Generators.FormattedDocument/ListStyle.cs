/*
 * List kinds: bulleted or numbered.
 */
namespace Quaratia.Generators.FormattedDocument
{
	public enum ListStyle
	{
		Bulleted,
		Numbered,
	}
}
