/*
 * Holds the nearest control point that FindControlPoint has found so far, and its distance.
 */
using System;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public struct TracePointInfo
    {
        public Scope3DTrace Trace;
        public int Index;
        public Scope3DTrace.ControlPoint Point;
        public float Distance;
    }
}
