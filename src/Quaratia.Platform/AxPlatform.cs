namespace Quaratia.Platform
{
	public static class AxPlatform
	{
		public static AxPlatformServices Services { get; } = new AxPlatformServices();
		public static AxDrawingServices DrawingServices { get; } = new AxDrawingServices();
	}
}
