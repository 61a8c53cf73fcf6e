using System;

namespace Quaratia.Platform.Drawing
{
	public interface IImage : IDisposable
	{
		void SaveToFile(string path, AxImageFormat format);
	}
}
