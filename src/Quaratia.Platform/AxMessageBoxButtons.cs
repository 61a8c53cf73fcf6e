/*
 * Enumerates message box buttons and icons, each with one value.
 */
namespace Quaratia.Platform
{
	public enum AxMessageBoxButtons
	{
		OK,
	}

	public enum AxMessageBoxIcon
	{
		Error,
	}
}
