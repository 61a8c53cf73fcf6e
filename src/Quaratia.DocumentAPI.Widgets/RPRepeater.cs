/*
 * Repeater whose template diagram is created in its constructor and owned by it.
 */
namespace Quaratia.DocumentAPI.Widgets
{
	public class RPRepeater : RPWidget
	{
		public RPRepeater()
		{
			BaseDiagram = new RPRepeatableDiagram(this);
		}

		public RPDiagram BaseDiagram { get; }
	}
}
