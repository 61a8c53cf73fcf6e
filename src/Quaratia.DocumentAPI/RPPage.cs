/*
 * Page package; its info is a plain RPPackageInfo.
 */
namespace Quaratia.DocumentAPI
{
	public class RPPage : RPDiagramPackage
	{
		public RPPage(string packageName) : base(packageName)
		{
		}

		public override RPPackageInfo PackageInfo => new RPPackageInfo(this);
	}
}
