/*
 * Drop-down list widget; options and selections come from RPListObject.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPDropDownList : RPListObject
	{
	}
}
