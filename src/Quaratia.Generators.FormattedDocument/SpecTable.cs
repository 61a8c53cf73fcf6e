/*
 * A table block holding rows in order plus column widths. GetRow throws
 * ArgumentOutOfRangeException for an index outside 0 to RowCount - 1.
 */
using System.Collections.Generic;

namespace Quaratia.Generators.FormattedDocument
{
	public class SpecTable : BlockElement
	{
		private readonly List<TableRow> _Rows = new List<TableRow>();

		public List<int> ColWidths { get; set; } = new List<int>();
		public int RowCount => _Rows.Count;

		public void AddRow(TableRow row)
		{
			_Rows.Add(row);
		}

		public TableRow GetRow(int index)
		{
			return _Rows[index];
		}
	}
}
