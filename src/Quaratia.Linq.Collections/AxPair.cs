/*
 * A Pair subtype that adds nothing; its constructor passes both values to Pair.
 */
namespace Quaratia.Linq.Collections
{
	public class AxPair<TFirst, TSecond> : Pair<TFirst, TSecond>
	{
		public AxPair(TFirst first, TSecond second) : base(first, second)
		{
		}
	}
}
