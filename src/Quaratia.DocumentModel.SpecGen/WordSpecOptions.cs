/*
 * Names the paragraph and table styles used by generated documents, and holds one flag that lets
 * table rows break. Each style name has a fixed default. The body style defaults to "Normal"; the
 * others default to names that share one prefix.
 */
namespace Quaratia.DocumentModel.SpecGen
{
	public class WordSpecOptions
	{
		public string StyleHeading1 { get; set; } = "Quaratia Heading 1";
		public string StyleHeading2 { get; set; } = "Quaratia Heading 2";
		public string StyleHeading3 { get; set; } = "Quaratia Heading 3";
		public string StyleHeading4 { get; set; } = "Quaratia Heading 4";
		public string StyleHeadingBasic { get; set; } = "Quaratia Heading Basic";
		public string StyleTableHeaderText { get; set; } = "Quaratia Table Header Text";
		public string StyleTableNormalText { get; set; } = "Quaratia Table Normal Text";
		public string StyleTable { get; set; } = "Quaratia Table";
		public string StyleNormal { get; set; } = "Normal";
		public string StyleImageParagraph { get; set; } = "Quaratia Image Paragraph";
		public string StyleHiddenParagraph { get; set; } = "Quaratia Hidden Paragraph";
		public bool AllowRowsToBreak { get; set; }
	}
}
