/*
 * Returns the text unchanged, or passes it with arguments to string.Format.
 */
namespace Quaratia.International
{
	public static class Local
	{
		public static string GetString(string text)
		{
			return text;
		}

		public static string GetString(string text, params object[] args)
		{
			return string.Format(text, args);
		}
	}
}
