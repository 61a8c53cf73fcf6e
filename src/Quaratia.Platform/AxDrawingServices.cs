/*
 * Crops images and opens canvases on them through SkiaSharp. Both methods cast the image to
 * SkiaImage, so any other IImage implementation throws InvalidCastException.
 */
using Quaratia.Platform.Drawing;
using Quaratia.Platform.ObjectPersistanceContext;
using SkiaSharp;

namespace Quaratia.Platform
{
	public class AxDrawingServices
	{
		public IImage CropImage(IImage image, Rect rect)
		{
			// The rect values are truncated to integers, so an X of 2.7 becomes 2. The crop copies
			// that source region to the origin of a new bitmap.
			var cropped = new SKBitmap((int)rect.Width, (int)rect.Height);
			var source = SKRectI.Create((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
			using (var canvas = new SKCanvas(cropped))
				canvas.DrawBitmap(((SkiaImage)image).Bitmap, source, SKRect.Create((float)rect.Width, (float)rect.Height));
			return new SkiaImage(cropped);
		}

		/// <summary>
		/// Returns a new canvas that draws straight into the image's own bitmap.
		/// </summary>
		public SKCanvas GraphicsFromImage(IImage image)
		{
			return new SKCanvas(((SkiaImage)image).Bitmap);
		}
	}
}
