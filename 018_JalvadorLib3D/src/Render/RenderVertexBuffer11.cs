using System;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;
using global::SharpDX;
using global::SharpDX.Direct3D11;
using System.IO;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// Implements a vertex buffer for Direct3D11.
    /// </summary>
    internal class RenderVertexBuffer11 : IRenderVertexBuffer
    {
        private RenderDevice11 _device;

        /// <summary>
        /// Layout required for this vertex.
        /// </summary>
        private IRenderVertexLayout _layout;

        /// <summary>
        /// Vertex buffer.
        /// </summary>
        private global::SharpDX.Direct3D11.Buffer _vertexBuffer;

        /// <summary>
        /// Vertex buffer binding.
        /// </summary>
        private VertexBufferBinding _vertexBufferBinding;

        /// <summary>
        /// Save vertex count.
        /// </summary>
        private int _vertexCount;

        public RenderVertexBuffer11(RenderDevice11 device)
        {
            Contract.Requires(null != device);
            _device = device;
        }

        public int VertexCount
        {
            get { return _vertexCount; }
        }

        public int VertexStride
        {
            get { return _vertexBufferBinding.Stride; }
        }

        /// <summary>
        /// Build vertex buffer based on data provided.
        /// </summary>
        /// <param name="vertexFormat">Format of sourceData.</param>
        /// <param name="dataBuffer">float array holding vertex data.</param>
        /// <param name="vertexCount">count of vertices in dataBuffer.</param>
        /// <param name="withLayout">Create vertex layout for this vertex format.</param>
        public void Build(FaceList.Format vertexFormat, float[] dataBuffer, int vertexCount, bool withLayout, string shaderNormal, string shaderHitTest)
        {
            if (IsBuilt)
            {
                return;
            }

            if (vertexCount < 0)
            {
                throw new ArgumentOutOfRangeException("vertexCount");
            }

            // Size in bytes comes from the format; for example 100 vertices of 32 bytes need 3200
            // bytes, and dataBuffer must hold at least that much.
            int sizeInBytes = vertexCount * vertexFormat.GetBytesPerVertex();

            _vertexBuffer = _device.CreateVertexBuffer(dataBuffer, sizeInBytes, ResourceUsage.Default, CpuAccessFlags.None);
            _vertexBufferBinding = new VertexBufferBinding(_vertexBuffer, vertexFormat.GetBytesPerVertex(), 0);
            _vertexCount = vertexCount;

            if (withLayout)
            {
                _layout = _device.GetOrCreateVertexLayout(vertexFormat, shaderNormal, shaderHitTest);
            }
        }

        /// <summary>
        /// Build vertex buffer based on structure provided.
        /// </summary>
        /// <param name="vertices">array holding vertex data.</param>
        /// <param name="withLayout">Create vertex layout for this vertex format.</param>
        public void Build<T>(T[] vertices, bool withLayout, string shaderNormal, string shaderHitTest) where T : struct
        {
            if (IsBuilt)
            {
                return;
            }

            // Marshal.SizeOf gives the unmanaged size of T, which must match the layout the
            // shaders expect.
            var bytesPerVertex = Marshal.SizeOf(typeof (T));

            _vertexCount = vertices.Length;

            // Unlike the float overload, vertexCount is not passed here; a size of 0 is handed to
            // the device for this array.
            _vertexBuffer = _device.CreateVertexBuffer(vertices, 0, ResourceUsage.Default, CpuAccessFlags.None);
            _vertexBufferBinding = new VertexBufferBinding(_vertexBuffer, bytesPerVertex, 0);

            if (withLayout)
            {
                _layout = _device.GetOrCreateVertexLayout<T>(shaderNormal, shaderHitTest);
            }
        }

        /// <summary>
        /// Build a dynamic vertex buffer that can be written to multiple times.
        /// </summary>
        /// <param name="withLayout">Create vertex layout for this vertex format.</param>
        public void BuildDynamic<T>(int vertexCount, bool withLayout, string shaderNormal, string shaderHitTest) where T : struct
        {
            // Unlike the static builds, a dynamic build replaces an existing buffer, releasing its
            // layout too.
            if (IsBuilt)
            {
                Dispose();
            }

            if (vertexCount < 0)
            {
                throw new ArgumentOutOfRangeException("vertexCount");
            }

            _vertexCount = vertexCount;

            var bytesPerVertex = Marshal.SizeOf(typeof(T));

            _vertexBuffer = _device.CreateVertexBuffer(new BufferDescription
                                                     {
                                                         SizeInBytes = vertexCount*bytesPerVertex,
                                                         StructureByteStride = bytesPerVertex,
                                                         BindFlags = BindFlags.VertexBuffer,
                                                         CpuAccessFlags = CpuAccessFlags.Write,
                                                         OptionFlags = ResourceOptionFlags.None,
                                                         Usage = ResourceUsage.Dynamic
                                                     });

            _vertexBufferBinding = new VertexBufferBinding(_vertexBuffer, bytesPerVertex, 0);

            if (withLayout)
            {
                _layout = _device.GetOrCreateVertexLayout<T>(shaderNormal, shaderHitTest);
            }            
        }
        
        public void SetData<T>(T[] vertices, int offset, int count) where T : struct
        {
            var bytesPerVertex = Marshal.SizeOf(typeof(T));
            
            DataStream stream;
            // A full rewrite may discard the old contents; a partial one must keep the rest.
            MapMode mode = (offset == 0 && count >= _vertexCount) ? MapMode.WriteDiscard : MapMode.WriteNoOverwrite;
            _device.MapSubresource(_vertexBuffer, 0, mode, MapFlags.None, out stream);
            // The same offset is used into the source array and the buffer, so element i lands at
            // vertex slot i.
            stream.Seek(bytesPerVertex*offset, SeekOrigin.Begin);
            stream.WriteRange(vertices, offset, count);
            _device.UnmapSubresource(_vertexBuffer, 0);
        }

        public void Dispose()
        {
            if (null != _layout)
            {
                // Layouts are shared through the device resource list, so they are released there
                // instead of being disposed directly.
                _device.Resources.ReleaseResourceObject(_layout);
                _layout = null;
            }

            Utilities.Dispose(ref _vertexBuffer);
            // The binding is left as it is; IsBuilt depends only on the buffer, so SetCurrent
            // binds nothing after Dispose.
            _vertexCount = 0;
        }

        /// <summary>
        /// Use this buffer with direct device at given slot.
        /// </summary>
        public void SetCurrent(int slot)
        {
            // The layout is set before the buffer is bound; a buffer built without a layout relies
            // on whatever layout is already current.
            if (null != _layout)
            {
                _layout.SetCurrent();
            }

            if (null != _vertexBuffer)
            {
                _device.SetVertexBuffers(slot, _vertexBufferBinding);
            }
        }

        public bool IsBuilt
        {
            get { return null != _vertexBuffer; }
        }
    }
}
