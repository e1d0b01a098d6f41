/*
 * Bundles one trace point's index, time stamp and world position with its screen X/Y and a
 * distance value.
 */
using SharpDX;

namespace Jalvador.PlugIns.OscilloscopeTool {
    internal struct ControlPointInfo {
        public Scope3DRenderTraceBase Trace;
        public object InstanceData, InstanceDataSource;
        public int PointIndex;
        public double PointTimeStamp;
        public Vector3 PointW;
        public float ScreenX, ScreenY, Distance;
    }
}
