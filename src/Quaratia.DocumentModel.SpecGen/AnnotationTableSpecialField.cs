/*
 * Names the special column kinds of an annotation table. None is the first member, so it is the
 * default value and the fallback of GetEnumFromFriendlyName.
 */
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
		FieldObjectID,
		FieldPackageID,
		FieldPackageName,
		FieldAnnotationNumber,
		FieldNumber,
		FieldName,
		FieldInteraction,
		FieldLabel,
		FieldToolTip,
		FieldListOption,
		FieldLocationAndSize,
	}
}
