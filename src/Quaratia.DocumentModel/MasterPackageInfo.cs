/*
 * Package info for masters: adds a mode and reports a master type name.
 */
namespace Quaratia.DocumentModel
{
	public class MasterPackageInfo : PackageInfo
	{
		public MasterMode Mode { get; set; }
		public override string PackageTypeName => "Quaratia:Master";
	}
}
