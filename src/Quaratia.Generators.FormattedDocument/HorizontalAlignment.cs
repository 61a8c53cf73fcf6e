/*
 * Horizontal alignment options: left, right, centred or justified.
 */
namespace Quaratia.Generators.FormattedDocument
{
	public enum HorizontalAlignment
	{
		Left,
		Right,
		Center,
		Justified,
	}
}
