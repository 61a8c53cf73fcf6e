/*
 * Translates annotation column display names into special-field values. The dictionary uses its
 * default comparer, so lookup is exact and case-sensitive; any other name, such as Description or
 * ToolTip, yields None.
 */
using System.Collections.Generic;
using Quaratia.DocumentModel.SpecGen;

namespace Quaratia.DocumentModel.Generators
{
	public static class SpecGenConstant
	{
		private static readonly Dictionary<string, AnnotationTableSpecialField> FIELDS = new Dictionary<string, AnnotationTableSpecialField>
		{
			{ "Object Id", AnnotationTableSpecialField.FieldObjectID },
			{ "Page/Component Id", AnnotationTableSpecialField.FieldPackageID },
			{ "Page/Component name", AnnotationTableSpecialField.FieldPackageName },
			{ "Annotation number", AnnotationTableSpecialField.FieldAnnotationNumber },
			{ "Footnote number", AnnotationTableSpecialField.FieldNumber },
			{ "Name", AnnotationTableSpecialField.FieldName },
			{ "Interactions", AnnotationTableSpecialField.FieldInteraction },
			{ "Label", AnnotationTableSpecialField.FieldLabel },
			{ "Tooltip", AnnotationTableSpecialField.FieldToolTip },
			{ "List options", AnnotationTableSpecialField.FieldListOption },
			{ "Location and size", AnnotationTableSpecialField.FieldLocationAndSize },
		};

		/// <summary>
		/// For example, Tooltip gives FieldToolTip and Footnote number gives FieldNumber; Footnote
		/// alone gives None.
		/// </summary>
		public static AnnotationTableSpecialField GetEnumFromFriendlyName(string name)
		{
			return FIELDS.TryGetValue(name, out var field) ? field : AnnotationTableSpecialField.None;
		}
	}
}
