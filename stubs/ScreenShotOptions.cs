// Stand-in for the widget renderer's per-widget options, which the stand-in renderer does not read.
namespace Quaratia.Document
{
	public class ScreenShotOptions
	{
	}
}
