/*
 * Builds the point data for a 3D trace whose X, Y and Z come from three consecutive 2D scope
 * traces, starting at LeadTraceIndex. Under the traces' locks it snapshots their sample buffers.
 * It then checks that they agree on sample count, time base and sample rate, and turns each
 * matching triple of buffers into a ControlPointsBlockXYZ of nullable points. Blocks from the
 * previous update are reused when they refer to the same three buffers, and their points are
 * rebuilt only when the buffers' tick counts change. Blocks not reused release the buffer
 * references they took with AddRef.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// The three buffers a block's points were built from; their identity is the key for reusing
    /// the block on the next update.
    /// </summary>
    class ControlPointsBlockXYZ : ControlPointsBlockBase<SharpDX.Vector3>
    {
        public ScopeDataSet.CycleBuffer SourceX;

        public ScopeDataSet.CycleBuffer SourceY;

        public ScopeDataSet.CycleBuffer SourceZ;
    }

    class Scope3DTraceXYZ : Scope3DTraceBase<ControlPointsBlockXYZ, SharpDX.Vector3>
    {
        private ScopeDataSet _valuesX = new ScopeDataSet();
        private ScopeDataSet _valuesY = new ScopeDataSet();
        private ScopeDataSet _valuesZ = new ScopeDataSet();

        public Scope3DTraceXYZ(Scope3DView view, int leadTraceIndex)
            : base(view, leadTraceIndex)
        {
        }

        public override IRenderTarget CreateRenderTarget(I3DEngine engine)
        {
            return new Scope3DRenderTraceXYZ(this, engine);
        }

        public override void UpdateTraceData()
        {
            // The whole method does nothing unless _needUpdate is set; it clears the flag before
            // any early return.
            if (!_needUpdate)
            {
                return;
            }
            _needUpdate = false;

            _writeID++;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            var traces = _view.View2D;

            traces.VerifyAccess();

            List<ControlPointsBlockXYZ> oldControlBlocks = new List<ControlPointsBlockXYZ>();
            // Blocks found in oldControlBlocks can be reused below. Whatever remains when the
            // method exits, including through an early return, is released in the finally block.
            ClearControlPointBlocks(oldControlBlocks);
            try
            {

            var traceX = traces.GetTrace(LeadTraceIndex);
            if (traceX == null)
            {
                return;
            }

            var traceY = traces.GetTrace(LeadTraceIndex + 1);
            if (traceY == null)
            {
                return;
            }

            var traceZ = traces.GetTrace(LeadTraceIndex + 2);
            if (traceZ == null)
            {
                return;
            }

            // Locks are taken in X, Y, Z order and held only while copying into the private data
            // sets, so the rest of the method works on a stable snapshot.
            lock (traceX.Values)
            {
                lock (traceY.Values)
                {
                    lock (traceZ.Values)
                    {
                        traceX.Values.CopyTo(_valuesX);
                        traceY.Values.CopyTo(_valuesY);
                        traceZ.Values.CopyTo(_valuesZ);
                    }
                }
            }


            int numSamplesPerBlock = _valuesX.NumSamples;
            int valuesXBuffCount = _valuesX.NumBuffersWithData;
            if (numSamplesPerBlock == 0 || valuesXBuffCount == 0)
            {
                return;
            }

            int valuesYBuffCount = _valuesY.NumBuffersWithData;
            // The three axes are paired sample by sample, so all three must have the same number
            // of samples per buffer.
            if (_valuesY.NumSamples != numSamplesPerBlock || valuesYBuffCount == 0)
            {
                return;
            }

            int valuesZBuffCount = _valuesZ.NumBuffersWithData;
            if (_valuesZ.NumSamples != numSamplesPerBlock || valuesZBuffCount == 0)
            {
                return;
            }

            // Only buffer indices present in all three traces can form points; for example, buffer
            // counts 5, 4 and 6 give 4.
            int numBuffersToSynchronize = Math.Min(valuesXBuffCount, Math.Min(valuesYBuffCount, valuesZBuffCount));

            bool allTimeBased = traceX.IsTimeBasedTrace && traceY.IsTimeBasedTrace && traceZ.IsTimeBasedTrace;
            bool noneTimeBased = !traceX.IsTimeBasedTrace && !traceY.IsTimeBasedTrace && !traceZ.IsTimeBasedTrace;

            // Time-based and non-time-based traces are not combined into one trace.
            if (!allTimeBased && !noneTimeBased)
            {
                //if we get here most likely something went wrong or not yet fully set up.
                return;
            }

            double firstTraceRate = traceX.SamplesPerSecond;
            // Returns when Z's rate differs from X's, or, with time-based traces, when Y's rate
            // does.
            if ((allTimeBased && firstTraceRate != traceY.SamplesPerSecond) || firstTraceRate != traceZ.SamplesPerSecond)
            {
                return;
            }

            // Time-based traces use every buffer in history. Otherwise only the last shared buffer
            // is used: with 4 buffers, only index 3.
            int first = allTimeBased ? 0 : numBuffersToSynchronize - 1;
            for (int bufferIndex = first; bufferIndex < numBuffersToSynchronize; bufferIndex++)
            {
                var bufX = _valuesX[bufferIndex];
                var bufY = _valuesY[bufferIndex];
                var bufZ = _valuesZ[bufferIndex];

                bool buffersChanged = false;

                // Reuse needs all three buffer references to match; any other combination gets a
                // new block.
                var block = oldControlBlocks.FirstOrDefault(b => b.SourceX == bufX && b.SourceY == bufY && b.SourceZ == bufZ);
                if (block == null)
                {
                    buffersChanged = true;

                    // Each new block holds a reference on its buffers until the block is left
                    // unused and released in the finally block.
                    bufX.AddRef();
                    bufY.AddRef();
                    bufZ.AddRef();

                    block = new ControlPointsBlockXYZ()
                    {
                        SourceX = bufX,
                        SourceY = bufY,
                        SourceZ = bufZ,
                        BlockIndex = allTimeBased ? _valuesX.CountOfBuffersInHistory + bufferIndex : 0,
                        TimeStamp = Math.Max(bufX.TickCount, Math.Max(bufY.TickCount, bufZ.TickCount)),
                        WriteCount = 0,
                        Points = new SharpDX.Vector3?[numSamplesPerBlock]
                    };
                }
                else
                {
                    oldControlBlocks.Remove(block);

                    // The latest tick count of the three buffers; a change means new data arrived
                    // in a reused buffer.
                    int timeStamp = Math.Max(bufX.TickCount, Math.Max(bufY.TickCount, bufZ.TickCount));
                    if (timeStamp != block.TimeStamp)
                    {
                        block.TimeStamp = timeStamp;
                        buffersChanged = true;
                    }
                }

                if (buffersChanged)
                {
                    block.WriteCount++;

                    var points = block.Points;

                    block.Extents.Reset();
                    block.LastRealPointIndex = 0;

                    // A point exists only where all three axes have a sample. For example, if
                    // sample 3 has X but no Y, points[3] is null. LastRealPointIndex ends at the
                    // last complete point and is 0 if none.
                    for (int sampleIndex = 0; sampleIndex < numSamplesPerBlock; sampleIndex++)
                    {
                        var tvxOpt = bufX[sampleIndex];
                        if (!tvxOpt.HasValue)
                        {
                            points[sampleIndex] = null;
                            continue;
                        }

                        var tvyOpt = bufY[sampleIndex];
                        if (!tvyOpt.HasValue)
                        {
                            points[sampleIndex] = null;
                            continue;
                        }

                        var tvzOpt = bufZ[sampleIndex];
                        if (!tvzOpt.HasValue)
                        {
                            points[sampleIndex] = null;
                            continue;
                        }

                        var pt = new SharpDX.Vector3((float)tvxOpt.Value, (float)tvyOpt.Value, (float)tvzOpt.Value);

                        block.LastRealPointIndex = sampleIndex;
                        block.Extents.Update(ref pt);

                        points[sampleIndex] = pt;
                    }
                }

                // Every synchronized block is re-added and merged into the trace extents, changed
                // or not.
                _controlPointBlocks.Add(block);
                _extents.Update(block.Extents);
            }
            }
            finally
            {
                // Blocks left over are no longer part of the trace, so the buffers they hold are released.
                foreach (var unused in oldControlBlocks)
                {
                    unused.SourceX.Release();
                    unused.SourceY.Release();
                    unused.SourceZ.Release();
                }
            }
        }
    };
}
