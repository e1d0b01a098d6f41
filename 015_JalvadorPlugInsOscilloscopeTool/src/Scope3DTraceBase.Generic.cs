/*
 * Provides the generic middle layer for 3D scope traces. It has a block type holding nullable
 * points with change counters, and a trace base that keeps a list of such blocks, listens to the
 * 2D scope view, and turns its events into update flags and scale recalculation. A trace covers
 * the 2D traces from LeadTraceIndex through the NumTracesPerGroup traces starting there, and the
 * first three give X, Y and Z. Subclasses fill the block list in UpdateTraceData, which renderers
 * call before reading ControlPointBlocks.
 */
using System;
using System.Collections.Generic;
using SharpDX;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    internal abstract class ControlPointsBlockBase<TPoint>
        where TPoint : struct
    {
        /// <summary>
        /// TimeStamp and WriteCount are compared against pooled instance data to decide whether a
        /// block must be rebuilt.
        /// </summary>
        public int TimeStamp;
        public int WriteCount;

        public int BlockIndex;

        /// <summary>
        /// A null entry marks a gap in the trace.
        /// </summary>
        public TPoint?[] Points;

        /// <summary>
        /// Upper bound for iterating over Points; renderers also cap it at the array end.
        /// </summary>
        public int LastRealPointIndex;

        public readonly Jalvador.Lib3D.Extents3D Extents;

        public ControlPointsBlockBase()
        {
            Extents = new Jalvador.Lib3D.Extents3D();
        }
    }

	internal abstract class Scope3DTraceBase<TControlPointsBlock, TPoint> : Scope3DTraceBase
		where TControlPointsBlock : ControlPointsBlockBase<TPoint>
		where TPoint : struct
	{
		public Scope3DTraceBase(Scope3DView view, int leadTraceIndex)
			: base(view, leadTraceIndex)
		{
			ScopeView scopeView = _view.View2D;
			// Starts hidden if the lead 2D trace is invisible; later visibility changes arrive
			// through Trace2D_PropertyChanged.
			Hidden = !scopeView.GetTrace(leadTraceIndex).IsVisible;

			// Dispose removes these three subscriptions, so the two lists must stay in step.
			scopeView.TracePropertyChanged += Trace2D_PropertyChanged;
			scopeView.TraceValuesChanged += Trace2D_ValuesChanged;
			scopeView.PropertyChanged += View_PropertyChanged;

			UpdateScales();
		}

		public override void Dispose()
		{
			ScopeView scopeView = _view.View2D;
			scopeView.TracePropertyChanged -= Trace2D_PropertyChanged;
			scopeView.TraceValuesChanged -= Trace2D_ValuesChanged;
			scopeView.PropertyChanged -= View_PropertyChanged;

			base.Dispose();
		}

		private void Trace2D_ValuesChanged(ScopeView.ScopeTrace sender, ScopeView.TraceValuesChangedEventArgs e)
		{
            // Reacts only to traces in this group; for example, lead 6 with 6 traces per group
            // covers indices 6 to 11.
            if (e.TraceIndex >= LeadTraceIndex && e.TraceIndex < LeadTraceIndex + _view.View2D.NumTracesPerGroup)
            {
                _needUpdate = true;
                SetModified();
            }
        }

        public abstract void UpdateTraceData();

		private void Trace2D_PropertyChanged(object sender, ScopeView.TracePropertyChangedEventArgs e)
		{
			if (e.TraceIndex >= LeadTraceIndex && e.TraceIndex < LeadTraceIndex + _view.View2D.NumTracesPerGroup)
			{
                switch (e.PropertyName)
                {
                    case "IsVisible":
						// Only the lead trace's visibility hides or shows the 3D trace.
						if (e.TraceIndex == LeadTraceIndex)
							Hidden = !_view.View2D.GetTrace(LeadTraceIndex).IsVisible;
                        break;
                    case "SamplesPerSecond":
                    case "IsTimeBasedTrace":
                    case "SamplesPerBlock":
                        _needUpdate = true;
                        SetModified();
                        break;
                    case "LockRanges":
                    case "Range":
                    case "Offset":
                    case "IsInDegrees":
                        UpdateScales();
                        break;
                }
            }
        }

        public List<TControlPointsBlock> ControlPointBlocks { get { return _controlPointBlocks; } }
		protected List<TControlPointsBlock> _controlPointBlocks = new List<TControlPointsBlock>();

		private void View_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Mode":
					// Existing blocks are discarded on a mode change and rebuilt from scratch.
					ClearControlPointBlocks();
					_needUpdate = true;
					SetModified();
					break;
				case "GridCount":
					UpdateScales();
					_needUpdate = true;
					SetModified();
					break;
			}
		}

		protected virtual void UpdateScales()
		{
			ScopeView scopeView = _view.View2D;

			ScopeView.ScopeTrace traceX = scopeView.GetTrace(LeadTraceIndex);
			if (traceX == null)
				return;
			ScopeView.ScopeTrace traceY = scopeView.GetTrace(LeadTraceIndex + 1);
			if (traceY == null)
				return;
			ScopeView.ScopeTrace traceZ = scopeView.GetTrace(LeadTraceIndex + 2);
			if (traceZ == null)
				return;

			float xChannelOffset = (float)traceX.Offset;
			float yChannelOffset = (float)traceY.Offset;
			float zChannelOffset = (float)traceZ.Offset;
			Offset = new Vector3(xChannelOffset, yChannelOffset, zChannelOffset);

			float xChannelRange = (float)traceX.Range;
			// With LockRanges set on the X trace, Y and Z use the X range.
			float yChannelRange = (float)(traceX.LockRanges ? xChannelRange : traceY.Range);
			float zChannelRange = (float)(traceX.LockRanges ? xChannelRange : traceZ.Range);

			// Scale maps a channel's range across all grid divisions to 1. Range 2 with GridCount
			// 5 gives 0.1, and a zero or negative range gives 0 rather than a division.
			float xChannelScale = xChannelRange > 0f ? 1f / (xChannelRange * scopeView.GridCount) : 0f;
			float yChannelScale = yChannelRange > 0f ? 1f / (yChannelRange * scopeView.GridCount) : 0f;
			float zChannelScale = zChannelRange > 0f ? 1f / (zChannelRange * scopeView.GridCount) : 0f;
			Scale = new Vector3(xChannelScale, yChannelScale, zChannelScale);
		}

		protected void ClearControlPointBlocks(List <TControlPointsBlock> copyToBuffer = null)
		{
			_view.View2D.VerifyAccess();

            // Callers can collect the old blocks before the list is cleared; extents are reset
            // along with it.
            if (copyToBuffer != null)
                copyToBuffer.AddRange(_controlPointBlocks);
			_controlPointBlocks.Clear();
			
			_extents.Reset();
		}
	}
}
