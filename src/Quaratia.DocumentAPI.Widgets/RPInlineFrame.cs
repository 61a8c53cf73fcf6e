/*
 * Inline frame with a link target and an optional page to render.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPInlineFrame : RPWidget
	{
		public RPTarget Target { get; set; }
		public RPPage PageForRender { get; set; }
	}
}
