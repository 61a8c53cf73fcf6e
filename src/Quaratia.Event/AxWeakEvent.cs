/*
 * Keeps a list of handlers and calls them in the order they were added. Invoke copies the list
 * first, so a handler can add or remove handlers during a call without breaking the loop.
 */
using System;
using System.Collections.Generic;

namespace Quaratia.Event
{
	public class AxWeakEvent
	{
		private readonly List<EventHandler> _Handlers = new List<EventHandler>();

		public void Add(EventHandler handler)
		{
			_Handlers.Add(handler);
		}

		public void Remove(EventHandler handler)
		{
			_Handlers.Remove(handler);
		}

		public void Invoke(object sender, EventArgs args)
		{
			foreach (var handler in _Handlers.ToArray())
				handler(sender, args);
		}
	}
}
