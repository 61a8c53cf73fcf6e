/*
 * An interaction stored as a single description text.
 */
namespace Quaratia.DocumentAPI
{
	public class RPInteraction
	{
		public string InteractionDescription { get; set; }
	}
}
