using System.IO;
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

		public void SaveToFile(string path, AxImageFormat format)
		{
			using (var stream = File.Create(path))
				Bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
		}

		public void Dispose()
		{
			Bitmap.Dispose();
		}
	}
}
