/*
 * A repeater's template diagram, owned by the repeater and left unnamed.
 */
using Quaratia.DocumentAPI.Widgets;

namespace Quaratia.DocumentAPI
{
	public class RPRepeatableDiagram : RPDiagram
	{
		public RPRepeatableDiagram(RPRepeater repeater) : base(repeater, null)
		{
		}
	}
}
