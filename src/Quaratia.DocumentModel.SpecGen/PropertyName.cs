/*
 * Wraps one name string. GeneratorSpecOptions uses it to tag its default Notes entry.
 */
namespace Quaratia.DocumentModel.SpecGen
{
	public class PropertyName
	{
		public string Name { get; set; }
	}
}
