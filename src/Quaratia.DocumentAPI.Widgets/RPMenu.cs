/*
 * Menu widget; AddSubMenu nests a submenu here and records its anchor cell, which GetParentCell
 * returns, or null for other menus.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPMenu : RPWidget
	{
		private RPTableCell _ParentCell;

		public bool IsVertical { get; set; }

		public RPMenu AddSubMenu(RPTableCell cell, RPMenu submenu)
		{
			submenu._ParentCell = cell;
			return Add(submenu);
		}

		public RPTableCell GetParentCell()
		{
			return _ParentCell;
		}
	}
}
