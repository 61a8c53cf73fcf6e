/*
 * Wraps a SkiaSharp bitmap as an IImage and reads the size from the bitmap. Dispose disposes that
 * bitmap. SaveToFile creates or overwrites the file and writes PNG at quality 100, whatever format
 * is passed. ToHashedImageRef returns the same instance.
 */
using System.IO;
using Quaratia.Platform.ObjectPersistanceContext;
using SkiaSharp;

namespace Quaratia.Platform.Drawing
{
	public class SkiaImage : IImage
	{
		public SkiaImage(SKBitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public SKBitmap Bitmap { get; }
		public int Width => Bitmap.Width;
		public int Height => Bitmap.Height;
		public Size Size => new Size(Width, Height);

		public void SaveToFile(string path, AxImageFormat format)
		{
			using (var stream = File.Create(path))
				Bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
		}

		public IImage ToHashedImageRef(string name, int hash, bool cache)
		{
			return this;
		}

		public void Dispose()
		{
			Bitmap.Dispose();
		}
	}
}
