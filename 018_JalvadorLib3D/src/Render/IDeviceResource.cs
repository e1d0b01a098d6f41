/*
 * Disposable device resources that report whether they have been built yet.
 */
using System;

namespace Jalvador.Lib3D.Render
{
	public interface IDeviceResource : IDisposable
	{
		bool IsBuilt { get; }
	}
}
