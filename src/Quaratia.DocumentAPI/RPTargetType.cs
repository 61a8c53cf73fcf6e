/*
 * Kinds of link target; only pages are defined.
 */
namespace Quaratia.DocumentAPI
{
	public enum RPTargetType
	{
		Page,
	}
}
