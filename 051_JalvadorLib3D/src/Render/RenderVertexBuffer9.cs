/*
 * Wraps a Direct3D 9 vertex buffer together with an optional vertex layout taken from the device.
 * It can be filled once from a flat float array described by a face-list format, or from a struct
 * array whose marshalled size gives the stride. It can also be created empty as a dynamic buffer
 * and written later with SetData. SetCurrent binds the layout and the stream to a slot. Dispose
 * hands the layout back to the device resources and frees the buffer, after which a Build call
 * works again.
 */
using System;
using System.Windows.Media.Media3D;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Direct3D11;
using SBox = SharpDX.BoundingBox;
using SBuffer = SharpDX.Direct3D11.Buffer;
using SQuaternion = SharpDX.Quaternion;
using SVector4 = SharpDX.Vector4;
using SVector3 = SharpDX.Vector3;
using STexture2D = SharpDX.Direct3D11.Texture2D;

namespace Jalvador.Lib3D.Render
{
	internal class RenderVertexBuffer9 : IRenderVertexBuffer
	{
		RenderDevice9 _device;
		IRenderVertexLayout _layout;
		SharpDX.Direct3D9.VertexBuffer _vertexBuffer;
		int _vertexCount;
		int _vertexStride;

		public RenderVertexBuffer9( RenderDevice9 device )
		{
			_device = device;
		}

		public int VertexCount { get { return _vertexCount; } }
		public int VertexStride { get { return _vertexStride; } }

		public void Build( FaceList.Format vertexFormat, float[] dataBuffer, int vertexCount, bool withLayout, string shaderNormal, string shaderHitTest )
		{
			if( IsBuilt ) return;
			_vertexCount = vertexCount;
			// Bytes per vertex, e.g. 100 vertices with a 32-byte stride need 3200 bytes.
			_vertexStride = vertexFormat.GetBytesPerVertex();
			int length = vertexCount * _vertexStride;
			_vertexBuffer = _device.CreateVertexBuffer( length, SharpDX.Direct3D9.Usage.WriteOnly, VertexFormat.None, null );
			// Locking offset 0 with size 0 covers the whole buffer, which then receives
			// vertexCount times floats-per-vertex floats from the start of dataBuffer.
			_vertexBuffer.Lock( 0, 0, LockFlags.None ).WriteRange( dataBuffer, 0, vertexCount * vertexFormat.GetFloatsPerVertex() );
			_vertexBuffer.Unlock();
			if( withLayout )
			{
				_layout = _device.GetOrCreateVertexLayout( vertexFormat, shaderNormal, shaderHitTest );
			}
		}

		public void Build<T>( T[] vertices, bool withLayout, string shaderNormal, string shaderHitTest ) where T : struct
		{
			if( IsBuilt ) return;
			_vertexCount = vertices.Length;
			// The unmanaged size of T is the stride, so T's layout has to match the vertex format
			// byte for byte.
			_vertexStride = Marshal.SizeOf( typeof(T) );
			_vertexBuffer = _device.CreateVertexBuffer( _vertexCount * _vertexStride, SharpDX.Direct3D9.Usage.WriteOnly, VertexFormat.None, null );
			_vertexBuffer.Lock( 0, 0, LockFlags.None ).WriteRange( vertices );
			_vertexBuffer.Unlock();
			if( withLayout )
			{
				_layout = _device.GetOrCreateVertexLayout<T>( shaderNormal, shaderHitTest );
			}
		}

        public void BuildDynamic<T>( int vertexCount, bool withLayout, string shaderNormal, string shaderHitTest ) where T : struct
        {
            if( IsBuilt ) return;
            _vertexCount = vertexCount;
            _vertexStride = Marshal.SizeOf( typeof( T ) );
            // Dynamic, write-only and in the default pool; nothing is written until SetData is
            // called.
            _vertexBuffer = _device.CreateVertexBuffer( _vertexCount * _vertexStride, SharpDX.Direct3D9.Usage.Dynamic|SharpDX.Direct3D9.Usage.WriteOnly, VertexFormat.None, SharpDX.Direct3D9.Pool.Default );
            if( withLayout )
            {
                _layout = _device.GetOrCreateVertexLayout<T>( shaderNormal, shaderHitTest );
            }
        }

        public void SetData<T>( T[] vertices, int offset, int count ) where T : struct
        {
            int elementSize = Marshal.SizeOf( typeof( T ) );
            // A full rewrite may discard the old contents; a partial one must keep the rest.
            SharpDX.DataStream ds = _vertexBuffer.Lock( 0, 0, ( offset == 0 && count >= _vertexCount ) ? LockFlags.Discard : LockFlags.NoOverwrite );
            // The offset counts elements, e.g. offset 10 with a 32-byte element seeks to byte 320.
            ds.Seek( offset * elementSize, System.IO.SeekOrigin.Begin );
            // Elements are taken from the same index in vertices, so the array lines up one to one
            // with the buffer.
            ds.WriteRange( vertices, offset, count );
            _vertexBuffer.Unlock();
        }

		public void Dispose()
		{
            if( _layout != null )
            {
                _device.Resources.ReleaseResourceObject( _layout );
                _layout = null;
            }
			if( _vertexBuffer != null )
			{
				_vertexBuffer.Dispose();
				_vertexBuffer = null;
				// The vertex count is reset, but the stride keeps its last value.
				_vertexCount = 0;
			}
		}

		public void SetCurrent( int slot )
		{
			// The layout is bound first, and the stream is bound only if a buffer exists, using
			// the stride recorded at build time.
			if( _layout != null ) _layout.SetCurrent();
			if( _vertexBuffer != null )
			{
				_device.SetStreamSource( slot, _vertexBuffer, 0, _vertexStride );
			}
		}

		public bool IsBuilt { get { return _vertexBuffer != null; } }

	}
}
