/*
 * Declares two levels, Medium and RootReference; Medium is the default value.
 */
namespace Quaratia.GarbageCollection
{
	public enum GCLevel
	{
		Medium,
		RootReference,
	}
}
