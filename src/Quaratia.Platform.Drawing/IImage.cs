/*
 * A disposable image with width, height and size, a way to save to a file, and conversion to a
 * hashed image reference.
 */
using System;
using Quaratia.Platform.ObjectPersistanceContext;

namespace Quaratia.Platform.Drawing
{
	public interface IImage : IDisposable
	{
		int Width { get; }
		int Height { get; }
		Size Size { get; }

		void SaveToFile(string path, AxImageFormat format);

		IImage ToHashedImageRef(string name, int hash, bool cache);
	}
}
