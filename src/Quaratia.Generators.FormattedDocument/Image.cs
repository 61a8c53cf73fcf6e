/*
 * Inline image with integer width and height, a source kind and untyped data.
 */
namespace Quaratia.Generators.FormattedDocument
{
	public class Image : InlineElement
	{
		public int Width { get; set; }
		public int Height { get; set; }
		public ImageSource Source { get; set; }
		public object ImageData { get; set; }
	}
}
