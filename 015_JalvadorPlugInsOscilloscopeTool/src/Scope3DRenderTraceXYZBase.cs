using System;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.ExceptionServices;

using SharpDX;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;
using Debug = System.Diagnostics.Debug;
using DrawMode = Jalvador.PlugIns.OscilloscopeTool.Scope3DRenderTraceHelper.DrawMode;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    internal abstract class Scope3DRenderTraceXYZBase<TScope3DTraceBase, TInstanceData, TControlPointsBlock, TPoint>
        : Scope3DRenderTraceBase<TScope3DTraceBase, TInstanceData, TControlPointsBlock, TPoint>
        where TScope3DTraceBase : Scope3DTraceBase<TControlPointsBlock, TPoint>
        where TInstanceData : InstanceDataWithLines<TControlPointsBlock, TPoint>, new()
        where TControlPointsBlock : ControlPointsBlockBase<TPoint>
        where TPoint : struct
    {
        private Scope3DRenderTraceHelper.FigureRenderHelper _renderHelperPoint, _renderHelperLine;

        private MaterialFactors _materialFactors = new()
        {
            AmbientFactor = 1f,
            DiffuseFactor = 1f,
            SpecularFactor = 1f,
            SpecularPower = 96f,
        };

        protected float _lineThickness;

        public Scope3DRenderTraceXYZBase(TScope3DTraceBase trace, I3DEngine engine)
            : base(trace, engine)
        {
            CreateRenderFigures();
            UpdateMaterials();
        }

        public override void Dispose()
        {
            _renderHelperLine?.Dispose();
            _renderHelperPoint?.Dispose();

            base.Dispose();
        }

        protected override void CreateRenderFigures()
        {
            _renderHelperPoint?.Dispose();
            _renderHelperLine?.Dispose();

            if (_trace.View.Settings.SmoothRenderFigures)
            {
                _renderHelperPoint = new Scope3DRenderTraceHelper.FigureRenderHelperSpherePoint<InstanceOffset>(this.Device);
                _renderHelperLine = new Scope3DRenderTraceHelper.FigureRenderHelperCylinderLine(this.Device);
            }
            else if (this.Device.SupportsNonIndexedInstancing)
            {
                _renderHelperPoint = new Scope3DRenderTraceHelper.FigureRenderHelperOctaPoint<InstanceOffset>(this.Device);
                _renderHelperLine = new Scope3DRenderTraceHelper.FigureRenderHelperPrysmLine(this.Device);
            }
            else
            {
                _renderHelperPoint = new Scope3DRenderTraceHelper.FigureRenderHelperIndexedOctaPoint<InstanceOffset>(this.Device);
                _renderHelperLine = new Scope3DRenderTraceHelper.FigureRenderHelperIndexedPrysmLine(this.Device);
            }

            UpdateMaterials();
        }

        protected override void UpdateMaterials()
        {
            var scope = _trace.View.View2D;
            if (scope == null)
                return;

            var trace = scope.GetTrace(_trace.LeadTraceIndex);
            if (trace == null)
                return;

            var viewerSettings = scope.Settings;
            var settings = _trace.View.Settings;

            _materialFactors.AmbientFactor = settings.mtrlAmbientFactor;
            _materialFactors.DiffuseFactor = settings.mtrlDiffuseFactor;
            _materialFactors.SpecularFactor = settings.mtrlSpecularFactor;

            var color1 = Scope3DHelpers.DrawingColorToColorBGRA(trace.PenColor);
            var color2 = Scope3DHelpers.DrawingColorToColorBGRA(trace.GetTraceColorBeforeTriggerPosition());
            var color3 = Scope3DHelpers.DrawingColorToColorBGRA(trace.GetTraceComplementaryColor());
            var color4 = Scope3DHelpers.DrawingColorToColorBGRA(viewerSettings.clrEndPoint);

            _renderHelperPoint.UpdateColors(color1, color2, color3, color4);
            _renderHelperLine.UpdateColors(color1, color2);

            this.Engine.SetModified();
        }

        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
#if DEBUG
            var stopwatch = Stopwatch.StartNew();
#endif
            UpdateBuffers(fp);

            if (!_instanceData.Any())
                return inheritedStates;

            var renderDevice = fp.Device;

            renderDevice.RestoreStatesExcept(inheritedStates
                | DeviceState.DepthStencilState
                | DeviceState.RSCull);

            renderDevice.WorldTransform = matLocalToWorld;
            renderDevice.MaterialFactors = _materialFactors;

            var lastInstanceData = _instanceData.LastOrDefault(id => id.PointCount > 0);

            if (_instanceData.Any(id => id.LineCount > 0))
            {
                _renderHelperLine.SetLayoutAndBuffers();

                foreach (var id in _instanceData)
                {
                    var instanceCount = id.LineCount;
                    if (instanceCount == 0)
                        continue;

                    if (IsDataOutsideView(id, fp))
                        continue;

                    id.LinesBuffer.SetCurrent(1);

                    if (id != lastInstanceData)
                    {
                        _renderHelperLine.DrawInstanced(0, instanceCount, DrawMode.BeforeTrigger);
                    }
                    else if (id.LineCountPreTrigger > 0)
                    {
                        _renderHelperLine.DrawInstanced(0, id.LineCountPreTrigger, DrawMode.BeforeTrigger);
                        _renderHelperLine.DrawInstanced(id.LineCountPreTrigger, instanceCount - id.LineCountPreTrigger, DrawMode.Normal);
                    }
                    else
                    {
                        _renderHelperLine.DrawInstanced(0, instanceCount, DrawMode.Normal);
                    }
                }
            }

            if (_instanceData.Any(id => id.PointCount > 0))
            {
                _renderHelperPoint.SetLayoutAndBuffers();

                for (int dataIndex = 0, dataCount = _instanceData.Count; dataIndex < dataCount; dataIndex++)
                {
                    var id = _instanceData[dataIndex];

                    var instanceCount = id.PointCount;
                    if (instanceCount == 0)
                        continue;

                    if (IsDataOutsideView(id, fp))
                        continue;

                    id.PointsBuffer.SetCurrent(1);

                    if (id != lastInstanceData)
                    {
                        _renderHelperPoint.DrawInstanced(0, instanceCount, DrawMode.BeforeTrigger);
                    }
                    else
                    {
                        if (id.PointCountPreTrigger > 0)
                        {
                            _renderHelperPoint.DrawInstanced(0, id.PointCountPreTrigger, DrawMode.BeforeTrigger);
                            _renderHelperPoint.DrawInstanced(id.PointCountPreTrigger, instanceCount - 1 - id.PointCountPreTrigger, DrawMode.Normal);
                        }
                        else
                        {
                            _renderHelperPoint.DrawInstanced(0, instanceCount - 1, DrawMode.Normal);
                        }

                        _renderHelperPoint.DrawInstanced(instanceCount - 1, 1, DrawMode.EndPoint);
                    }

                    if (_highlightedPointIndex >= 0 && _highlightedInstanceData == id && _highlightedPointIndex < id.PointCount)
                        _renderHelperPoint.DrawInstanced(_highlightedPointIndex, 1, DrawMode.Highlighted);
                }
            }
            return inheritedStates;
        }

        protected virtual void PrepareThicknessInfo(IFrameParameters fp)
        {
            float pixelToWorldScale = fp.CameraParameters.PixelToWorldScale;

            var scope = _trace.View.View2D;
            _lineThickness = (float)(Math.Max(2.0f, scope.Settings.sizeTrace) * scope.DPI * pixelToWorldScale);
        }

        private void UpdateBuffers(IFrameParameters fp)
        {
            bool forceUpdate = _forceUpdate;
            _forceUpdate = false;

            if (!forceUpdate && !_trace.NeedUpdate && _trace.WriteID == _lastWriteID)
                return;

            Stopwatch stopwatch = Stopwatch.StartNew();

            _trace.UpdateTraceData();

            _lastWriteID = _trace.WriteID;

            if (forceUpdate)
                ResetHighlightInfo();

            var blocks = _trace.ControlPointBlocks;
            if (!blocks.Any())
            {
                _instanceData.MoveCurrentToFreePool();
                return;
            }

            var scope = _trace.View.View2D;
            var offset = _trace.Offset;
            var scale = _trace.Scale;
            var cameraParameters = fp.CameraParameters;
            int scopeTriggerPosition = _trace.View.View2D.ScopeTriggerPosition;
            float pixelToWorldScale = cameraParameters.PixelToWorldScale;
            float resetSegmentDistanceThreshold = 1.5f * pixelToWorldScale;

            PrepareThicknessInfo(fp);

            TInstanceData previousInstanceData = default;
            Nullable<Vector3> previousPoint = default;
            int previousPointGlobalIndex = 0;
            bool isOnlyBlock = blocks.Count == 1; 

            _instanceData.MoveCurrentToFreePool();

            foreach (var block in blocks)
            {
                int numSamples = block.Points.Length;
                int pointCount = 0, lineCount = 0;

                var instanceData = _instanceData.GetFromFreePoolOrCreate(block, this.Device, numSamples);
                if (!forceUpdate && instanceData.Source == block && instanceData.TimeStamp == block.TimeStamp && instanceData.WriteCount == block.WriteCount)
                {
                    previousPoint = instanceData.LastPoint;
                    previousInstanceData = instanceData;
                    continue;
                }

                instanceData.PrepareForReuse(block);

                int lastPointIndex = Math.Min(numSamples - 1, block.LastRealPointIndex);
                for (int n = 0; n <= lastPointIndex; n++)
                {
                    if (isOnlyBlock && n == scopeTriggerPosition)
                    {
                        instanceData.LineCountPreTrigger = lineCount;
                        instanceData.PointCountPreTrigger = pointCount;
                    }

                    ref var cp = ref block.Points[n];
                    if (!cp.HasValue)
                    {
                        previousInstanceData = instanceData;
                        previousPoint = null;
                        continue;
                    }

                    var xyz = GetXYZ(ref cp);

                    var position = (xyz + offset) * scale;

                    var direction = Vector3.Zero;
                    float segmentLength = 0f;
                    if (previousPoint != null)
                    {
                        direction = position - previousPoint.Value;
                        segmentLength = direction.Length();
                    }
                    if (previousPoint == null || segmentLength > resetSegmentDistanceThreshold || n == lastPointIndex)
                    {
                        ref var point = ref instanceData.Points[pointCount];

                        var pointThickness = CalcPointThickness(ref cp);
                        var offset4 = point.Offset = new Vector4(position, pointThickness);

                        instanceData.IndexMap[pointCount++] = n;
                        instanceData.Center += new Vector3(offset4.X, offset4.Y, offset4.Z);

                        if (previousPoint != null && !MathUtil.IsZero(segmentLength))
                        {
                            direction.Normalize();

                            var axis = Vector3.Cross(Vector3.UnitZ, direction);
                            float axisLength = axis.Length();

                            float lineThickness = _lineThickness;
                            var scaleVector = new Vector3(lineThickness, lineThickness, segmentLength);

                            var xform = Matrix.Identity;
                            if (MathUtil.IsZero(axisLength))
                            {
                                if (direction.Z < 0f)
                                {
                                    scaleVector.Y = -lineThickness;
                                    scaleVector.Z = -segmentLength;
                                }
                            }
                            else
                            {
                                if (axisLength < 0.125)
                                {
                                    // segment is parallel to UnitZ, use other axis
                                    axis = Vector3.Cross(Vector3.UnitY, direction);
                                }

                                axis.Normalize();
                                var tangent = Vector3.Cross(direction, axis);
                                tangent.Normalize();

                                var mtx3 = Matrix.Identity;
                                mtx3.Row1 = new Vector4(axis, 0);
                                mtx3.Row2 = new Vector4(tangent, 0);
                                mtx3.Row3 = new Vector4(direction, 0);

                                xform *= mtx3;
                            }

                            xform.M14 = scaleVector.X;
                            xform.M24 = scaleVector.Y;
                            xform.M34 = scaleVector.Z;
                            xform.TranslationVector = previousPoint.Value;

                            if (previousInstanceData != null && previousInstanceData.Source.BlockIndex != instanceData.Source.BlockIndex)
                            {
                                if (!previousInstanceData.ConnectedWithNext)
                                {
                                    previousInstanceData.Lines[previousInstanceData.LineCount].Transform = xform;
                                    ++previousInstanceData.LineCount;
                                    previousInstanceData.ConnectedWithNext = true;
                                    previousInstanceData.UpdateLinesBuffer = true;
                                }
                            }
                            else
                            {
                                instanceData.Lines[lineCount].Transform = xform;
                                ++lineCount;
                            }

                            if (isOnlyBlock && n >= scopeTriggerPosition && previousPointGlobalIndex < scopeTriggerPosition)
                            {
                                instanceData.LineCountPreTrigger = lineCount;
                            }
                        }

                        previousInstanceData = instanceData;
                        previousPoint = position;
                        previousPointGlobalIndex = n;
                    }
                }

                instanceData.LastPoint = previousPoint;

                instanceData.PointCount = pointCount;
                instanceData.UpdatePointsBuffer = true;

                instanceData.LineCount = lineCount;
                instanceData.UpdateLinesBuffer = true;

                if (pointCount > 0)
                {
                    instanceData.Center /= (float)pointCount;

                    float extent = 0f;
                    for (int n = 0; n < pointCount; n++)
                    {
                        ref readonly var pt = ref instanceData.Points[n].Offset;
                        float dx = pt.X - instanceData.Center.X;
                        float dy = pt.Y - instanceData.Center.Y;
                        float dz = pt.Z - instanceData.Center.Z;
                        float extent2 = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz) + CalcPointThickness(ref block.Points[instanceData.IndexMap[n]]);
                        if (extent < extent2)
                            extent = extent2;
                    }

                    instanceData.Extents = (float)(extent / pixelToWorldScale);
                }
            }

            foreach (var instanceData in _instanceData)
            {
                if (instanceData.PointCount > 0)
                {
                    var buffer = instanceData.PointsBuffer;

                    if (!buffer.IsBuilt || buffer.VertexCount < instanceData.PointCount)
                    {
                        buffer.Dispose();
                        buffer.BuildDynamic<InstanceOffset>(instanceData.PointCount);
                    }

                    if (instanceData.UpdatePointsBuffer)
                    {
                        instanceData.UpdatePointsBuffer = false;

                        buffer.SetData(instanceData.Points, 0, instanceData.PointCount);
                    }
                }

                if (instanceData.LineCount > 0)
                {
                    var buffer = instanceData.LinesBuffer;

                    if (!buffer.IsBuilt || buffer.VertexCount < instanceData.LineCount)
                    {
                        buffer.Dispose();
                        buffer.BuildDynamic<InstanceTransform>(instanceData.LineCount);
                    }

                    if (instanceData.UpdateLinesBuffer)
                    {
                        instanceData.UpdateLinesBuffer = false;

                        buffer.SetData(instanceData.Lines, 0, instanceData.LineCount);
                    }
                }
            }
#if DEBUG
            Debug.WriteLine($"{nameof(Scope3DRenderTraceXYZBase<TScope3DTraceBase, TInstanceData, TControlPointsBlock, TPoint>)} update time: {stopwatch.Elapsed.TotalMilliseconds:F3}");
#endif
        }

        protected abstract Vector3 GetXYZ(ref TPoint? pt);
        
        protected abstract float CalcPointThickness(ref TPoint? pt);

        public override void BuildRenderObjects()
        {
            base.BuildRenderObjects();
            _renderHelperPoint.CreateLayoutAndBuffers();
            _renderHelperLine.CreateLayoutAndBuffers();

            _forceUpdate = true;
        }

        public override void DestroyRenderObjects()
        {
            _renderHelperLine.DestroyLayoutAndBuffers();
            _renderHelperPoint.DestroyLayoutAndBuffers();

            _instanceData.Dispose();

            _forceUpdate = false;

            base.DestroyRenderObjects();
        }
    }

    #region --- Scope3DRenderTraceXYZD ---

    internal class InstanceDataXYZD : InstanceDataWithLines<ControlPointsBlockXYZD, PointXYZD>
    {
        public InstanceDataXYZD() { }
    }

    internal class Scope3DRenderTraceXYZD : Scope3DRenderTraceXYZBase<Scope3DTraceXYZD, InstanceDataXYZD, ControlPointsBlockXYZD, PointXYZD>
    {
        float m_minThickness = 0f, m_maxThickness = 0f;

        public Scope3DRenderTraceXYZD(Scope3DTraceXYZD trace, I3DEngine engine)
            : base(trace, engine) { }

        protected override void View3DSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.View3DSettings_PropertyChanged(sender, e);

            if (e.PropertyName == nameof(_trace.View.Settings.sizeMaxD))
                _forceUpdate = true;
        }

        private static float Interpolate(float a, float b, float f)
        {
            return a + (b - a) * Math.Max(0.0f, Math.Min(f, 1.0f));
        }

        protected override Vector3 GetXYZ(ref PointXYZD? pt) => pt.Value.XYZ;

        protected override void PrepareThicknessInfo(IFrameParameters fp)
        {
            base.PrepareThicknessInfo(fp);

            m_minThickness = _lineThickness;

            float world2PixelScale = fp.CameraParameters.PixelToWorldScale;

            var scope = _trace.View.View2D;
            m_maxThickness = Math.Max((float)(Math.Max(2.0f, _trace.View.Settings.sizeMaxD) * scope.DPI * world2PixelScale), m_minThickness);
        }

        protected override float CalcPointThickness(ref PointXYZD? pt)
        {
            float d = (pt.Value.D + _trace.OffsetD) * _trace.ScaleD;

            return Interpolate(m_minThickness, m_maxThickness, d);
        }

        public override string GetPointInfo(ref ControlPointInfo tracePointInfo)
        {
            var pointIndex = tracePointInfo.PointIndex;
            if (pointIndex < 0)
                return null;

            if (tracePointInfo.InstanceData is not InstanceDataXYZD data)
                return null;

            var pointData = data.Source.Points[pointIndex];
            if (pointData == null)
                return null;

            var point = pointData.Value;
            var trace = _trace.View.View2D.GetTrace(_trace.LeadTraceIndex);

            var sb = new System.Text.StringBuilder(128);

            sb.AppendFormat(string.Format("{0:F3}", point.XYZ.X));
            int width1 = sb.Length;
            sb.Length = 0;
            sb.AppendFormat(string.Format("{0:F3}", point.XYZ.Y));
            int width2 = sb.Length;
            sb.Length = 0;
            sb.AppendFormat(string.Format("{0:F3}", point.XYZ.Z));
            int width3 = sb.Length;
            sb.Length = 0;
            sb.AppendFormat(string.Format("{0:F3}", point.D));
            int width4 = sb.Length;
            sb.Length = 0;

            int width5 = 0;
            if (trace.IsTimeBasedTrace)
                sb.AppendFormat(string.Format("{0:F3}", tracePointInfo.PointTimeStamp)); 
            else
                sb.Append(pointIndex);
            width5 = sb.Length;
            sb.Length = 0;

            int maxWidth = Math.Max(
                Math.Max(
                    Math.Max(width1, width2),
                    Math.Max(width3, width4)),
                width5);

            sb.Append("X: ");
            sb.Append(' ', maxWidth - width1);
            sb.AppendFormat(string.Format("{0:F3}", point.XYZ.X));
            sb.AppendLine();

            sb.Append("Y: ");
            sb.Append(' ', maxWidth - width2);
            sb.AppendFormat(string.Format("{0:F3}", point.XYZ.Y));
            sb.AppendLine();

            sb.Append("Z: ");
            sb.Append(' ', maxWidth - width3);
            sb.AppendFormat(string.Format("{0:F3}", point.XYZ.Z));
            sb.AppendLine();

            sb.Append("D: ");
            sb.Append(' ', maxWidth - width4);
            sb.AppendFormat(string.Format("{0:F3}", point.D));
            sb.AppendLine();

            if (trace.IsTimeBasedTrace)
            { 
                sb.Append("t: ");
                sb.Append(' ', maxWidth - width5);
                sb.AppendFormat(string.Format("{0:F3}", tracePointInfo.PointTimeStamp));
                sb.Append('s');
            }
            else
            {
                sb.Append("P: ");
                sb.Append(' ', maxWidth - width5);
                sb.Append(pointIndex);
            }
            return sb.ToString();
        }
    }
    #endregion
    #region --- Scope3DRenderTraceXYZUVW ---

    internal class InstanceDataXYZUVW : InstanceDataBase<ControlPointsBlockXYZUVW, PointXYZUVW>
    {
        public InstanceTransform[] Points;        
        public IRenderVertexBuffer PointsBuffer;
        
        public int CSCount;
        public int CSCountPreTrigger;
        
        public bool EndPointIndexHasCS;

        public override void Resize(RenderDevice device, int numSamples)
        {
            base.Resize(device, numSamples);

            if (Points == null || Points.Length < numSamples)
                Array.Resize(ref Points, numSamples);
            if (PointsBuffer == null)
            {
                PointsBuffer ??= device.GetOrCreateVertexBuffer($"InstanceDataXYZUVW Trace Points Buffer {NextBufferIndex}");
                NextBufferIndex++;
            }
        }

        public override void PrepareForReuse(ControlPointsBlockXYZUVW newSource)
        {
            base.PrepareForReuse(newSource);

            CSCount = 0;
            CSCountPreTrigger = 0;
            EndPointIndexHasCS = false;
        }

        public override void Dispose()
        {
            PointsBuffer.Dispose();
            PointsBuffer = null;
        }

        public override bool GetXYZ(int point, ref Vector3 result)
        {
            if (point < 0 || point >= PointCount)
                return false;

            result = Points[point].Transform.TranslationVector;

            return true;
        }
    }
    #endregion
}
