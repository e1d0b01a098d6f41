/*
 * Per-instance transform laid out for vertex input. The 4x4 matrix fills bytes 0 to 63 as four
 * Float4 rows with usage indices 1 to 4. The 3x3 matrix follows at bytes 64 to 99 as three Float3
 * rows, 12 bytes apart, with indices 5 to 7.
 */
using SharpDX;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Jalvador.Lib3D.Render
{
    [StructLayout(LayoutKind.Sequential, Pack = 16, CharSet = CharSet.Ansi)]
    [DebuggerDisplay("T:{Transform}")]
    public struct InstanceTransform
    {
        [VertexField(0, UsageIndex = 1, Format = VertexFieldFormat.Float4)]
        [VertexField(16, UsageIndex = 2, Format = VertexFieldFormat.Float4)]
        [VertexField(32, UsageIndex = 3, Format = VertexFieldFormat.Float4)]
        [VertexField(48, UsageIndex = 4, Format = VertexFieldFormat.Float4)]
        public Matrix Transform;
        
        [VertexField(64, UsageIndex = 5, Format = VertexFieldFormat.Float3)]
        [VertexField(76, UsageIndex = 6, Format = VertexFieldFormat.Float3)]
        [VertexField(88, UsageIndex = 7, Format = VertexFieldFormat.Float3)]
        public Matrix3x3 TransformInverseTranspose;
    }
}
