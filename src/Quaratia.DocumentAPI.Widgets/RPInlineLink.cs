/*
 * Inline link widget that carries only its display text.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPInlineLink : RPWidget
	{
		public string Text { get; set; }
	}
}
