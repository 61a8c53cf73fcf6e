/*
 * Ordered list of event and action pairs in which duplicates are kept. GetFullTreeMapDescription
 * writes one line per pair, such as OnClick: Open Home, joins the lines with newlines, and returns
 * an empty string for an empty map.
 */
using System.Collections.Generic;

namespace Quaratia.DocumentModel.Objects
{
	public class IxTreeMap
	{
		private readonly List<KeyValuePair<string, string>> _Cases = new List<KeyValuePair<string, string>>();

		public void Add(string eventName, string actions)
		{
			_Cases.Add(new KeyValuePair<string, string>(eventName, actions));
		}

		public string GetFullTreeMapDescription()
		{
			var lines = new List<string>();
			foreach (var item in _Cases)
				lines.Add(item.Key + ": " + item.Value);
			return string.Join("\n", lines);
		}
	}
}
