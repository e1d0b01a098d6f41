/*
 * Disposable vertex input layout that can be bound as current.
 */
using System;

namespace Jalvador.Lib3D.Render
{
    public interface IRenderVertexLayout : IDisposable
    {
        void SetCurrent();
    }
}
