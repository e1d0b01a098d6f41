/*
 * Lists the sphere topology choices UV, Ico and Shader.
 */
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
    public enum SphereTopology
    {
        UV,
        Ico,
        Shader
    }
}
