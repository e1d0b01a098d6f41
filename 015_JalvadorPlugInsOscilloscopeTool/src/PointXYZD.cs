/*
 * A SharpDX vertex position with one extra float, D.
 */
using SharpDX;

namespace Jalvador.PlugIns.OscilloscopeTool {
    internal struct PointXYZD {
        public Vector3 XYZ;
        public float D;
    }
}
