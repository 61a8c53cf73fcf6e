/*
 * Declares the kinds of content a generated spec can order, plus the comparisons that table
 * filters use.
 */
namespace Quaratia.DocumentModel.SpecGen
{
	public enum ContentType
	{
		Notes,
		PageInteraction,
		MasterUsage,
		Screenshot,
		AnnotationTable,
		MasterList,
		ColumnBreak,
	}

	public enum FilterComparitor
	{
		REQUIRE,
		DISALLOW,
		STRINGCONTAINS,
		STRINGNOTCONTAINS,
		ORLIST,
		NORLIST,
	}
}
