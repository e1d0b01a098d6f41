using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;

using Vector3 = SharpDX.Vector3;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    class InstanceDataXYZ : InstanceDataWithLines<ControlPointsBlockXYZ, Vector3>
    {
    }

    /// <summary>
    /// Renders a trace made of three signals as points in 3D space.
    /// </summary>
    class Scope3DRenderTraceXYZ : Scope3DRenderTraceXYZBase<Scope3DTraceXYZ, InstanceDataXYZ, ControlPointsBlockXYZ, Vector3>
    {
        float _pointThickness;

        public Scope3DRenderTraceXYZ(Scope3DTraceXYZ trace, I3DEngine engine)
            : base(trace, engine)
        {
        }

        protected override Vector3 GetXYZ(ref Vector3? pt)
        {
            return pt.Value;
        }

        protected override void PrepareThicknessInfo(IFrameParameters fp)
        {
            base.PrepareThicknessInfo(fp);

            float pixelToWorldScale = fp.CameraParameters.PixelToWorldScale;

            ScopeView view = _trace.View.View2D;

            // Points are at least 2 px wide and never thinner than the line, so they stay visible
            // on the trace.
            _pointThickness = System.Math.Max((float)(System.Math.Max(2f, view.Settings.sizeDataPoint) * view.DPI * pixelToWorldScale), _lineThickness);
        }

        protected override float CalcPointThickness(ref Vector3? pt)
        {
            return _pointThickness;
        }

        /// <summary>
        /// Returns null for any index outside the instance or source block, or for a sample with a
        /// gap.
        /// </summary>
        public override string GetPointInfo(ref ControlPointInfo tracePointInfo)
        {
            var instanceData = tracePointInfo.InstanceData as InstanceDataXYZ;
            if (instanceData == null)
            {
                return null;
            }

            int tracePointIndex = tracePointInfo.PointIndex;
            if (tracePointIndex < 0 || tracePointIndex >= instanceData.PointCount)
            {
                return null;
            }

            // Drawn points map back to their source sample index, so bounds are checked against
            // both arrays.
            int realPointIndex = instanceData.IndexMap[tracePointIndex];
            var block = instanceData.Source;
            if (block == null || realPointIndex < 0 || realPointIndex >= block.Points.Length)
            {
                return null;
            }

            var pt = block.Points[realPointIndex];
            if (!pt.HasValue)
            {
                return null;
            }

            var ptValue = pt.Value;

            ScopeView.ScopeTrace firstTrace = _trace.View.View2D.GetTrace(_trace.LeadTraceIndex);

            System.Text.StringBuilder sb = new System.Text.StringBuilder(128);

            // Calculate the maximum width needed for alignment
            sb.AppendFormat(string.Format("{0:F3}", ptValue.X));
            int width1 = sb.Length;
            sb.Length = 0;
            sb.AppendFormat(string.Format("{0:F3}", ptValue.Y));
            int width2 = sb.Length;
            sb.Length = 0;
            sb.AppendFormat(string.Format("{0:F3}", ptValue.Z));
            int width3 = sb.Length;
            sb.Length = 0;
            int width4 = 0;

            if (firstTrace.IsTimeBasedTrace)
            {
                sb.AppendFormat(string.Format("{0:F3}", tracePointInfo.PointTimeStamp));
            }
            else
            {
                sb.Append(realPointIndex);
            }
            width4 = sb.Length;
            sb.Length = 0;

            // Example: "1.250" and "-12.500" give width 7, so the first gets two leading spaces.
            int maxWidth = System.Math.Max(System.Math.Max(width1, width2), System.Math.Max(width3, width4));

            sb.Append("X: ");
            sb.Append(' ', maxWidth - width1);
            sb.AppendFormat(string.Format("{0:F3}", ptValue.X));
            sb.AppendLine();

            sb.Append("Y: ");
            sb.Append(' ', maxWidth - width2);
            sb.AppendFormat(string.Format("{0:F3}", ptValue.Y));
            sb.AppendLine();

            sb.Append("Z: ");
            sb.Append(' ', maxWidth - width3);
            sb.AppendFormat(string.Format("{0:F3}", ptValue.Z));
            sb.AppendLine();

            if (firstTrace.IsTimeBasedTrace)
            {
                sb.Append("t: ");
                sb.Append(' ', maxWidth - width4);
                sb.AppendFormat(string.Format("{0:F3}", tracePointInfo.PointTimeStamp));
                sb.Append('s');
            }
            else
            {
                sb.Append("P: ");
                sb.Append(' ', maxWidth - width4);
                sb.Append(realPointIndex);
            }

            return sb.ToString();
        }
    }
}
