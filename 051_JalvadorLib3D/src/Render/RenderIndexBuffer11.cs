using System;

using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace Jalvador.Lib3D.Render {
    /// <summary>
    /// RenderDevice/platform-specific implementation of IRenderIndexBuffer.
    /// </summary>
    internal class RenderIndexBuffer11 : IRenderIndexBuffer, IDeviceResource {
        private SharpDX.Direct3D11.Buffer _indexBuffer;
        private RenderDevice11 _device;

        /// <summary>
        /// The minimum and maximum vertex indexes that can be drawn using these indexes. This info is necessary for SharpDX Draw functions.
        /// </summary>
        public int MinVertexIndex { get; private set; }
        public int MaxVertexIndex { get; private set; }

        /// <summary>
        /// The range covered by the number of vertexes referenced by these indexes.
        /// </summary>
        public int RangeLength { get; private set; }
        
        /// <summary>
        /// Keeps the device only to create and bind the buffer; the buffer itself is made on the
        /// first Build call.
        /// </summary>
        public RenderIndexBuffer11(RenderDevice11 device) {
            _device = device;
        }

        /// <summary>
        /// Compiles a list of vertex indexes into an indexed buffer for drawing with the current shader.
        /// </summary>
        /// <param name="vertexIndex">The vertex index list to use.</param>
        public void Build(int[] vertexIndex) {
            // Build runs once per object; later calls keep the first buffer and range, even if
            // given different indexes.
            if (!IsBuilt) {
                // Compute min and max vertex indexes and minimum and maximum ranges.
                int minVertexIndex = int.MaxValue;
                // The starting values are the opposite extremes, so any real index replaces both
                // on the first pass.
                int maxVertexIndex = int.MinValue;

                // Compute the min and max vertex indexes/ranges.
                for (int i = 0; i < vertexIndex.Length; i++) {
                    int index = vertexIndex[i];
                    if (minVertexIndex > index)
                        minVertexIndex = index;
                    if (maxVertexIndex < index)
                        maxVertexIndex = index;
                }

                // No indexes were given, so the range starts and ends at zero.
                if (minVertexIndex > maxVertexIndex)
                    minVertexIndex = maxVertexIndex = 0;

                MinVertexIndex = minVertexIndex;
                MaxVertexIndex = maxVertexIndex;

                // Create the actual index list with the useful formatting data.
                _indexBuffer = _device.CreateIndexBuffer(vertexIndex);
                
                // The range counts both ends, so indexes {4, 9, 6} give MinVertexIndex 4,
                // MaxVertexIndex 9 and RangeLength 6. With no indexes it is 1, covering vertex 0.
                RangeLength = maxVertexIndex - minVertexIndex + 1;
            }
        }

        /// <summary>
        /// Sets this index buffer as the current one in the graphics pipeline.
        /// </summary>
        public void SetCurrent() {
            _device.SetIndexBuffer(_indexBuffer);
        }

        public bool IsBuilt {
            get { return _indexBuffer != null; }
        }

        /// <summary>
        /// Releases the index data in the buffer.
        /// </summary>
        public void Dispose() {
            if (_indexBuffer != null) {
                _indexBuffer.Dispose();
                // Clearing the field makes IsBuilt false again, so a later Build creates a new
                // buffer and a second Dispose does nothing.
                _indexBuffer = null;
            }
        }
    }
}
