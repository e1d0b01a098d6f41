/*
 * Wraps a Direct3D 9 index buffer built once from an int array. It records the index count and the
 * smallest and largest vertex index, so draw calls can state the vertex range used. SetCurrent
 * binds it on the device, and Dispose frees it, which allows a later rebuild.
 */
using System;
using SharpDX.Direct3D9;
using SharpDX.DXGI;

namespace Jalvador.Lib3D.Render
{
    class RenderIndexBuffer9 : IRenderIndexBuffer
    {
        IndexBuffer _indexBuffer;
        RenderDevice9 _device;
        public int IndexCount { get; private set; }
        public int MinVertexIndex { get; private set; }
        public int MaxVertexIndex { get; private set; }
        public int RangeLength { get; private set; }

        public RenderIndexBuffer9(RenderDevice9 device)
        {
            this._device = device;
        }

        /// <summary>
        /// Does nothing once built. For indices {4, 2, 7}, Min is 2, Max is 7 and RangeLength is 6.
        /// An empty array leaves min above max, so both become 0 and RangeLength is 1.
        /// </summary>
        public void Build(int[] vertexIndex)
        {
            if (!IsBuilt)
            {
                int min = int.MaxValue;
                int max = int.MinValue;
                for (int i = 0; i < vertexIndex.Length; ++i)
                {
                    var vi = vertexIndex[i];
                    if (min > vi) min = vi;
                    if (max < vi) max = vi;
                }

                if (min > max)
                    min = max = 0; // empty

                MinVertexIndex = min;
                MaxVertexIndex = max;
                IndexCount = vertexIndex.Length;
                _indexBuffer = _device.CreateIndexBuffer(vertexIndex);

                RangeLength = max - min + 1;
            }
        }

        public void SetCurrent()
        {
            _device.Indices = _indexBuffer;
        }

        #region IResourceObject Members

        public bool IsBuilt
        {
            get { return _indexBuffer != null; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (_indexBuffer != null)
            {
                _indexBuffer.Dispose();
                _indexBuffer = null;
            }
        }

        #endregion
    }
}
