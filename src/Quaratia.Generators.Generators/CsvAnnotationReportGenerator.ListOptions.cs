/*
 * Builds the list-options cell for the annotation report: a list object's options joined by
 * newlines, selected ones suffixed; any other object gives an empty string.
 */
using Quaratia.DocumentModel.Objects;
using Quaratia.International;

namespace Quaratia.Generators.Generators
{
	public partial class CsvAnnotationReportGenerator
	{
		private static string GetListOptionsDescription(DiagramObject obj)
		{
			var itemList = "";
			if (obj is ListObject listObject)
			{
				for (var i = 0; i < listObject.Options.Count; i++)
					itemList += (itemList.Length > 0 ? "\n" : "") + listObject.Options[i] + (listObject.SelectedIndices.Contains(i) ? Local.GetString(" (selected)") : "");
			}
			return itemList;
		}
	}
}
