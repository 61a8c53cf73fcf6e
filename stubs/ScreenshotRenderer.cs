// Stand-in for the widget renderer: a white image the size of the given widgets' bounds, each placed widget's rectangle outlined.
using System;
using System.Collections.Generic;
using Quaratia.DocumentAPI.Widgets;
using Quaratia.Linq;
using Quaratia.Linq.Collections;
using Quaratia.Platform.Drawing;
using SkiaSharp;

namespace Quaratia.Document
{
	public static class ScreenshotRenderer
	{
		public static IImage Render(List<Pair<RPWidget, ScreenShotOptions>> widgets, bool disableSketchOptions)
		{
			var placed = widgets.Select(pair => pair.First).Where(widget => widget.Placed).ToList();
			double left = double.MaxValue, top = double.MaxValue, right = 0, bottom = 0;
			foreach (var widget in placed)
			{
				var location = widget.OffsetFrom(null);
				left = Math.Min(left, location.X);
				top = Math.Min(top, location.Y);
				right = Math.Max(right, location.X + widget.Rectangle.Width);
				bottom = Math.Max(bottom, location.Y + widget.Rectangle.Height);
			}
			return Draw(placed, right - left, bottom - top, left, top);
		}

		internal static IImage Draw(IEnumerable<RPWidget> widgets, double width, double height, double left, double top)
		{
			var bitmap = new SKBitmap(Math.Max(1, (int)Math.Ceiling(width)), Math.Max(1, (int)Math.Ceiling(height)));
			using (var canvas = new SKCanvas(bitmap))
			using (var pen = new SKPaint { Color = SKColors.Gray, Style = SKPaintStyle.Stroke })
			{
				canvas.Clear(SKColors.White);
				foreach (var widget in widgets)
				{
					var location = widget.OffsetFrom(null);
					canvas.DrawRect((float)(location.X - left), (float)(location.Y - top), (float)widget.Rectangle.Width - 1, (float)widget.Rectangle.Height - 1, pen);
				}
			}
			return new SkiaImage(bitmap);
		}
	}
}
