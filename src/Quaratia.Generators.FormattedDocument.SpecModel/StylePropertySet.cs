/*
 * Maps style properties to values. Setting a property again replaces its value, so Count is the
 * number of distinct properties set.
 */
using System.Collections.Generic;

namespace Quaratia.Generators.FormattedDocument.SpecModel
{
	public class StylePropertySet
	{
		private readonly Dictionary<StyleProperty, object> _Values = new Dictionary<StyleProperty, object>();

		public IEnumerable<KeyValuePair<StyleProperty, object>> PropertyValues => _Values;
		public int Count => _Values.Count;

		public void SetValue(StyleProperty property, object value)
		{
			_Values[property] = value;
		}
	}
}
