/*
 * Describes one package by id, name and type name. Each instance gets a fresh random id unless it
 * is reassigned. GetLoadedPackageIds yields the package's own id first and then the referenced
 * ids, each part only when its flag is set.
 */
using System;
using System.Collections.Generic;

namespace Quaratia.DocumentModel
{
	public class PackageInfo
	{
		public Guid PackageId { get; set; } = Guid.NewGuid();
		public string PackageName { get; set; }
		public virtual string PackageTypeName => "Quaratia:Page";
		public List<Guid> ReferencedPackageIds { get; } = new List<Guid>();

		public IEnumerable<Guid> GetLoadedPackageIds(bool includeReferenced, bool includeSelf)
		{
			if (includeSelf)
				yield return PackageId;
			if (includeReferenced)
			{
				foreach (var id in ReferencedPackageIds)
					yield return id;
			}
		}
	}
}
