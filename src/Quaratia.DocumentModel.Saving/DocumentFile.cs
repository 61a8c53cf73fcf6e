/*
 * Holds one PersistableDocument, which PackageEnumerable reads to load packages by id.
 */
namespace Quaratia.DocumentModel.Saving
{
	public class DocumentFile
	{
		public PersistableDocument Document { get; set; }
	}
}
