/*
 * Turns six consecutive 2D scope traces into 3D trace blocks: the first three traces give each
 * point's position and the last three give per-point U, V and W values. UpdateScales reads offsets
 * from traces 3 to 5 and, for each, picks either a degrees-to-radians factor or 1. UpdateTraceData
 * snapshots all six traces under nested locks and checks that they agree in sample count, time or
 * frequency basis and sample rate. It then pairs buffers by index into ControlPointsBlockXYZUVW. A
 * block from the previous pass is reused when all six source buffers match, and its points are
 * rebuilt only when the newest tick count has changed.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// One block of points together with the six buffers it was built from; those buffer references
    /// identify the block across passes, and each one carries an AddRef that is released once the
    /// block drops out of the trace.
    /// </summary>
    class ControlPointsBlockXYZUVW : ControlPointsBlockBase<PointXYZUVW>
    {
        public ScopeDataSet.CycleBuffer SourceX;
        public ScopeDataSet.CycleBuffer SourceY;
        public ScopeDataSet.CycleBuffer SourceZ;
        public ScopeDataSet.CycleBuffer SourceU;
        public ScopeDataSet.CycleBuffer SourceV;
        public ScopeDataSet.CycleBuffer SourceW;
    }

    /// <summary>
    /// Reads its sources at LeadTraceIndex through LeadTraceIndex + 5, taken in the order X, Y, Z,
    /// U, V, W.
    /// </summary>
    class Scope3DTraceXYZUVW : Scope3DTraceBase<ControlPointsBlockXYZUVW, PointXYZUVW>
    {
        /// <summary>
        /// Each scale holds either 1 or the degrees-to-radians factor, and each offset holds the
        /// source trace's Offset; all six are set only by UpdateScales.
        /// </summary>
        private float _scaleU;
        private float _offsetU;
        private float _scaleV;
        private float _offsetV;
        private float _scaleW;
        private float _offsetW;

        public float ScaleU
        {
            get => _scaleU;
            private set
            {
                // Assigning an equal value does nothing, so repeated UpdateScales calls with
                // unchanged traces neither mark the trace modified nor raise the change event.
                if (_scaleU != value)
                {
                    _scaleU = value;
                    SetModified();
                    RaiseScaleOrOffsetChanged();
                }
            }
        }

        public float OffsetU
        {
            get => _offsetU;
            private set
            {
                if (_offsetU != value)
                {
                    _offsetU = value;
                    SetModified();
                    RaiseScaleOrOffsetChanged();
                }
            }
        }

        public float ScaleV
        {
            get => _scaleV;
            private set
            {
                if (_scaleV != value)
                {
                    _scaleV = value;
                    SetModified();
                    RaiseScaleOrOffsetChanged();
                }
            }
        }

        public float OffsetV
        {
            get => _offsetV;
            private set
            {
                if (_offsetV != value)
                {
                    _offsetV = value;
                    SetModified();
                    RaiseScaleOrOffsetChanged();
                }
            }
        }

        public float ScaleW
        {
            get => _scaleW;
            private set
            {
                if (_scaleW != value)
                {
                    _scaleW = value;
                    SetModified();
                    RaiseScaleOrOffsetChanged();
                }
            }
        }

        public float OffsetW
        {
            get => _offsetW;
            private set
            {
                if (_offsetW != value)
                {
                    _offsetW = value;
                    SetModified();
                    RaiseScaleOrOffsetChanged();
                }
            }
        }

        /// <summary>
        /// Cache of the source value buffers.
        /// It is never accessed from the UI thread and can be safely operated on without locking.
        /// </summary>
        private ScopeDataSet _valuesX = new ScopeDataSet();
        private ScopeDataSet _valuesY = new ScopeDataSet();
        private ScopeDataSet _valuesZ = new ScopeDataSet();
        private ScopeDataSet _valuesU = new ScopeDataSet();
        private ScopeDataSet _valuesV = new ScopeDataSet();
        private ScopeDataSet _valuesW = new ScopeDataSet();

        public Scope3DTraceXYZUVW(Scope3DView view, int leadTraceIndex) : base(view, leadTraceIndex)
        {
        }

        /// <summary>
        /// Each call builds a new renderer bound to this trace.
        /// </summary>
        public override IRenderTarget CreateRenderTarget(I3DEngine engine) => new Scope3DRenderTraceXYZUVW(this, engine);

        // The caller guarantees we are not executing on the UI thread, so waiting on it will not cause deadlock.
        protected override void UpdateScales()
        {
            base.UpdateScales();
            
            var view2D = _view.View2D;

            // If any of the three extra traces is missing, all U, V and W scales and offsets keep
            // their previous values; base.UpdateScales has already run at this point.
            var sourceTraceU = view2D.GetTrace(LeadTraceIndex + 3);
            if (sourceTraceU == null) return;
            var sourceTraceV = view2D.GetTrace(LeadTraceIndex + 4);
            if (sourceTraceV == null) return;
            var sourceTraceW = view2D.GetTrace(LeadTraceIndex + 5);
            if (sourceTraceW == null) return;

            // Offset and scale are rarely changed - most updates just change the points.
            // These runs-on-demand calculations are stored in the cache so the main render loop will use the stored values instead, allowing its loop to be tighter/faster.
            bool sourceTraceXIsInDegrees = sourceTraceU.IsInDegrees;
            // The three flags hold the degree settings of U, V and W in that order; when U's
            // LockRanges is set, V and W follow U's IsInDegrees instead of their own.
            bool sourceTraceYIsInDegrees = sourceTraceU.LockRanges ? sourceTraceXIsInDegrees : sourceTraceV.IsInDegrees;
            bool sourceTraceZIsInDegrees = sourceTraceU.LockRanges ? sourceTraceXIsInDegrees : sourceTraceW.IsInDegrees;

            // Equals π/180, so 180 multiplied by this factor gives π and 90 gives about 1.5708.
            const float degreesToRads = (float)(Math.PI / 180.0);

            this.ScaleU = (sourceTraceXIsInDegrees ? degreesToRads : 1);
            this.ScaleV = (sourceTraceYIsInDegrees ? degreesToRads : 1);
            this.ScaleW = (sourceTraceZIsInDegrees ? degreesToRads : 1);

            // Offsets are copied straight from each trace, cast to float; unlike the position
            // axes, no range-based scale is derived here.
            OffsetU = (float)sourceTraceU.Offset;
            OffsetV = (float)sourceTraceV.Offset;
            OffsetW = (float)sourceTraceW.Offset;
            
        }

        // The caller guarantees we are not executing on the UI thread, so waiting on it will not cause deadlock.
        public override void UpdateTraceData()
        {
            // The flag is cleared before any work, so every early return below also leaves it
            // cleared, and the data is not rebuilt until the flag is set again.
            if (!_needUpdate) return;
            _needUpdate = false;

            // Bumped on every pass that gets past the flag check, including passes that return
            // early without adding blocks.
            _writeID++;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            var view2D = _view.View2D;

            // unusedBlocks is the pool the loop matches against; whatever is still in it when the
            // try block ends has its six buffers released in finally, and that includes every
            // early return.
            List<ControlPointsBlockXYZUVW> unusedBlocks = new List<ControlPointsBlockXYZUVW>();
            ClearControlPointBlocks(unusedBlocks);
            try
            {

            // A missing trace at any of the six indices ends the pass before any block is added.
            var sourceTraceX = view2D.GetTrace(LeadTraceIndex);
            if (sourceTraceX == null) return;
            var sourceTraceY = view2D.GetTrace(LeadTraceIndex + 1);
            if (sourceTraceY == null) return;
            var sourceTraceZ = view2D.GetTrace(LeadTraceIndex + 2);
            if (sourceTraceZ == null) return;
            var sourceTraceU = view2D.GetTrace(LeadTraceIndex + 3);
            if (sourceTraceU == null) return;
            var sourceTraceV = view2D.GetTrace(LeadTraceIndex + 4);
            if (sourceTraceV == null) return;
            var sourceTraceW = view2D.GetTrace(LeadTraceIndex + 5);
            if (sourceTraceW == null) return;

            lock (sourceTraceX.Values)
                lock (sourceTraceY.Values)
                    lock (sourceTraceZ.Values)
                        lock (sourceTraceU.Values)
                            lock (sourceTraceV.Values)
                                lock (sourceTraceW.Values)
            {
                // Take a copy of the data to operate on, so we can release the lock to the UI thread.
                // It's important to do this as one operation (instead of leg by leg) so all legs are synchronized.
                sourceTraceX.Values.CopyTo(_valuesX);
                sourceTraceY.Values.CopyTo(_valuesY);
                sourceTraceZ.Values.CopyTo(_valuesZ);
                sourceTraceU.Values.CopyTo(_valuesU);
                sourceTraceV.Values.CopyTo(_valuesV);
                sourceTraceW.Values.CopyTo(_valuesW);
            }

            // X's sample count is the reference. Every other set must have exactly that many
            // samples per buffer and at least one buffer with data, or the pass ends; for example,
            // X with 64 samples and W with 128 returns here.
            int traceXSamplesPerBlock = _valuesX.NumSamples;
            int traceXBufferCount = _valuesX.NumBuffersWithData;
            if (traceXSamplesPerBlock == 0 || traceXBufferCount == 0)
                return;

            int traceYBufferCount = _valuesY.NumBuffersWithData;
            if (_valuesY.NumSamples != traceXSamplesPerBlock || traceYBufferCount == 0)
                return;

            int traceZBufferCount = _valuesZ.NumBuffersWithData;
            if (_valuesZ.NumSamples != traceXSamplesPerBlock || traceZBufferCount == 0)
                return;

            int traceUBufferCount = _valuesU.NumBuffersWithData;
            if (_valuesU.NumSamples != traceXSamplesPerBlock || traceUBufferCount == 0)
                return;

            int traceVBufferCount = _valuesV.NumBuffersWithData;
            if (_valuesV.NumSamples != traceXSamplesPerBlock || traceVBufferCount == 0)
                return;

            int traceWBufferCount = _valuesW.NumBuffersWithData;
            if (_valuesW.NumSamples != traceXSamplesPerBlock || traceWBufferCount == 0)
                return;

            // We will perform ValuesPerBlock samples for each buffer with data, we must make sure all operands exist for the number of operations we will perform.
            int numOperations = Math.Min(Math.Min(Math.Min(traceXBufferCount, traceYBufferCount), Math.Min(traceZBufferCount, traceUBufferCount)), Math.Min(traceVBufferCount, traceWBufferCount));

            // All six traces must be time-based or all frequency-based; any mix ends the pass.
            bool timeBased1 = sourceTraceX.IsTimeBasedTrace;
            bool timeBased2 = sourceTraceY.IsTimeBasedTrace;
            bool timeBased3 = sourceTraceZ.IsTimeBasedTrace;
            bool timeBased4 = sourceTraceU.IsTimeBasedTrace;
            bool timeBased5 = sourceTraceV.IsTimeBasedTrace;
            bool timeBased6 = sourceTraceW.IsTimeBasedTrace;
            bool timeBased = timeBased1 && timeBased2 && timeBased3 && timeBased4 && timeBased5 && timeBased6;
            bool freqBased = !timeBased1 && !timeBased2 && !timeBased3 && !timeBased4 && !timeBased5 && !timeBased6;
            if (!timeBased && !freqBased)
                return;

            // Only the Y comparison is gated by timeBased; Z, U, V and W must match X's rate in
            // either mode.
            double samplesPerSecond = sourceTraceX.SamplesPerSecond;
            if ((timeBased && samplesPerSecond != sourceTraceY.SamplesPerSecond) || (samplesPerSecond != sourceTraceZ.SamplesPerSecond) || (samplesPerSecond != sourceTraceU.SamplesPerSecond) ||
                (samplesPerSecond != sourceTraceV.SamplesPerSecond) || (samplesPerSecond != sourceTraceW.SamplesPerSecond))
                return;

            // Time-based traces walk every shared buffer, while frequency-based traces use only
            // the last one: with numOperations 5, indices 0 to 4 versus just 4.
            int startBufferIndex = (timeBased) ? 0 : numOperations - 1;
            for (int bufferIndex = startBufferIndex; bufferIndex < numOperations; bufferIndex++)
            {
                var bufX = _valuesX[bufferIndex];
                var bufY = _valuesY[bufferIndex];
                var bufZ = _valuesZ[bufferIndex];
                var bufU = _valuesU[bufferIndex];
                var bufV = _valuesV[bufferIndex];
                var bufW = _valuesW[bufferIndex];

                // A previous block is reused only when all six of its source buffers compare equal
                // with == to the buffers at this index.
                bool blockChanged = false;
                var block = unusedBlocks.FirstOrDefault(b =>
                            b.SourceX == bufX && b.SourceY == bufY && b.SourceZ == bufZ &&
                            b.SourceU == bufU && b.SourceV == bufV && b.SourceW == bufW);
                // A new block takes one AddRef on each of its six buffers, and that reference is
                // given back in finally once a later pass leaves the block unused.
                if (block == null)
                {
                    blockChanged = true;
                    bufX.AddRef();
                    bufY.AddRef();
                    bufZ.AddRef();
                    bufU.AddRef();
                    bufV.AddRef();
                    bufW.AddRef();
                    // BlockIndex counts on from the buffers already in history for time-based data
                    // (CountOfBuffersInHistory 10 and index 2 give 12) and is 0 for
                    // frequency-based data; TimeStamp is the newest TickCount of the six buffers.
                    block = new ControlPointsBlockXYZUVW
                    {
                        SourceX = bufX,SourceY = bufY,SourceZ = bufZ,SourceU = bufU,SourceV = bufV,SourceW = bufW, BlockIndex = (timeBased ? _valuesX.CountOfBuffersInHistory + bufferIndex : 0),
                        TimeStamp = Math.Max( Math.Max( Math.Max(bufX.TickCount, bufY.TickCount), Math.Max(bufZ.TickCount, bufU.TickCount)), Math.Max(bufV.TickCount, bufW.TickCount)), WriteCount = 0, Points = new PointXYZUVW?[traceXSamplesPerBlock]
                    };
                }
                else
                {
                    // Taking the block out of the pool keeps its buffers from being released; its
                    // points are rebuilt only if the newest tick count has moved.
                    unusedBlocks.Remove(block);
                    int newTimeStamp = Math.Max(Math.Max(Math.Max(bufX.TickCount, bufY.TickCount), Math.Max(bufZ.TickCount, bufU.TickCount)), Math.Max(bufV.TickCount, bufW.TickCount));
                    if (newTimeStamp != block.TimeStamp)
                    {
                        block.TimeStamp = newTimeStamp;
                        blockChanged = true;
                    }
                }
                // A rebuild resets the block's extents and rewrites every point.
                // LastRealPointIndex ends at the last sample where all six values exist, or at 0
                // if there is none.
                if (blockChanged)
                {
                    block.WriteCount++;
                    block.Extents.Reset();
                    block.LastRealPointIndex = 0;
                    var points = block.Points;

                    // A sample missing in any one of the six buffers becomes a null point and is
                    // left out of the extents; for example, if W is null at index 10, then
                    // points[10] is null.
                    for (int i = 0; i < traceXSamplesPerBlock; i++)
                    {
                        var valueX = bufX[i];
                        if (!valueX.HasValue) { points[i] = null; continue; }
                        var valueY = bufY[i];
                        if (!valueY.HasValue) { points[i] = null; continue; }
                        var valueZ = bufZ[i];
                        if (!valueZ.HasValue) { points[i] = null; continue; }
                        var valueU = bufU[i];
                        if (!valueU.HasValue) { points[i] = null; continue; }
                        var valueV = bufV[i];
                        if (!valueV.HasValue) { points[i] = null; continue; }
                        var valueW = bufW[i];
                        if (!valueW.HasValue) { points[i] = null; continue; }

                        // Only X, Y and Z form the position and feed the extents; U, V and W are
                        // stored as raw values, with no scale or offset applied here.
                        var vec3 = new Vector3((float)valueX.Value, (float)valueY.Value, (float)valueZ.Value);
                        block.Extents.Update(ref vec3);
                        block.LastRealPointIndex = i;
                        points[i] = new PointXYZUVW { XYZ = vec3, U = (float)valueU.Value, V = (float)valueV.Value, W = (float)valueW.Value };
                    }
                }
                // Every block kept this pass, whether reused or new, is added to the trace and
                // widens its overall extents.
                _controlPointBlocks.Add(block);
                _extents.Update(block.Extents);
            }
            }
            finally
            {
                // Blocks left over are no longer part of the trace, so the buffers they hold are released.
                foreach (var unused in unusedBlocks)
                {
                    // Gives back the reference this block took on each of its six buffers.
                    unused.SourceX.Release();
                    unused.SourceY.Release();
                    unused.SourceZ.Release();
                    unused.SourceU.Release();
                    unused.SourceV.Release();
                    unused.SourceW.Release();
                }
            }
        }
    }
}
