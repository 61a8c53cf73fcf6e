/*
 * Plain shape widget with no members beyond those of RPWidget.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPShape : RPWidget
	{
	}
}
