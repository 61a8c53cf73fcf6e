/*
 * Holds shared service instances, created at type initialization, and reports errors as lines on
 * standard error.
 */
using System;

namespace Quaratia.Platform
{
	public static class AxPlatform
	{
		public static AxPlatformServices Services { get; } = new AxPlatformServices();
		public static AxDrawingServices DrawingServices { get; } = new AxDrawingServices();

		public static void ShowError(string message)
		{
			Console.Error.WriteLine(message);
		}
	}
}
