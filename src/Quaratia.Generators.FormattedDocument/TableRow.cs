/*
 * A row holding cells in the order they are appended in batches through AddCells. Count is the
 * number of cells so far.
 */
using System.Collections.Generic;

namespace Quaratia.Generators.FormattedDocument
{
	public class TableRow
	{
		private readonly List<SpecTableCell> _Cells = new List<SpecTableCell>();

		public IEnumerable<SpecTableCell> Cells => _Cells;
		public int Count => _Cells.Count;

		public void AddCells(IEnumerable<SpecTableCell> cells)
		{
			_Cells.AddRange(cells);
		}
	}
}
