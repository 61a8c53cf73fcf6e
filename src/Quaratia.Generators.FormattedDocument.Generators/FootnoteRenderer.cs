/*
 * Draws footnote markers onto an image canvas. Each marker is a filled box, at least square and
 * wide enough for its text, with the text centred inside. All sizes scale with Scale. Later
 * positions shift the box left, and the box is clamped to stay within the image.
 */
using System;
using Quaratia.Platform.Drawing;
using SkiaSharp;

namespace Quaratia.Generators.FormattedDocument.Generators
{
	public class FootnoteRenderer
	{
		private const float MARKER_HEIGHT = 16;
		private const float TEXT_SIZE = 11;
		private static readonly SKColor MARKER_COLOR = new SKColor(255, 214, 0);

		private readonly SKCanvas _Graphics;
		private readonly IImage _Image;

		public FootnoteRenderer(SKCanvas graphics, IImage image)
		{
			_Graphics = graphics;
			_Image = image;
		}

		public double Scale { get; set; } = 1;

		public void AddFootnote(double x, double y, string footnote, FootnotePlacement placement, int position)
		{
			var scale = (float)Scale;
			using (var font = new SKFont(SKTypeface.Default, TEXT_SIZE * scale))
			using (var fill = new SKPaint { Color = MARKER_COLOR })
			using (var ink = new SKPaint { Color = SKColors.Black })
			{
				var height = MARKER_HEIGHT * scale;
				// Example at scale 1: the height is 16, so 8-wide text gives a width of max(16, 8
				// + 6) = 16.
				var width = Math.Max(height, font.MeasureText(footnote) + 6 * scale);
				// Positions 1 and below sit at x. Each further position shifts the box one width
				// to the left, so position 3 moves it 2 widths.
				var left = (float)x - Math.Max(0, position - 1) * width;
				var top = (float)y;
				// AtCorner puts the box above y; any other placement puts it left of x.
				if (placement == FootnotePlacement.AtCorner)
					top -= height;
				else
					left -= width;

				// Max(0, ...) keeps the upper bound non-negative when the box is larger than the
				// image. Otherwise Math.Clamp would get min greater than max and throw. In that
				// case the box pins to 0.
				left = Math.Clamp(left, 0, Math.Max(0, _Image.Width - width));
				top = Math.Clamp(top, 0, Math.Max(0, _Image.Height - height));
				_Graphics.DrawRect(left, top, width, height, fill);
				// Puts the baseline 0.35 of the font size below the box centre, so the text
				// appears roughly centred vertically.
				_Graphics.DrawText(footnote, left + width / 2, top + (height + font.Size * 0.7f) / 2, SKTextAlign.Center, font, ink);
			}
		}
	}
}
