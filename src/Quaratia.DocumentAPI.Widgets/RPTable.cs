/*
 * Table widget; its cells are added to it as child widgets.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPTable : RPWidget
	{
	}
}
