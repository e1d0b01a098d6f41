/*
 * Textures are either loaded from a Bitmap or created empty as dynamic textures. Their texels are
 * then written through SetData, from either a managed uint array or a native pointer.
 */
using System.Drawing;

namespace Jalvador.Lib3D.Render
{
	public interface IRenderTexture : IDeviceResource
	{
		bool IsSRGB { get; }
		bool IsCube { get; }
		int Width { get; }
		int Height { get; }
		void Load ( Bitmap bitmap, bool sRGB, bool isCube = false );
		void CreateDynamic ( int width, int height, bool isCube = false );
		void SetData ( uint[] data, int start, int stride, int width, int height, int slice = 0 );
		void SetData ( System.IntPtr data, int start, int stride, int width, int height, int slice = 0 );
	}
}
