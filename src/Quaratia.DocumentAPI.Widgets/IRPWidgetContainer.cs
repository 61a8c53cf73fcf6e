using System.Collections.Generic;

namespace Quaratia.DocumentAPI.Widgets
{
	public interface IRPWidgetContainer
	{
		IEnumerable<RPWidget> Widgets { get; }
	}
}
