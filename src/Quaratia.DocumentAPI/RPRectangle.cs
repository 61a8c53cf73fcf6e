/*
 * Rectangle with a Location point built from its X and Y.
 */
using Quaratia.Platform.ObjectPersistanceContext;

namespace Quaratia.DocumentAPI
{
	public class RPRectangle : Rect
	{
		public RPRectangle(double x, double y, double width, double height) : base(x, y, width, height)
		{
		}

		public Point Location => new Point(X, Y);
	}
}
