/*
 * Paragraph kinds: normal, image or hidden.
 */
namespace Quaratia.Generators.FormattedDocument
{
	public enum ParagraphType
	{
		Normal,
		Image,
		Hidden,
	}
}
