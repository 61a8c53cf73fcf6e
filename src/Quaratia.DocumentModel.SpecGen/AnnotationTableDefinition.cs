/*
 * Plain settings for an annotation table: which columns are picked, whether empty rows or columns
 * are pruned, and an optional filter that compares a field against a text value.
 */
using System.Collections.Generic;

namespace Quaratia.DocumentModel.SpecGen
{
	public class AnnotationTableDefinition
	{
		public string Header { get; set; }
		public bool IncludeHeader { get; set; }
		public List<SelectObject> Columns { get; } = new List<SelectObject>();
		public bool OnlyWidgetsWithFootnotes { get; set; }
		public bool RemoveEmptyRows { get; set; }
		public bool RemoveEmptyColumns { get; set; }
		public bool ApplyCustomFilter { get; set; }
		public object FilterField { get; set; }
		public FilterComparitor FilterComparitor { get; set; }
		public string FilterValue { get; set; }
	}
}
