/*
 * A package that owns one diagram, one page-level annotation and one interaction map, each created
 * with the fragment. The diagram is built with this fragment as its owner, so RootOwner on the
 * diagram leads back here.
 */
using System;
using Quaratia.DocumentModel.Objects;

namespace Quaratia.DocumentModel
{
	public class PageFragment : PackageObject, IDisposable
	{
		public PageFragment(PackageInfo info) : base(info)
		{
			Diagram = new Diagram(this);
		}

		public Diagram Diagram { get; }
		public DiagramObjectCollection DiagramObjects => Diagram.DiagramObjects;
		public Annotation Annotation { get; } = new Annotation();
		public IxTreeMap IxMap { get; } = new IxTreeMap();

		public void DisposeDependentPackages()
		{
		}

		public void Dispose()
		{
		}
	}
}
