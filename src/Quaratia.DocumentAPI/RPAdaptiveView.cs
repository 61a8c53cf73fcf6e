/*
 * One adaptive view: a fresh Id per instance and per-widget rectangle overrides, plus an optional
 * BaseView that RPWidget.Rectangle falls back through.
 */
using System;
using System.Collections.Generic;
using Quaratia.DocumentAPI.Widgets;

namespace Quaratia.DocumentAPI
{
	public class RPAdaptiveView
	{
		public Guid Id { get; } = Guid.NewGuid();
		public string Name { get; set; }
		public string DefaultName { get; set; }
		public bool Default { get; set; }
		public RPAdaptiveView BaseView { get; set; }
		public Dictionary<RPWidget, RPRectangle> Rectangles { get; } = new Dictionary<RPWidget, RPRectangle>();
	}
}
