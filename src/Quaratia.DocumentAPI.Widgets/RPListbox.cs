/*
 * List box widget; options and selections come from RPListObject.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPListbox : RPListObject
	{
	}
}
