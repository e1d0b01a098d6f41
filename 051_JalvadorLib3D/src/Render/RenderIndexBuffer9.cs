/*
 * Wraps a Direct3D 9 index buffer that is created once from an int array. While building it
 * records the smallest and largest vertex index used and the length of the span between them.
 * SetCurrent binds the buffer to the device, and Dispose frees it, after which Build can run
 * again.
 */
using System;
using System.Windows.Media.Media3D;
using Jalvador.MathBase;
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
	internal class RenderIndexBuffer9 : IRenderIndexBuffer
	{
		SharpDX.Direct3D9.IndexBuffer _indexBuffer;
		RenderDevice9 _device;

		public int MinVertexIndex { get; private set; }
		public int MaxVertexIndex { get; private set; }
		public int RangeLength { get; private set; }

		public RenderIndexBuffer9( RenderDevice9 device )
		{
			_device = device;
		}

		public void Build( int[] vertexIndex )
		{
			// A second Build call is ignored, so the recorded range always matches the buffer.
			if( !IsBuilt )
			{
				int mini = int.MaxValue;
				int maxi = int.MinValue;
				for( int i = 0; i < vertexIndex.Length; ++i )
				{
					int idx = vertexIndex[i];
					if( mini > idx ) mini = idx;
					if( maxi < idx ) maxi = idx;
				}
				// An empty array leaves mini above maxi; both become 0, so RangeLength is 1.
				if( mini > maxi )
				{
					mini = maxi = 0;
				}
				MinVertexIndex = mini;
				MaxVertexIndex = maxi;
				_indexBuffer = _device.CreateIndexBuffer( vertexIndex );
				// Indices {3, 7, 5} give min 3, max 7 and RangeLength 7 - 3 + 1 = 5.
				RangeLength = maxi - mini + 1;
			}
		}

		public void SetCurrent()
		{
			_device.Indices = _indexBuffer;
		}

		public bool IsBuilt { get { return _indexBuffer != null; } }
		#region Dispose
		public void Dispose()
		{
			if( _indexBuffer != null )
			{
				_indexBuffer.Dispose();
				_indexBuffer = null;
			}
		}
		#endregion
	}
}
