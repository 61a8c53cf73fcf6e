/*
 * Kinds of tree node: folder or page.
 */
namespace Quaratia.DocumentAPI
{
	public enum RPTreeMapNodeType
	{
		Folder,
		Page,
	}
}
