/*
 * A block element that holds a single raw data string.
 */
namespace Quaratia.Generators.FormattedDocument
{
	public class RtfBlock : BlockElement
	{
		public string Data { get; set; }
	}
}
