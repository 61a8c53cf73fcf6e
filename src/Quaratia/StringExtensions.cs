/*
 * Normalizes line endings to LF.
 */
namespace Quaratia
{
	public static class StringExtensions
	{
		public static string ToSoftReturns(this string text)
		{
			// CRLF is replaced first, or each would become two LFs.
			return text.Replace("\r\n", "\n").Replace('\r', '\n');
		}
	}
}
