/*
 * Platform services for a console host: the autorelease pool is an empty disposable, and message
 * boxes become one caption-prefixed line on standard error.
 */
using System;
using System.Diagnostics;
using Quaratia.GarbageCollection;

namespace Quaratia.Platform
{
	public class AxPlatformServices
	{
		public IDisposable TrapAutoreleasePool(GCLevel level)
		{
			return new AutoreleasePool();
		}

		public void ShowMessageBox(string message, string caption, AxMessageBoxButtons buttons, AxMessageBoxIcon icon)
		{
			Console.Error.WriteLine(caption + ": " + message);
		}

		public void ShowUrlInDefaultBrowser(string url)
		{
			// Shell execution lets the system open the URL with its default handler; Start may
			// return null.
			Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
		}

		private class AutoreleasePool : IDisposable
		{
			public void Dispose()
			{
			}
		}
	}
}
