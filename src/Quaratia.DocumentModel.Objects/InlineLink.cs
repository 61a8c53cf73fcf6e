/*
 * Inline link object with no members beyond those of DiagramObject.
 */
namespace Quaratia.DocumentModel.Objects
{
	public class InlineLink : DiagramObject
	{
	}
}
