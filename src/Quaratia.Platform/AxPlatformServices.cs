using System;
using Quaratia.GarbageCollection;

namespace Quaratia.Platform
{
	public class AxPlatformServices
	{
		public IDisposable TrapAutoreleasePool(GCLevel level)
		{
			return new AutoreleasePool();
		}

		private class AutoreleasePool : IDisposable
		{
			public void Dispose()
			{
			}
		}
	}
}
