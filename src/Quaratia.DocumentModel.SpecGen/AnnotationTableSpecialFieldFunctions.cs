/*
 * Maps special annotation-table fields to display names and back, using one fixed dictionary for
 * both directions. Only seven fields have names: None and every Field-prefixed member are absent.
 */
using System.Collections.Generic;

namespace Quaratia.DocumentModel.SpecGen
{
	public static class AnnotationTableSpecialFieldFunctions
	{
		private static readonly Dictionary<AnnotationTableSpecialField, string> FRIENDLY_NAMES = new Dictionary<AnnotationTableSpecialField, string>
		{
			{ AnnotationTableSpecialField.Label, "Label" },
			{ AnnotationTableSpecialField.Footnotes, "Footnote" },
			{ AnnotationTableSpecialField.Interactions, "Interactions" },
			{ AnnotationTableSpecialField.ToolTip, "Tooltip" },
			{ AnnotationTableSpecialField.Text, "Text" },
			{ AnnotationTableSpecialField.ListOptions, "List Options" },
			{ AnnotationTableSpecialField.LocationAndSize, "Location and Size" },
		};

		/// <summary>
		/// Throws KeyNotFoundException for any field not in the dictionary, such as None or
		/// FieldLabel.
		/// </summary>
		public static string GetFriendlyName(AnnotationTableSpecialField field)
		{
			return FRIENDLY_NAMES[field];
		}

		/// <summary>
		/// Scans the dictionary linearly with an exact, case-sensitive match. An unmatched name
		/// gives None; for example "Footnotes" returns None, because the stored name is "Footnote".
		/// </summary>
		public static AnnotationTableSpecialField GetEnumFromFriendlyName(string name)
		{
			foreach (var pair in FRIENDLY_NAMES)
			{
				if (pair.Value == name)
					return pair.Key;
			}
			return AnnotationTableSpecialField.None;
		}
	}
}
