namespace Quaratia.DocumentModel.SpecGen
{
	public enum AnnotationTableSpecialField
	{
		None,
		Label,
		Footnotes,
		Interactions,
		ToolTip,
		Text,
		ListOptions,
		LocationAndSize,
	}
}
