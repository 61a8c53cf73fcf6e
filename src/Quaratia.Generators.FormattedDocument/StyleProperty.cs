/*
 * Keys for text, paragraph, image, table cell and table formatting settings, plus
 * TableBorderStyle, which chooses a single border or none.
 */
namespace Quaratia.Generators.FormattedDocument
{
	public enum StyleProperty
	{
		TextBold,
		TextItalic,
		TextUnderline,
		TextFontFamily,
		TextFontSize,
		TextFontColor,

		ParagraphAlignment,

		ParagraphOnOnePage,

		ImageBorder,

		TableCellLeftBorderWidth,
		TableCellRightBorderWidth,
		TableCellTopBorderWidth,
		TableCellBottomBorderWidth,
		TableCellBorderColor,
		TableCellFillColor,
		TableCellHorizontalSpan,

		TableType,
		TableBorderStyle,
	}

	public enum TableBorderStyle
	{
		Single,
		None,
	}
}
