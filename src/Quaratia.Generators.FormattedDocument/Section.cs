/*
 * Holds blocks in order plus a column count and column widths, starting at one column. AddFrom
 * appends blocks and can also take another section's column settings. The width list is then
 * shared, not copied, so later edits to either section's list show in both.
 */
using System.Collections.Generic;

namespace Quaratia.Generators.FormattedDocument
{
	public class Section
	{
		private readonly List<BlockElement> _Blocks = new List<BlockElement>();

		public IEnumerable<BlockElement> Blocks => _Blocks;
		public int NumCols { get; set; } = 1;
		public List<int> ColWidths { get; set; } = new List<int>();

		public void AddBlockElement(BlockElement block)
		{
			_Blocks.Add(block);
		}

		public void AddFrom(IEnumerable<BlockElement> blocks)
		{
			_Blocks.AddRange(blocks);
		}

		public void AddFrom(Section section, bool copyColumns)
		{
			AddFrom(section.Blocks);
			if (copyColumns)
			{
				NumCols = section.NumCols;
				ColWidths = section.ColWidths;
			}
		}
	}
}
