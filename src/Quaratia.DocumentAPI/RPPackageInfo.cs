/*
 * Live view of a package's name, handle and used masters, recomputed on every read.
 */
using System.Collections.Generic;
using Quaratia.DocumentAPI.Utils;
using Quaratia.DocumentAPI.Widgets;
using System.Linq;
using Quaratia.Linq.Collections;

namespace Quaratia.DocumentAPI
{
	public class RPPackageInfo
	{
		private readonly RPDiagramPackage _Package;

		public RPPackageInfo(RPDiagramPackage package)
		{
			_Package = package;
		}

		public string PackageName => _Package.PackageName;
		public RPPackageHandle PackageHandle => _Package.PackageHandle;

		/// <summary>
		/// Flattens children, panel states and repeater contents but not master contents, so a
		/// master nested inside another master is not counted; instances without a master are
		/// skipped.
		/// </summary>
		public IEnumerable<RPPackageHandle> UsedMasters =>
			new AxSet<RPPackageHandle>(_Package.Diagram.Widgets.FlattenWidgets(true, true, true, false, false, new AxSet<RPPackageHandle>())
				.OfType<RPMasterInstance>().Where(instance => instance.Master != null).Select(instance => instance.Master.PackageHandle));
	}
}
