/*
 * A formatted document: an ordered list of sections, starting empty.
 */
using System.Collections.Generic;

namespace Quaratia.Generators.FormattedDocument
{
	public class Document
	{
		public List<Section> Sections { get; set; } = new List<Section>();
	}
}
