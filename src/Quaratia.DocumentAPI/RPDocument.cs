/*
 * Holds the packages and the two navigation trees. Lookups scan Packages by handle value. The
 * containment queries test each package's UsedMasters, which counts master instances placed in
 * that package but not those reached through another master.
 */
using System.Collections.Generic;
using System.Linq;

namespace Quaratia.DocumentAPI
{
	public class RPDocument
	{
		public RPTreeMap Sitemap { get; } = new RPTreeMap();
		public RPTreeMap Mastermap { get; } = new RPTreeMap();
		public List<RPDiagramPackage> Packages { get; } = new List<RPDiagramPackage>();

		public object LoadPackage(RPPackageHandle handle)
		{
			return Packages.FirstOrDefault(package => package.PackageHandle == handle);
		}

		/// <summary>
		/// When the handle is not in Packages, LoadPackage returns null and this throws
		/// NullReferenceException.
		/// </summary>
		public RPPackageInfo GetPackageInfo(RPPackageHandle handle)
		{
			return ((RPDiagramPackage)LoadPackage(handle)).PackageInfo;
		}

		public IEnumerable<string> PageNamesContainingMaster(RPPackageHandle master)
		{
			return NamesContainingMaster<RPPage>(master);
		}

		public IEnumerable<string> MasterNamesContainingMaster(RPPackageHandle master)
		{
			return NamesContainingMaster<RPMaster>(master);
		}

		private IEnumerable<string> NamesContainingMaster<T>(RPPackageHandle master) where T : RPDiagramPackage
		{
			return Packages.OfType<T>().Where(package => package.PackageInfo.UsedMasters.Contains(master)).Select(package => package.PackageName);
		}
	}
}
