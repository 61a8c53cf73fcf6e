/*
 * Base for inline content that carries style overrides. GetEffectiveStyleOverrides returns null,
 * not an empty set, when no override is set.
 */
using Quaratia.Generators.FormattedDocument.SpecModel;

namespace Quaratia.Generators.FormattedDocument
{
	public abstract class InlineElement
	{
		public StylePropertySet StyleOverrides { get; } = new StylePropertySet();

		public StylePropertySet GetEffectiveStyleOverrides()
		{
			return StyleOverrides.Count > 0 ? StyleOverrides : null;
		}
	}
}
