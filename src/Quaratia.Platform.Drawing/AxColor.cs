/*
 * An immutable colour with byte red, green and blue channels and two preset values. It has no
 * alpha channel.
 */
namespace Quaratia.Platform.Drawing
{
	public struct AxColor
	{
		public static readonly AxColor Black = new AxColor(0, 0, 0);
		public static readonly AxColor LightGray = new AxColor(211, 211, 211);

		public AxColor(byte r, byte g, byte b)
		{
			R = r;
			G = g;
			B = b;
		}

		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
	}
}
