/*
 * Page is a PageFragment with nothing added; its constructor passes the info through.
 */
namespace Quaratia.DocumentModel
{
	public class Page : PageFragment
	{
		public Page(PackageInfo info) : base(info)
		{
		}
	}
}
