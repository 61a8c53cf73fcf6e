/*
 * Holds the source document; ParentDocument returns that same document.
 */
using Quaratia.DocumentModel.Saving;

namespace Quaratia.DocumentModel.Generators
{
	public class GeneratorConfiguration
	{
		public PersistableDocument CurrentDocument { get; set; }
		public PersistableDocument ParentDocument => CurrentDocument;
	}
}
