using System;
using System.IO;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using MapFlags = SharpDX.Direct3D11.MapFlags;
using System.Runtime.InteropServices;

namespace Jalvador.Lib3D.Render {
    /// <summary>
    /// RenderDevice/platform-specific implementation of IRenderVertexBuffer.
    /// </summary>
    internal class RenderVertexBuffer11 : IRenderVertexBuffer {
        private RenderDevice11 _device;
        /// <summary>
        /// Only one layout is held, which describes stream 0 of this buffer.
        /// </summary>
        private IRenderVertexLayout _layout; // just for 1 stream only.
        private SharpDX.Direct3D11.Buffer _vertexBuffer;
        private VertexBufferBinding _vertexBufferBinding;
        private int _vertexCount;

        /// <summary>
        /// The number of vertexes that this buffer has.
        /// </summary>
        public int VertexCount {
            get { return _vertexCount; }
        }

        /// <summary>
        /// The number of bytes per vertex.
        /// </summary>
        public int VertexStride {
            get { return _vertexBufferBinding.Stride; }
        }

        public RenderVertexBuffer11(RenderDevice11 device) {
            _device = device;
        }

        /// <summary>
        /// Loads a vertex buffer in the specified format.
        /// </summary>
        /// <param name="vertexFormat">The FaceList standard format to use for this vertex buffer.</param>
        /// <param name="dataBuffer">The vertex data in buffer to import.</param>
        /// <param name="vertexCount">The number of total array elements in the vertex data batch.</param>
        public void Build(FaceList.Format vertexFormat, float[] dataBuffer, int vertexCount, bool withLayout, string shaderNormal, string shaderHitTest) {
            if (IsBuilt)
                return;

            // The byte size comes from the format, not from dataBuffer.Length. For example, 100
            // vertexes at 32 bytes each give 3200 bytes, and the array must hold at least that
            // many bytes of floats.
            int size = vertexCount * vertexFormat.GetBytesPerVertex();

            _vertexBuffer = _device.CreateVertexBuffer<float>(dataBuffer, size);
            // The binding stride must match the per-vertex size used to size the buffer, or
            // vertexes would be read at the wrong offsets.
            _vertexBufferBinding = new VertexBufferBinding(_vertexBuffer, vertexFormat.GetBytesPerVertex(), 0);
            _vertexCount = vertexCount;

            if (withLayout) {
                _layout = _device.GetOrCreateVertexLayout(vertexFormat, shaderNormal, shaderHitTest);
            }
        }

        /// <summary>
        /// Loads a pre-built vertex struct and copies it onto the local graphics device.s
        /// </summary>
        /// <typeparam name="T">The building vertex structure to use.</typeparam>
        /// <param name="vertices">The managed buffer list to use as data.</param>
        public void Build<T>(T[] vertices, bool withLayout, string shaderNormal, string shaderHitTest) where T : struct {
            if (IsBuilt)
                return;

            // The stride is the marshalled size of T, so T's layout must match the byte layout the
            // shader input expects.
            int size = Marshal.SizeOf(typeof(T));

            _vertexCount = vertices.Length;
            _vertexBuffer = _device.CreateVertexBuffer<T>(vertices);
            _vertexBufferBinding = new VertexBufferBinding(_vertexBuffer, size, 0);

            if (withLayout) {
                _layout = _device.GetOrCreateVertexLayout<T>(shaderNormal, shaderHitTest);
            }
        }

        /// <summary>
        /// Same as Build() but creates it as dynamic so the cpu can update it.
        /// </summary>
        public void BuildDynamic<T>(int vertexCount, bool withLayout, string shaderNormal, string shaderHitTest) where T : struct {
            // Unlike Build, BuildDynamic replaces an existing buffer, so it can be called again to
            // resize.
            if (IsBuilt) {
                Dispose();
            }

            _vertexCount = vertexCount;

            int size = Marshal.SizeOf(typeof(T));

            // The dynamic buffer starts empty and must be filled through SetData before it is
            // drawn.
            _vertexBuffer = _device.CreateVertexBuffer(new BufferDescription() {
                SizeInBytes = vertexCount * size,
                StructureByteStride = size,
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.Write,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Dynamic,
            });
            _vertexBufferBinding = new VertexBufferBinding(_vertexBuffer, size, 0);

            if (withLayout) {
                _layout = _device.GetOrCreateVertexLayout<T>(shaderNormal, shaderHitTest);
            }
        }

        /// <summary>
        /// Directly replaces a region of vertex data by writing.
        /// </summary>
        public void SetData<T>(T[] vertices, int offset, int count) where T : struct {
            int size = Marshal.SizeOf(typeof(T));
            DataStream stream;
            
            // We obtain a data stream which we can write directly to.
            // A full rewrite may discard the old contents; a partial one must keep the rest.
            MapMode mode = (offset == 0 && count >= _vertexCount) ? MapMode.WriteDiscard : MapMode.WriteNoOverwrite;
            _device.MapSubresource(_vertexBuffer, 0, mode, MapFlags.None, out stream);
            // offset selects both the byte position in the buffer and the start element in
            // vertices, so the source array is laid out the same way as the buffer.
            stream.Seek(size * offset, SeekOrigin.Begin);
            stream.WriteRange(vertices, offset, count);
            _device.UnmapSubresource(_vertexBuffer, 0);
        }
        
        /// <summary>
        /// Releases the vertex data in buffer and layout in shader.
        /// </summary>
        public void Dispose() {
            if (_layout != null) {
                // The layout is shared through the device's resource list, so it is released there
                // instead of being disposed directly.
                _device.Resources.ReleaseResourceObject(_layout);
                _layout = null;
            }
            Utilities.Dispose(ref _vertexBuffer);
            // _vertexBufferBinding is not reset, so VertexStride still reports the old stride
            // after Dispose.
            _vertexCount = 0;
        }

        /// <summary>
        /// Sets this vertex buffer as the current one in the graphics pipeline.
        /// </summary>
        public void SetCurrent(int slot) {
            // The layout and its shader are bound before the buffer, and a buffer built without a
            // layout uses whatever layout is already bound.
            if (_layout != null) {
                _layout.SetCurrent();
            }

            if (_vertexBuffer != null) {
                _device.SetVertexBuffers(slot, _vertexBufferBinding);
            }
        }

        public bool IsBuilt {
            get { return _vertexBuffer != null; }
        }
    }
}
