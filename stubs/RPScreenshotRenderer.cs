// Stand-in for the prototype renderer: a white image the size of the diagram's bounds, each placed widget's rectangle outlined.
using Quaratia.DocumentAPI;
using Quaratia.DocumentAPI.Utils;
using Quaratia.DocumentAPI.Widgets;
using Quaratia.DocumentModel.SpecGen;
using Quaratia.Linq;
using Quaratia.Linq.Collections;
using Quaratia.Platform.Drawing;

namespace Quaratia.Document
{
	public class RPScreenshotRenderer
	{
		public RPDocument RPDocument { get; set; }

		public IImage RenderScreenshot(RPDiagram diagram, GeneratorSpecOptions options)
		{
			var widgets = diagram.Widgets.FlattenWidgets(true, false, false, false, false, new AxSet<RPPackageHandle>()).Where(widget => widget.Placed);
			var bounds = diagram.BoundingRectangle;
			return ScreenshotRenderer.Draw(widgets, bounds.X + bounds.Width, bounds.Y + bounds.Height, 0, 0);
		}
	}
}
