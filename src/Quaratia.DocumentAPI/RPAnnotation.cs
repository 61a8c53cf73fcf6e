/*
 * An annotation kept as a name-to-value property bag, with an owner widget and a footnote string.
 * Reads never fail on a missing name: GetPropertyValue returns null, GetPropertyTextValue returns
 * an empty string, and IsPropertyEmpty is then true. Setting a name again replaces its value.
 */
using System.Collections.Generic;
using Quaratia.DocumentAPI.Widgets;
using Quaratia.Platform.ObjectPersistanceContext.Annotations;

namespace Quaratia.DocumentAPI
{
	public class RPAnnotation
	{
		private readonly Dictionary<string, object> _Properties = new Dictionary<string, object>();

		public RPWidget Owner { get; set; }
		public string Footnote { get; set; }
		public IEnumerable<string> PropertyNames => _Properties.Keys;

		public static RPAnnotation GetDummy(RPWidget widget)
		{
			return new RPAnnotation { Owner = widget };
		}

		public void SetPropertyValue(string name, object value)
		{
			_Properties[name] = value;
		}

		public object GetPropertyValue(string name)
		{
			return _Properties.TryGetValue(name, out var value) ? value : null;
		}

		public string GetPropertyTextValue(string name)
		{
			return GetPropertyValue(name)?.ToString() ?? "";
		}

		public bool IsRichTextValue(string name)
		{
			return GetPropertyValue(name) is AxAttributedString;
		}

		public bool IsPropertyEmpty(string name)
		{
			return GetPropertyTextValue(name).Length == 0;
		}

		/// <summary>
		/// Both checks pass only for annotations with an owner widget, so page notes, which have
		/// none, fail them.
		/// </summary>
		public bool AllowIx()
		{
			return Owner != null;
		}

		public bool AllowText()
		{
			return Owner != null;
		}
	}
}
