/*
 * Stores named text properties for one annotated item and records its owner id, where an empty
 * Guid means no owner is assigned. A missing property reads as an empty string rather than
 * throwing. Setting a name again replaces its value.
 */
using System;
using System.Collections.Generic;
using Quaratia.Generators.FormattedDocument.SpecModel;

namespace Quaratia.DocumentModel
{
	public class Annotation
	{
		public static readonly StylePropertySet DEFAULT_STYLE = new StylePropertySet();

		private readonly Dictionary<string, string> _Properties = new Dictionary<string, string>();

		public Guid OwnerId { get; set; }
		public bool OwnerAssigned => OwnerId != Guid.Empty;

		public void SetPropertyValue(string name, string value)
		{
			_Properties[name] = value;
		}

		public string GetPropertyTextValue(string name)
		{
			return _Properties.TryGetValue(name, out var value) ? value : "";
		}
	}
}
