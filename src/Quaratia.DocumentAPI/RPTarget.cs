/*
 * A link target: its kind and the handle of the target page.
 */
namespace Quaratia.DocumentAPI
{
	public class RPTarget
	{
		public RPTargetType TargetType { get; set; }
		public RPPackageHandle TargetPageHandle { get; set; }
	}
}
