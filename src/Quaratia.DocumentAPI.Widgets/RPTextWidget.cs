/*
 * Widget that carries a text string.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPTextWidget : RPWidget
	{
		public string Text { get; set; }
	}
}
