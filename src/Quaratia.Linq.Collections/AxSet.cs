/*
 * A HashSet with named helpers. Add with a sequence unions in its items, and Intersection keeps
 * only the items shared with the other sequence, both in place.
 */
using System.Collections.Generic;

namespace Quaratia.Linq.Collections
{
	public class AxSet<T> : HashSet<T>
	{
		public AxSet()
		{
		}

		public AxSet(IEnumerable<T> items) : base(items)
		{
		}

		public void Add(IEnumerable<T> items)
		{
			UnionWith(items);
		}

		public void Intersection(IEnumerable<T> other)
		{
			IntersectWith(other);
		}
	}
}
