/*
 * Table cell widget; menus record cells as submenu anchors.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPTableCell : RPWidget
	{
	}
}
