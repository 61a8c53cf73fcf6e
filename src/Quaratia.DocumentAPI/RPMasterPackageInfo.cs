/*
 * Package info for masters, which adds the master's current mode.
 */
namespace Quaratia.DocumentAPI
{
	public class RPMasterPackageInfo : RPPackageInfo
	{
		private readonly RPMaster _Master;

		public RPMasterPackageInfo(RPMaster master) : base(master)
		{
			_Master = master;
		}

		public RPMasterMode Mode => _Master.Mode;
	}
}
