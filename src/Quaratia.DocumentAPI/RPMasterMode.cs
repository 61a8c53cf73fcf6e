/*
 * Modes a master can have; a new RPMaster starts at Normal.
 */
namespace Quaratia.DocumentAPI
{
	public enum RPMasterMode
	{
		Normal,
		Placeholder,
		SameLocationAsImplemented,
		CustomWidget,
	}
}
