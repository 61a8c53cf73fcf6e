/*
 * Shared base for list widgets: option strings and selected positions, kept in separate lists.
 */
using System.Collections.Generic;

namespace Quaratia.DocumentAPI.Widgets
{
	public abstract class RPListObject : RPWidget
	{
		public List<string> Options { get; } = new List<string>();
		public List<int> SelectedIndicies { get; } = new List<int>();
	}
}
