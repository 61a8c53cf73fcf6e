/*
 * Common base of pages and masters: each one gets a fresh handle Guid, its own diagram named after
 * it, a notes annotation and an optional interaction. Adaptive views live in AdaptiveViews, and a
 * private default view is always listed first. UpdateForAdaptiveView sets CurrentView, which
 * RPWidget.Rectangle consults, and Dispose clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quaratia.DocumentAPI
{
	public abstract class RPDiagramPackage : IDisposable
	{
		/// <summary>
		/// The default view starts with no overrides, so selecting it yields each widget's stored
		/// rectangle.
		/// </summary>
		private readonly RPAdaptiveView _DefaultView = new RPAdaptiveView { Default = true, DefaultName = "Base" };

		protected RPDiagramPackage(string packageName)
		{
			PackageName = packageName;
			PackageHandle = new RPPackageHandle(Guid.NewGuid());
			Diagram = new RPDiagram(this, packageName);
		}

		public string PackageName { get; set; }
		public RPPackageHandle PackageHandle { get; }
		public RPPackageHandle ObjectHandle => PackageHandle;
		public RPDiagram Diagram { get; }
		/// <summary>
		/// Both derived classes build a new info object on every access.
		/// </summary>
		public abstract RPPackageInfo PackageInfo { get; }
		public RPAnnotation NotesAnnotation { get; } = new RPAnnotation();
		public RPInteraction Interaction { get; set; }
		public bool HasInteraction => Interaction != null;
		public List<RPAdaptiveView> AdaptiveViews { get; } = new List<RPAdaptiveView>();
		public RPAdaptiveView CurrentView { get; private set; }

		public IEnumerable<RPAdaptiveView> AdaptiveViewsWithDefault()
		{
			yield return _DefaultView;
			foreach (var view in AdaptiveViews)
				yield return view;
		}

		public IEnumerable<Guid> AdaptiveViewIdsWithDefault()
		{
			return AdaptiveViewsWithDefault().Select(view => view.Id);
		}

		public RPAdaptiveView AdaptiveViewSetDefault()
		{
			return _DefaultView;
		}

		public bool IsViewAffectedFromParent(RPAdaptiveView view)
		{
			return Diagram.IsViewAffectedFromParent(view);
		}

		/// <summary>
		/// The view stays current until it is replaced or Dispose runs, and until then it changes
		/// every widget's Rectangle in this package.
		/// </summary>
		public void UpdateForAdaptiveView(RPAdaptiveView view)
		{
			CurrentView = view;
		}

		public void Dispose()
		{
			CurrentView = null;
		}
	}
}
