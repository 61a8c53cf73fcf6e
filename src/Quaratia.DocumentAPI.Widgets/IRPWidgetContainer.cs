/*
 * Marker for widget parents; RPWidget and RPDiagram both implement it.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public interface IRPWidgetContainer
	{
	}
}
