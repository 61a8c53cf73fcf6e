/*
 * Helpers that build formatted-document elements: headings, page breaks, images, tables, rows,
 * cells and tab-indented paragraphs. A row can mix value kinds. A block sequence becomes a cell as
 * it is, and any other value becomes a cell holding one text paragraph.
 */
using System.Collections.Generic;
using Quaratia.Platform.ObjectPersistanceContext;

namespace Quaratia.Generators.FormattedDocument
{
	public static class DocumentFunctions
	{
		public static Heading CreateHeading(string text, int headingLevel)
		{
			return new Heading { HeadingLevel = headingLevel, Content = { new Run(text) } };
		}

		public static Heading CreatePgBrkHeading(string text, int headingLevel)
		{
			var heading = CreateHeading(text, headingLevel);
			// The page break goes first, so it comes before the heading text.
			heading.Content.Insert(0, new PageBreak());
			return heading;
		}

		public static Paragraph CreatePageBreak()
		{
			return new Paragraph { Content = { new PageBreak() } };
		}

		public static Image CreateImage(Size size, string path)
		{
			// Casting to int truncates toward zero, so 10.9 becomes 10. ImageData holds the file
			// path.
			return new Image { Width = (int)size.Width, Height = (int)size.Height, Source = ImageSource.File, ImageData = path };
		}

		public static SpecTable CreateTable()
		{
			return new SpecTable();
		}

		public static TableRow CreateRow(IEnumerable<object> values)
		{
			var row = new TableRow();
			foreach (var value in values)
			{
				// A sequence of blocks becomes one cell holding all of those blocks.
				if (value is IEnumerable<BlockElement> blocks)
				{
					var cell = new SpecTableCell();
					cell.Content.AddRange(blocks);
					row.AddCells(new[] { cell });
				}
				else
				{
					// A null value gives a cell whose run text is null. A value that is not a
					// string and not a block sequence throws InvalidCastException.
					row.AddCells(new[] { CreateCell((string)value) });
				}
			}
			return row;
		}

		public static SpecTableCell CreateCell(string text)
		{
			var cell = new SpecTableCell();
			cell.Content.Add(new Paragraph { Content = { new Run(text) } });
			return cell;
		}

		public static Paragraph CreateIndentedListParagraph(string text, int depth)
		{
			var paragraph = new Paragraph();
			// Adds one Tab per depth level; a depth of zero or below adds none.
			for (var i = 0; i < depth; i++)
				paragraph.AddInlineElement(new Tab());
			paragraph.AddInlineElement(new Run(text));
			return paragraph;
		}

		/// <summary>
		/// Inserts the element at the start of the first Paragraph or Heading in the section and
		/// skips any other block types. If the section has neither, it appends a new paragraph that
		/// holds only the element.
		/// </summary>
		public static void insertIntoFirstParInSec(Section section, InlineElement element)
		{
			foreach (var block in section.Blocks)
			{
				// Takes the Content of a Paragraph or a Heading; for any other block type it is
				// null.
				var content = (block as Paragraph)?.Content ?? (block as Heading)?.Content;
				if (content != null)
				{
					content.Insert(0, element);
					return;
				}
			}
			section.AddBlockElement(new Paragraph { Content = { element } });
		}
	}
}
