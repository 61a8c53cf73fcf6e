/*
 * Whether an image comes from a file or from an object.
 */
namespace Quaratia.Generators.FormattedDocument
{
	public enum ImageSource
	{
		File,
		Object,
	}
}
