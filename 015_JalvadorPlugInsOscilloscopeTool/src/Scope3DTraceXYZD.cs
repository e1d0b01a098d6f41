using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;

using SharpDX;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// Trace built from four consecutive 2D traces starting at LeadTraceIndex: X, Y, Z give the
    /// point position and the fourth gives the extra value D.
    /// </summary>
    class Scope3DTraceXYZD : Scope3DTraceBase<ControlPointsBlockXYZD, PointXYZD>
    {
        private float _offsetD;
        private float _scaleD;

        public float OffsetD
        {
            get => _offsetD;
            private set
            {
                // Setting an equal value does nothing, so repeated UpdateScales calls with
                // unchanged source settings raise no change notification.
                if (_offsetD != value)
                {
                    _offsetD = value;
                    SetModified();
                    RaiseScaleOrOffsetChanged();
                }
            }
        }
        
        public float ScaleD
        {
            get => _scaleD;
            private set
            {
                if (_scaleD != value)
                {
                    _scaleD = value;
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
        private ScopeDataSet _valuesD = new ScopeDataSet();

        public Scope3DTraceXYZD (Scope3DView view, int leadTraceIndex)
            : base(view, leadTraceIndex)
        {
        }

        public override IRenderTarget CreateRenderTarget(I3DEngine engine) => new Scope3DRenderTraceXYZD(this, engine);

        // The caller guarantees we are not executing on the UI thread, so waiting on it will not cause deadlock.
        protected override void UpdateScales()
        {
            base.UpdateScales();

            var view2D = _view.View2D;
            // D is read from the fourth source trace; the X, Y, Z scales are left to the base
            // class.
            var sourceTraceD = view2D.GetTrace(LeadTraceIndex + 3);
            if (sourceTraceD == null) return;

            // Offset and scale are rarely changed - most updates just change the points.
            // These runs-on-demand calculations are stored in the cache so the main render loop will use the stored values instead, allowing its loop to be tighter/faster.
            float offsetD = (float)sourceTraceD.Offset;
            float rangeD = (float)sourceTraceD.Range;
            // A zero or negative range yields a scale of 0 instead of a division by zero. Example:
            // range 4 gives scale 0.25.
            float scaleD = rangeD > 0 ? 1f / rangeD : 0;

            OffsetD = offsetD;
            ScaleD = scaleD;
        }

        // The caller guarantees we are not executing on the UI thread, so waiting on it will not cause deadlock.
        public override void UpdateTraceData()
        {
            // The flag is cleared before any early return, so a missing trace or mismatched data
            // skips this update until the flag is set again.
            if (!_needUpdate) return;
            _needUpdate = false;

            _writeID++;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            var view2D = _view.View2D;

            // Every block from the last pass is moved here; blocks still backed by the same
            // buffers are taken back out and reused, and only the ones left over drop out of the
            // trace.
            List<ControlPointsBlockXYZD> unusedBlocks = new List<ControlPointsBlockXYZD>();
            ClearControlPointBlocks(unusedBlocks);
            try
            {


            var sourceTraceX = view2D.GetTrace(LeadTraceIndex);
            if (sourceTraceX == null) return;
            var sourceTraceY = view2D.GetTrace(LeadTraceIndex + 1);
            if (sourceTraceY == null) return;
            var sourceTraceZ = view2D.GetTrace(LeadTraceIndex + 2);
            if (sourceTraceZ == null) return;
            var sourceTraceD = view2D.GetTrace(LeadTraceIndex + 3);
            if (sourceTraceD == null) return;

            lock (sourceTraceX.Values)
                lock (sourceTraceY.Values)
                    lock (sourceTraceZ.Values)
                        lock (sourceTraceD.Values)
                        {
                            // Take a copy of the data to operate on, so we can release the lock to the UI thread.
                            // It's important to do this as one operation (instead of leg by leg) so all legs are synchronized.
                            sourceTraceX.Values.CopyTo(_valuesX);
                            sourceTraceY.Values.CopyTo(_valuesY);
                            sourceTraceZ.Values.CopyTo(_valuesZ);
                            sourceTraceD.Values.CopyTo(_valuesD);
                        }

            int traceXSamplesPerBlock = _valuesX.NumSamples;
            int traceXBufferCount = _valuesX.NumBuffersWithData;
            // Every source must hold data with the same sample count as X, otherwise the
            // sample-by-sample pairing below would go out of step.
            if (traceXSamplesPerBlock == 0 || traceXBufferCount == 0)
                return;

            int traceYBufferCount = _valuesY.NumBuffersWithData;
            if (_valuesY.NumSamples != traceXSamplesPerBlock || traceYBufferCount == 0)
                return;

            int traceZBufferCount = _valuesZ.NumBuffersWithData;
            if (_valuesZ.NumSamples != traceXSamplesPerBlock || traceZBufferCount == 0)
                return;

            int traceDBufferCount = _valuesD.NumBuffersWithData;
            if (_valuesD.NumSamples != traceXSamplesPerBlock || traceDBufferCount == 0)
                return;

            // We will perform ValuesPerBlock samples for each buffer with data, we must make sure all operands exist for the number of operations we will perform.
            int numOperations = Math.Min(Math.Min(traceXBufferCount, traceYBufferCount), Math.Min(traceZBufferCount, traceDBufferCount));

            bool timeBased1 = sourceTraceX.IsTimeBasedTrace;
            bool timeBased2 = sourceTraceY.IsTimeBasedTrace;
            bool timeBased3 = sourceTraceZ.IsTimeBasedTrace;
            bool timeBased4 = sourceTraceD.IsTimeBasedTrace;
            bool timeBased = timeBased1 && timeBased2 && timeBased3 && timeBased4;
            bool freqBased = !timeBased1 && !timeBased2 && !timeBased3 && !timeBased4;
            // Time-based and frequency-based traces cannot be mixed; all four must be of the same
            // kind.
            if (!timeBased && !freqBased)
                return;

            double samplesPerSecond = sourceTraceX.SamplesPerSecond;
            // The timeBased condition applies only to the Y comparison; Z and D are compared
            // whatever the trace kind.
            if ((timeBased && samplesPerSecond != sourceTraceY.SamplesPerSecond) || (samplesPerSecond != sourceTraceZ.SamplesPerSecond) || (samplesPerSecond != sourceTraceD.SamplesPerSecond))
                return;

            // Time-based traces draw every buffer with data, while frequency-based traces draw
            // only the last one.
            int startBufferIndex = (timeBased) ? 0 : numOperations - 1;
            for (int bufferIndex = startBufferIndex; bufferIndex < numOperations; bufferIndex++)
            {
                var bufX = _valuesX[bufferIndex];
                var bufY = _valuesY[bufferIndex];
                var bufZ = _valuesZ[bufferIndex];
                var bufD = _valuesD[bufferIndex];

                bool blockChanged = false;
                // A block is reused only if all four source buffers are the same instances it was
                // built from.
                var block = unusedBlocks.FirstOrDefault(b => b.SourceX == bufX && b.SourceY == bufY && b.SourceZ == bufZ && b.SourceD == bufD);
                if (block == null)
                {
                    blockChanged = true;
                    // Each buffer now referenced by a new block gets one AddRef.
                    bufX.AddRef();
                    bufY.AddRef();
                    bufZ.AddRef();
                    bufD.AddRef();
                    // Time-based blocks are numbered by their place in the whole history;
                    // frequency blocks always get 0.
                    block = new ControlPointsBlockXYZD { SourceX = bufX, SourceY = bufY, SourceZ = bufZ, SourceD = bufD, BlockIndex = (timeBased ? _valuesX.CountOfBuffersInHistory + bufferIndex : 0),
                        TimeStamp = Math.Max(Math.Max(bufX.TickCount, bufY.TickCount), Math.Max(bufZ.TickCount, bufD.TickCount)), WriteCount = 0, Points = new PointXYZD?[traceXSamplesPerBlock] };
                }
                else
                {
                    unusedBlocks.Remove(block);
                    // The block's time stamp is the newest tick count of its four buffers; a
                    // change means new data was written into the same buffers.
                    int newTimeStamp = Math.Max(Math.Max(bufX.TickCount, bufY.TickCount), Math.Max(bufZ.TickCount, bufD.TickCount));
                    if (newTimeStamp != block.TimeStamp)
                    {
                        block.TimeStamp = newTimeStamp;
                        blockChanged = true;
                    }
                }
                if (blockChanged)
                {
                    block.WriteCount++;
                    block.Extents.Reset();
                    block.LastRealPointIndex = 0;
                    var points = block.Points;

                    for (int i = 0; i < traceXSamplesPerBlock; i++)
                    {
                        var valueX = bufX[i];
                        // A sample missing from any channel makes the whole point null, so the
                        // renderer gets a gap there.
                        if (!valueX.HasValue) { points[i] = null; continue; }
                        var valueY = bufY[i];
                        if (!valueY.HasValue) { points[i] = null; continue; }
                        var valueZ = bufZ[i];
                        if (!valueZ.HasValue) { points[i] = null; continue; }
                        var valueD = bufD[i];
                        if (!valueD.HasValue) { points[i] = null; continue; }

                        var vec3 = new Vector3((float)valueX.Value, (float)valueY.Value, (float)valueZ.Value);
                        // Extents cover only real points; LastRealPointIndex stays 0 if no sample
                        // in the block is complete.
                        block.Extents.Update(ref vec3);
                        block.LastRealPointIndex = i;
                        points[i] = new PointXYZD { XYZ = vec3, D = (float)valueD.Value };
                    }
                }
                _controlPointBlocks.Add(block);
                _extents.Update(block.Extents);
            }
            }
            finally
            {
                // Blocks left over are no longer part of the trace, so the buffers they hold are released.
                foreach (var unused in unusedBlocks)
                {
                    unused.SourceX.Release();
                    unused.SourceY.Release();
                    unused.SourceZ.Release();
                    unused.SourceD.Release();
                }
            }
        }
    }
}
