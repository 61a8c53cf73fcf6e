/*
 * Anything that owns a collection of diagram objects.
 */
namespace Quaratia.DocumentModel.Objects
{
	public interface IDiagramObjectContainer
	{
		DiagramObjectCollection DiagramObjects { get; }
	}
}
