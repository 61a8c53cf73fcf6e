using System;
using System.Collections.Generic;

namespace Quaratia.Linq
{
	public static class Enumerable
	{
		public static bool Any<T>(this IEnumerable<T> source)
		{
			return System.Linq.Enumerable.Any(source);
		}

		public static Dictionary<TKey, TValue> ToDictionary<T, TKey, TValue>(this IEnumerable<T> source,
			Func<T, KeyValuePair<TKey, TValue>> pairSelector, bool ignoreDuplicateKeys)
		{
			var dictionary = new Dictionary<TKey, TValue>();
			foreach (var pair in System.Linq.Enumerable.Select(source, pairSelector))
			{
				if (!ignoreDuplicateKeys || !dictionary.ContainsKey(pair.Key))
					dictionary.Add(pair.Key, pair.Value);
			}
			return dictionary;
		}
	}
}
