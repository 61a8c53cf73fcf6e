/*
 * Extension methods that mostly forward to System.Linq, plus a few additions: IsEmpty,
 * WhereNotNull, a sort-to-list driven by a comparison delegate, and a dictionary builder that can
 * skip duplicate keys. The forwarders keep System.Linq behaviour. Where, Select, SelectMany, Cast
 * and OfType stay deferred, and First still throws on an empty sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quaratia.Linq
{
	public static class Enumerable
	{
		public static bool Any<T>(this IEnumerable<T> source)
		{
			return System.Linq.Enumerable.Any(source);
		}

		public static bool Any<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return System.Linq.Enumerable.Any(source, predicate);
		}

		/// <summary>
		/// True when the sequence has no element; it reads at most one item.
		/// </summary>
		public static bool IsEmpty<T>(this IEnumerable<T> source)
		{
			return !System.Linq.Enumerable.Any(source);
		}

		public static int Count<T>(this IEnumerable<T> source)
		{
			return System.Linq.Enumerable.Count(source);
		}

		public static T First<T>(this IEnumerable<T> source)
		{
			return System.Linq.Enumerable.First(source);
		}

		public static T FirstOrDefault<T>(this IEnumerable<T> source)
		{
			return System.Linq.Enumerable.FirstOrDefault(source);
		}

		public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return System.Linq.Enumerable.Where(source, predicate);
		}

		/// <summary>
		/// A deferred filter that drops null items; it works only for reference types.
		/// </summary>
		public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) where T : class
		{
			return System.Linq.Enumerable.Where(source, item => item != null);
		}

		public static IEnumerable<TResult> Select<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
		{
			return System.Linq.Enumerable.Select(source, selector);
		}

		public static IEnumerable<TResult> SelectMany<T, TResult>(this IEnumerable<T> source, Func<T, IEnumerable<TResult>> selector)
		{
			return System.Linq.Enumerable.SelectMany(source, selector);
		}

		public static IEnumerable<TResult> Cast<TResult>(this IEnumerable source)
		{
			return System.Linq.Enumerable.Cast<TResult>(source);
		}

		public static IEnumerable<TResult> OfType<TResult>(this IEnumerable source)
		{
			return System.Linq.Enumerable.OfType<TResult>(source);
		}

		public static List<T> ToList<T>(this IEnumerable<T> source)
		{
			return System.Linq.Enumerable.ToList(source);
		}

		/// <summary>
		/// OrderBy sorts stably, so items that the comparison treats as equal keep their original
		/// order. The whole source is read before the list is returned.
		/// </summary>
		public static List<T> ToListSorted<T>(this IEnumerable<T> source, Comparison<T> comparison)
		{
			return System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(source, item => item, Comparer<T>.Create(comparison)));
		}

		public static Dictionary<TKey, TValue> ToDictionary<T, TKey, TValue>(this IEnumerable<T> source,
			Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
		{
			return System.Linq.Enumerable.ToDictionary(source, keySelector, valueSelector);
		}

		/// <summary>
		/// With ignoreDuplicateKeys set, the first pair for a key wins and later pairs are dropped.
		/// Without it, a repeated key makes Dictionary.Add throw ArgumentException. Example: pairs
		/// (a,1), (a,2) give {a:1} when duplicates are ignored.
		/// </summary>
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
