/*
 * Image formats for saving; Png is the only member and the default.
 */
namespace Quaratia.Platform.Drawing
{
	public enum AxImageFormat
	{
		Png,
	}
}
