/*
 * Wraps null-or-empty string checks; Any returns true only for non-empty text.
 */
namespace Quaratia.Utils
{
	public static class StringAdditions
	{
		public static bool IsNullOrEmpty(this string text)
		{
			return string.IsNullOrEmpty(text);
		}

		public static bool Any(string text)
		{
			return !string.IsNullOrEmpty(text);
		}
	}
}
