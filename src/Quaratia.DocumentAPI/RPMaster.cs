/*
 * Master package whose info also exposes its mode, read live.
 */
namespace Quaratia.DocumentAPI
{
	public class RPMaster : RPDiagramPackage
	{
		public RPMaster(string packageName) : base(packageName)
		{
		}

		public RPMasterMode Mode { get; set; }
		public override RPPackageInfo PackageInfo => new RPMasterPackageInfo(this);
	}
}
