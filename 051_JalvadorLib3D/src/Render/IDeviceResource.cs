/*
 * Disposable device resource that reports whether it has been built.
 */
using System;

namespace Jalvador.Lib3D.Render
{
    public interface IDeviceResource : IDisposable
    {
        bool IsBuilt { get; }
    }
}
