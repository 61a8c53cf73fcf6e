/*
 * Base for loaded packages. It copies name and id from its PackageInfo once, at construction, so
 * later changes to the info are not seen. ToString returns the name.
 */
using System;

namespace Quaratia.DocumentModel
{
	public class PackageObject
	{
		public PackageObject(PackageInfo info)
		{
			Name = info.PackageName;
			PackageId = info.PackageId;
		}

		public string Name { get; }
		public Guid PackageId { get; }

		public override string ToString()
		{
			return Name;
		}
	}
}
