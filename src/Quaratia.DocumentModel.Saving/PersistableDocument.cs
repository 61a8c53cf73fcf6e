/*
 * Stores package metadata and package objects keyed by package id, next to page and master trees
 * whose ids it flattens in depth-first order. Info is always recorded, but the package object is
 * optional. So GetPackageInfo throws KeyNotFoundException for an unknown id, while LoadPackage
 * returns null for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quaratia.DocumentModel.Saving
{
	public class PersistableDocument
	{
		private readonly Dictionary<Guid, PackageInfo> _Infos = new Dictionary<Guid, PackageInfo>();
		private readonly Dictionary<Guid, PackageObject> _Packages = new Dictionary<Guid, PackageObject>();

		public List<DocumentTreeNode> PageTree { get; } = new List<DocumentTreeNode>();
		public List<DocumentTreeNode> MasterTree { get; } = new List<DocumentTreeNode>();
		/// <summary>
		/// Each read walks the tree again and returns a new array.
		/// </summary>
		public Guid[] DepthFirstPagePackageIdList => DepthFirst(PageTree).ToArray();
		public Guid[] DepthFirstMasterPackageIdList => DepthFirst(MasterTree).ToArray();

		public void AddPackage(PackageInfo info, PackageObject package)
		{
			_Infos[info.PackageId] = info;
			if (package != null)
				_Packages[info.PackageId] = package;
		}

		public PackageInfo GetPackageInfo(Guid packageId)
		{
			return _Infos[packageId];
		}

		public PackageObject LoadPackage(Guid packageId)
		{
			return _Packages.TryGetValue(packageId, out var package) ? package : null;
		}

		/// <summary>
		/// Pre-order walk: a node's id comes before its children's ids. A node with an empty id is
		/// skipped, but its children are still visited. Example: roots A(B, C) and D yield A, B, C,
		/// D.
		/// </summary>
		private static IEnumerable<Guid> DepthFirst(IEnumerable<DocumentTreeNode> nodes)
		{
			foreach (var node in nodes)
			{
				if (node.PackageId != Guid.Empty)
					yield return node.PackageId;
				foreach (var id in DepthFirst(node.ChildNodes))
					yield return id;
			}
		}
	}
}
