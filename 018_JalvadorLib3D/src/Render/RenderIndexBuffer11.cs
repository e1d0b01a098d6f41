/*
 * Wraps a Direct3D 11 index buffer. Build scans the indices once for their smallest and largest
 * values, stores the count and asks the device to create the buffer. SetCurrent binds that buffer
 * and needs Build to have run first. Dispose releases the buffer, which lets Build run again.
 */
using System.Diagnostics.Contracts;

namespace Jalvador.Lib3D.Render
{
    internal class RenderIndexBuffer11 : IRenderIndexBuffer
    {
        private global::SharpDX.Direct3D11.Buffer _indexBuffer;
        private RenderDevice11 _device;

        ///<inheritdoc/>
        public int IndexCount { get; private set; }

        ///<inheritdoc/>
        public int MinVertexIndex { get; private set; }

        ///<inheritdoc/>
        public int MaxVertexIndex { get; private set; }

        ///<inheritdoc/>
        public int RangeLength { get; private set; }

        public RenderIndexBuffer11(RenderDevice11 device)
        {
            Contract.Requires(device != null);
            _device = device;
        }

        public void Build(int[] vertexIndex)
        {
            // Later calls do nothing while a buffer exists, so the first index array wins until
            // Dispose.
            if (!IsBuilt)
            {
                int from = int.MaxValue;
                int to = int.MinValue;

                for (int i = 0; i < vertexIndex.Length; i++)
                {
                    int vertex_index = vertexIndex[i];

                    if (from > vertex_index) from = vertex_index;
                    if (to < vertex_index) to = vertex_index;
                }
                // An empty array leaves from at int.MaxValue and to at int.MinValue; resetting
                // both to 0 gives RangeLength 1.
                if(from > to) from = to = 0;

                // Example: indices {4, 7, 5} give MinVertexIndex 4, MaxVertexIndex 7 and
                // RangeLength 4.
                MinVertexIndex = from;
                MaxVertexIndex = to;

                IndexCount = vertexIndex.Length;

                _indexBuffer = _device.CreateIndexBuffer(vertexIndex);

                // Calculate number of vertices required for any subset render usage.
                RangeLength = to - from + 1;
            }
        }

        /// <summary>
        /// Use this buffer with direct device.
        /// </summary>
        public void SetCurrent()
        {
            Contract.Requires(IsBuilt, "Index buffer must first be built.");
            _device.SetIndexBuffer(_indexBuffer);
        }

        ///<inheritdoc/>
        public bool IsBuilt 
        {
            get
            {
                return null != _indexBuffer;
            }
        }

        ///<inheritdoc/>
        public void Dispose()
        {
            if (null != _indexBuffer)
            {
                _indexBuffer.Dispose();
                // Clearing the field makes IsBuilt false and makes a second Dispose do nothing.
                _indexBuffer = null;
            }
        }
    }
}
