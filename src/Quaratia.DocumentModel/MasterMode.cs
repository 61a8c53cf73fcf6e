/*
 * Lists the modes a master package can take; Normal is the default.
 */
namespace Quaratia.DocumentModel
{
	public enum MasterMode
	{
		Normal,
		Background,
		CustomWidget,
	}
}
