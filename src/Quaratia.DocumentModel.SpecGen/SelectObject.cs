/*
 * Pairs a text value with a selected flag, for annotation table columns.
 */
namespace Quaratia.DocumentModel.SpecGen
{
	public class SelectObject
	{
		public string TextValue { get; set; }
		public bool Selected { get; set; }
	}
}
