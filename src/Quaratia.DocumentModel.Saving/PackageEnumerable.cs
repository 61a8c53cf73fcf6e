/*
 * Lazily pairs each given package id with the package that the file's document loads for it.
 * Nothing is loaded until enumeration starts, and each new enumeration calls LoadPackage again.
 * Document must be set by then. An id with no stored package still yields an entry, whose Package
 * is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quaratia.DocumentModel.Saving
{
	public class PackageEnumerable : IEnumerable<PackageEnumerable.Entry>
	{
		private readonly DocumentFile _File;
		private readonly IEnumerable<Guid> _PackageIds;

		public PackageEnumerable(DocumentFile file, IEnumerable<Guid> packageIds)
		{
			_File = file;
			_PackageIds = packageIds;
		}

		public IEnumerator<Entry> GetEnumerator()
		{
			foreach (var id in _PackageIds)
				yield return new Entry { PackageId = id, Package = _File.Document.LoadPackage(id) };
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public class Entry
		{
			public Guid PackageId { get; set; }
			public PackageObject Package { get; set; }
		}
	}
}
