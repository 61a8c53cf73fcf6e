/*
 * Pairs a package id with child nodes, forming trees that PersistableDocument walks depth-first.
 */
using System;
using System.Collections.Generic;

namespace Quaratia.DocumentModel.Saving
{
	public class DocumentTreeNode
	{
		public Guid PackageId { get; set; }
		public List<DocumentTreeNode> ChildNodes { get; } = new List<DocumentTreeNode>();
	}
}
