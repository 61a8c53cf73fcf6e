namespace Quaratia.Platform.Drawing
{
	public struct AxColor
	{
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
