/*
 * Declares TreeNodeObject, a DiagramObject subtype that adds no members of its own.
 */
namespace Quaratia.DocumentModel.Objects
{
	public class TreeNodeObject : DiagramObject
	{
	}
}
