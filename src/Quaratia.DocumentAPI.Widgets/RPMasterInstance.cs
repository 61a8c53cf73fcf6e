/*
 * Master instance; Mode reads Master.Mode, so Master must be set first.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPMasterInstance : RPWidget
	{
		public RPMaster Master { get; set; }
		public RPMasterMode Mode => Master.Mode;
	}
}
