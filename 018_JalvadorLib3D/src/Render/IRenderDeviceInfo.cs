/*
 * Writes a text description of the render device to a TextWriter.
 */
namespace Jalvador.Lib3D.Render
{
	using SharpDX.Direct3D;
	using SharpDX.Direct3D11;
	using System.IO;

	public interface IRenderDeviceInfo
	{
		void DumpInfo ( TextWriter writer );
	}
}
