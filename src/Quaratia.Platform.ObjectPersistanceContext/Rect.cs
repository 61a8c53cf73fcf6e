/*
 * An immutable rectangle: X and Y give its position, Width and Height its size, all as doubles.
 */
namespace Quaratia.Platform.ObjectPersistanceContext
{
	public class Rect
	{
		public Rect(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; }
		public double Y { get; }
		public double Width { get; }
		public double Height { get; }
	}
}
