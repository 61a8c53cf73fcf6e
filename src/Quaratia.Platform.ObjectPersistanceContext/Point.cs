/*
 * An immutable 2D point with double coordinates. The + operator adds componentwise, e.g. (1,2) +
 * (3,4) = (4,6). EMPTY is the origin.
 */
namespace Quaratia.Platform.ObjectPersistanceContext
{
	public struct Point
	{
		public static readonly Point EMPTY = new Point(0, 0);

		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }
		public double Y { get; }

		public static Point operator +(Point first, Point second)
		{
			return new Point(first.X + second.X, first.Y + second.Y);
		}
	}
}
