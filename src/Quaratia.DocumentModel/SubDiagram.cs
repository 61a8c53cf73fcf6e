/*
 * A diagram with no direct owner; RootOwner is found through ParentDiagram instead.
 */
namespace Quaratia.DocumentModel
{
	public abstract class SubDiagram : Diagram
	{
		protected SubDiagram() : base(null)
		{
		}

		public abstract Diagram ParentDiagram { get; }
		public override PackageObject RootOwner => ParentDiagram.RootOwner;
	}
}
