/*
 * Footnote position choices: at the corner or inside the corner.
 */
namespace Quaratia.Generators.FormattedDocument.Generators
{
	public enum FootnotePlacement
	{
		AtCorner,
		InsideCorner,
	}
}
