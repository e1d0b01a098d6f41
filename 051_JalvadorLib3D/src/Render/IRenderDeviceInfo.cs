/*
 * Writes a text description of the render device to a TextWriter.
 */
using System.IO;

namespace Jalvador.Lib3D.Render
{
    public interface IRenderDeviceInfo
    {
        void DumpInfo(TextWriter writer);
    }
}
