using Quaratia.Generators.FormattedDocument.SpecModel;

namespace Quaratia.DocumentModel
{
	public class Annotation
	{
		public static readonly StylePropertySet DEFAULT_STYLE = new StylePropertySet();
	}
}
