/*
 * Draws a group of six scope traces as a 3D trail. X, Y and Z give each sample's position, and U,
 * V and W rotate a small cross-section figure drawn at selected samples. For each control-point
 * block, UpdateBuffers rebuilds an instance array of transforms, but only when the trace reports
 * new data or a rebuild is forced. It thins out samples that lie too close together on screen and
 * puts the cross-section samples ahead of the rest. Render then draws that array with a point
 * figure and a cross-section figure, splitting ranges at the trigger position and marking the end
 * point and any highlighted sample. Settings changes come back as colour updates, height updates
 * or a forced rebuild, and BuildRenderObjects and DestroyRenderObjects manage the device
 * resources.
 */
using SharpDX;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;
using static Jalvador.PlugIns.OscilloscopeTool.Scope3DRenderTraceHelper;

namespace Jalvador.PlugIns.OscilloscopeTool
{
	internal class Scope3DRenderTraceXYZUVW :
		Scope3DRenderTraceBase<Scope3DTraceXYZUVW, InstanceDataXYZUVW, ControlPointsBlockXYZUVW, PointXYZUVW>
	{
		/// <summary>
		/// Figure drawn at every kept sample; CreateRenderFigures replaces it each time it runs.
		/// </summary>
		private FigureRenderHelper _renderHelperPoint;
		/// <summary>
		/// Figure drawn only at cross-section samples and oriented by U, V and W; UpdateCSHeight
		/// sets its height.
		/// </summary>
		private FigureRenderHelper _renderHelperCS;
		/// <summary>
		/// UpdateMaterials overwrites the three factors from the view settings but never sets
		/// SpecularPower, so that value stays 96.
		/// </summary>
		private MaterialFactors _materialFactors = new MaterialFactors()
		{
			AmbientFactor = 1f,
			DiffuseFactor = 1f,
			SpecularFactor = 1f,
			SpecularPower = 96f
		};

		/// <summary>
		/// Scratch record for each kept sample: the offset and scaled position, plus the offset and
		/// scaled U, V and W angles that later feed the rotation matrices.
		/// </summary>
		private struct XYZUVW
		{
			public float x, y, z, u, v, w;
		}

		public Scope3DRenderTraceXYZUVW(Scope3DTraceXYZUVW trace, I3DEngine engine)
			: base(trace, engine)
		{
			// The figures must exist before UpdateCSHeight runs, because it calls into the
			// cross-section helper directly.
			CreateRenderFigures();

			UpdateMaterials();
			UpdateCSHeight();
		}

		protected override void View3DSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.View3DSettings_PropertyChanged(sender, e);

			switch(e.PropertyName)
			{
				case "UseRGBForUVWColors":
					// Only colours depend on this flag, so no buffer rebuild is requested.
					DeferredUpdateMaterials();
					break;
				case "SkipDistanceUVW":
					// The skip distance decides which samples become cross sections, so the next
					// UpdateBuffers must rebuild every block even though no data changed.
					_forceUpdate = true;
					break;
				case "sizeUVW":
					UpdateCSHeight();
					break;
			}
		}

		protected override void View2DSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.View2DSettings_PropertyChanged(sender, e);

			switch (e.PropertyName)
			{
				case "sizeDataPoint":
					// The data point size is the divisor in UpdateCSHeight, so the cross-section
					// height is recomputed here as well.
					UpdateCSHeight();
					break;
			}
		}

		public override void Dispose()
		{
			// Helpers are released before the base disposal; the null-conditional calls skip a
			// helper that was never created.
			_renderHelperCS?.Dispose();
			_renderHelperPoint?.Dispose();

			base.Dispose();
		}

		protected override void CreateRenderFigures()
		{
			// The previous helpers are disposed first so that replacing them does not leave their
			// device resources behind.
			_renderHelperPoint?.Dispose();
			_renderHelperCS?.Dispose();

			// Smooth figures use a sphere and a cone. Otherwise an octahedron and a pyramid are
			// used, in their indexed variants when the device lacks non-indexed instancing.
			if (_trace.View.Settings.SmoothRenderFigures)
			{
				_renderHelperPoint = new FigureRenderHelperSpherePoint<InstanceTransform>(Device);
				_renderHelperCS = new FigureRenderHelperConeCS(Device);
			}
			else
			{
				if (Device.SupportsNonIndexedInstancing)
				{
					_renderHelperPoint = new FigureRenderHelperOctaPoint<InstanceTransform>(Device);
					_renderHelperCS = new FigureRenderHelperPyramidCS(Device);
				}
				else
				{
					_renderHelperPoint = new FigureRenderHelperIndexedOctaPoint<InstanceTransform>(Device);
					_renderHelperCS = new FigureRenderHelperIndexedPyramidCS(Device);
				}
			}

			// Colours are pushed into the newly created helpers.
			UpdateMaterials();
		}

		protected override void UpdateMaterials()
		{
			ScopeView scopeView = _trace.View.View2D;
			// Returns without change while the 2D view or the lead trace is unavailable, so the
			// existing colours are kept.
			if (scopeView == null)
				return;

			ScopeView.ScopeTrace trace = scopeView.GetTrace(_trace.LeadTraceIndex);
			if (trace == null)
				return;

			ViewerSettings viewerSettings = scopeView.Settings;
			Scope3DViewSettings viewSettings = _trace.View.Settings;

			_materialFactors.AmbientFactor = viewSettings.mtrlAmbientFactor;
			_materialFactors.DiffuseFactor = viewSettings.mtrlDiffuseFactor;
			_materialFactors.SpecularFactor = viewSettings.mtrlSpecularFactor;

			var colorPoint = Scope3DHelpers.DrawingColorToColorBGRA(trace.PenColor);
			var colorPointPreTrigger = Scope3DHelpers.DrawingColorToColorBGRA(trace.GetTraceColorBeforeTriggerPosition());
			var colorPointHighlite = Scope3DHelpers.DrawingColorToColorBGRA(trace.GetTraceComplementaryColor());
			var colorEndPoint = Scope3DHelpers.DrawingColorToColorBGRA(viewerSettings.clrEndPoint);
			// Point colours are passed in a fixed order: pen colour, pre-trigger colour,
			// complementary highlight colour, then end-point colour.
			_renderHelperPoint.UpdateColors(new ColorBGRA[] { colorPoint, colorPointPreTrigger, colorPointHighlite, colorEndPoint });

			// U, V and W come from the three traces after X, Y and Z in the group, at the lead
			// index plus 3, 4 and 5.
			var traceU = scopeView.GetTrace(_trace.LeadTraceIndex + 3);
			var traceV = scopeView.GetTrace(_trace.LeadTraceIndex + 4);
			var traceW = scopeView.GetTrace(_trace.LeadTraceIndex + 5);

			// Uses either the shared RGB set or nine colours taken from the U, V and W pens: three
			// normal, three pre-trigger and three complementary, each triple in U, V, W order.
			ColorBGRA[] colorsCS = viewSettings.UseRGBForUVWColors ? Colors_RGB :
				new[]
				{
					Scope3DHelpers.DrawingColorToColorBGRA(traceU.PenColor),
					Scope3DHelpers.DrawingColorToColorBGRA(traceV.PenColor),
					Scope3DHelpers.DrawingColorToColorBGRA(traceW.PenColor),
					Scope3DHelpers.DrawingColorToColorBGRA(ScopeView.ScopeTrace.GetTraceColorBeforeTriggerPosition(traceU.PenColor)),
					Scope3DHelpers.DrawingColorToColorBGRA(ScopeView.ScopeTrace.GetTraceColorBeforeTriggerPosition(traceV.PenColor)),
					Scope3DHelpers.DrawingColorToColorBGRA(ScopeView.ScopeTrace.GetTraceColorBeforeTriggerPosition(traceW.PenColor)),
					Scope3DHelpers.DrawingColorToColorBGRA(ScopeView.ScopeTrace.GetTraceComplementaryColor(traceU.PenColor)),
					Scope3DHelpers.DrawingColorToColorBGRA(ScopeView.ScopeTrace.GetTraceComplementaryColor(traceV.PenColor)),
					Scope3DHelpers.DrawingColorToColorBGRA(ScopeView.ScopeTrace.GetTraceComplementaryColor(traceW.PenColor))
				};
			_renderHelperCS.UpdateColors(colorsCS);

			// Marks the engine modified so the new colours are picked up.
			Engine.SetModified();
		}

		private void UpdateCSHeight()
		{
			// Height is sizeUVW divided by the data point size, with the divisor at least 4 and
			// the result at least 1. For example, sizeUVW 20 with point size 5 gives 4; with point
			// size 2 the divisor becomes 4 and the result is 5.
			_renderHelperCS.UpdateFigureHeight(Math.Max(1f, _trace.View.Settings.sizeUVW / Math.Max(4f, _trace.View.View2D.Settings.sizeDataPoint)));
			Engine.SetModified();
		}

		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			// Instance data is refreshed first; this returns early when nothing changed.
			UpdateBuffers(fp);

			// With no blocks there is nothing to draw, and the inherited states are returned
			// unchanged.
			if (!_instanceData.Any())
				return inheritedStates;

			RenderDevice device = fp.Device;
			device.RestoreStatesExcept(inheritedStates | DeviceState.BlendState | DeviceState.RasterizerState);
			device.WorldTransform = matLocalToWorld;
			device.MaterialFactors = _materialFactors;

			// Only the last block that holds samples gets trigger colouring and an end point;
			// every earlier block is drawn entirely in the pre-trigger style.
			InstanceDataXYZUVW idLast = _instanceData.LastOrDefault(id => id.PointCount > 0);

			if (_instanceData.Any(id => id.PointCount > 0))
			{
				for (int iid = 0, numIDs = _instanceData.Count; iid < numIDs; iid++)
				{
					InstanceDataXYZUVW id = _instanceData[iid];

					int numP = id.PointCount;
					int numPPreT = id.PointCountPreTrigger;
					// Blocks with no kept samples, or lying outside the view, are skipped.
					if (numP != 0 && !IsDataOutsideView(id, fp))
					{
						// Instance layout from UpdateBuffers: indices 0 to numCS-1 are
						// cross-section samples in kept order, and numCS to numP-1 are the
						// remaining samples in kept order. The two pre-trigger counts split each
						// of these ranges.
						int numCS = id.CSCount;
						int numCSPreT = id.CSCountPreTrigger;
						id.PointsBuffer.SetCurrent(1);

						_renderHelperPoint.SetLayoutAndBuffers();
						if (!ReferenceEquals(id, idLast))
						{
							// In front of trigger pos
							_renderHelperPoint.DrawInstanced(0, numP, DrawMode.BeforeTrigger);
						}
						else
						{
							// With cross sections, the end point is the last cross-section
							// instance when the final kept sample was a cross section, and the
							// last instance otherwise. It is drawn again in end-point style after
							// its normal draw.
							if (numCS > 0)
							{
								// Before Trigger
								if (numCSPreT > 0)
								{
									_renderHelperPoint.DrawInstanced(0, numCSPreT, DrawMode.BeforeTrigger);

									// After Trigger
									_renderHelperPoint.DrawInstanced(numCSPreT, numCS - numCSPreT, DrawMode.Normal);
								}
								else
								{
									// In front of trigger pos only
									_renderHelperPoint.DrawInstanced(0, numCS, DrawMode.Normal);
								}

								// Before Trigger
								if (numPPreT > 0)
								{
									// PointCountPreTrigger is an instance index inside the
									// non-cross-section range, so its pre-trigger part starts at
									// numCS. For example, numCS 3, numPPreT 7 and numP 12 draw
									// instances 3 to 6 as pre-trigger and 7 to 11 as normal.
									_renderHelperPoint.DrawInstanced(numCS, numPPreT - numCS, DrawMode.BeforeTrigger);

									// After Trigger
									_renderHelperPoint.DrawInstanced(numPPreT, numP - numPPreT, DrawMode.Normal);
								}
								else
								{
									// In front of trigger pos only
									_renderHelperPoint.DrawInstanced(numCS, numP - numCS, DrawMode.Normal);
								}

								// Draw endpoint
								_renderHelperPoint.DrawInstanced((id.EndPointIndexHasCS ? numCS : numP) - 1, 1, DrawMode.EndPoint);
							}
							else
							{
								// There is no vector for this signal
								// Before Trigger

								if (numPPreT > 0)
								{
									// Without cross sections, the last instance is held back from
									// the normal ranges and drawn once as the end point.
									_renderHelperPoint.DrawInstanced(0, numPPreT, DrawMode.BeforeTrigger);

									// After trigger
									_renderHelperPoint.DrawInstanced(numPPreT, numP - 1 - numPPreT, DrawMode.Normal);
								}
								else
								{
									// In front of trigger pos only
									_renderHelperPoint.DrawInstanced(0, numP - 1, DrawMode.Normal);
								}

								// Draw endpoint
								_renderHelperPoint.DrawInstanced(numP - 1, 1, DrawMode.EndPoint);
							}
						}

						// The cross-section figure reads the same instance buffer but only its
						// first numCS transforms, which are the cross-section samples.
						if (numCS > 0)
						{
							_renderHelperCS.SetLayoutAndBuffers();
							if (!ReferenceEquals(id, idLast))
							{
								// In front of trigger pos
								_renderHelperCS.DrawInstanced(0, numCS, DrawMode.BeforeTrigger);
							}
							else
							{
								if (numCSPreT > 0)
								{
									// Before Trigger
									_renderHelperCS.DrawInstanced(0, numCSPreT, DrawMode.BeforeTrigger);

									// After Trigger
									_renderHelperCS.DrawInstanced(numCSPreT, numCS - numCSPreT, DrawMode.Normal);
								}
								else
								{
									// In front of trigger pos only
									_renderHelperCS.DrawInstanced(0, numCS, DrawMode.Normal);
								}
							}
						}

						// The highlight applies only to the block that was hit, and only while the
						// stored index is still below its point count. The sample is then redrawn
						// with both figures.
						if (_highlightedPointIndex >= 0
							&& ReferenceEquals(_highlightedInstanceData, id)
							&& _highlightedPointIndex < id.PointCount)
						{
							id.PointsBuffer.SetCurrent(1);

							_renderHelperCS.SetLayoutAndBuffers();
							_renderHelperCS.DrawInstanced(_highlightedPointIndex, 1, DrawMode.Highlighted);

							_renderHelperPoint.SetLayoutAndBuffers();
							_renderHelperPoint.DrawInstanced(_highlightedPointIndex, 1, DrawMode.Highlighted);
						}
					}
				}
			}

			return inheritedStates;
		}

		/// <summary>
		/// Rebuilds the per-block instance transforms from the trace's control-point blocks. Each
		/// kept sample becomes one instance, and cross-section samples come first so that both
		/// figure helpers can share one buffer.
		/// </summary>
		private void UpdateBuffers(IFrameParameters fp)
		{
			// The flag is consumed here, so a forced rebuild applies to one pass only.
			bool forceUpdate = _forceUpdate;
			_forceUpdate = false;

			// Skips all work when no rebuild is forced, the trace does not flag an update, and its
			// WriteID matches the last one seen.
			if (!forceUpdate && !_trace.NeedUpdate && _trace.WriteID == _lastWriteID)
			{
				return;
			}

			// Trace data is refreshed before the blocks are read, and the WriteID recorded here
			// becomes the next point of comparison.
			_trace.UpdateTraceData();
			_lastWriteID = _trace.WriteID;

			// A forced rebuild can reorder instances, so a stored highlight index may no longer
			// match its sample.
			if (forceUpdate)
				ResetHighlightInfo();

			var blocks = _trace.ControlPointBlocks;
			if (!blocks.Any())
			{
				// With no blocks, the current instance data goes back to the pool and nothing
				// remains to draw.
				_instanceData.MoveCurrentToFreePool();
				return;
			}

			ScopeView scopeView2D = _trace.View.View2D;
			Vector3 o = _trace.Offset;
			Vector3 s = _trace.Scale;
			float su = _trace.ScaleU;
			float sv = _trace.ScaleV;
			float sw = _trace.ScaleW;
			float eu = _trace.OffsetU;
			float ev = _trace.OffsetV;
			float ew = _trace.OffsetW;
			ICameraParameters camPara = fp.CameraParameters;

			int triggerPosition = _trace.View.View2D.ScopeTriggerPosition;

			// Pixel distances are converted to world units. Points are at least 4 pixels wide,
			// samples closer than 1.5 pixels are thinned, and cross sections need SkipDistanceUVW
			// (at least 1) times that gap, so SkipDistanceUVW 10 gives 15 pixels.
			float worldSizePerPixel = camPara.PixelToWorldScale;
			float worldPointSize = Math.Max(4f, scopeView2D.Settings.sizeDataPoint) * worldSizePerPixel;
			float skipDistance = 1.5f * worldSizePerPixel;
			float skipDistanceU = Math.Max(1f, _trace.View.Settings.SkipDistanceUVW) * skipDistance;

			// Threshold on the change in any scaled U, V or W value since the last cross section.
			const float CSDiffThreshold = 0.2617994f;

			// Scratch arrays, sized by the first block rebuilt in this call. The first half of
			// rawToDs holds kept-sample indices, with cross sections filled from the front and the
			// others from the back. Its second half maps each kept-sample index to its position in
			// block.Points.
			int[] rawToDs = null;
			XYZUVW[] xyzuvw = null;

			// lastPoint, isFirstCS and the last cross-section values carry over from one block to
			// the next within the loop.
			Vector3? lastPoint = null;
			// Trigger splitting happens only when the trace has a single block.
			bool isOff = blocks.Count == 1;
			bool isFirstCS = true;

			Vector3 lastCSCenter = Vector3.Zero;
			float lastU = 0f;
			float lastV = 0f;
			float lastW = 0f;

			// All current instance data returns to the pool, and each block then takes one entry
			// back from the pool or creates a new one.
			_instanceData.MoveCurrentToFreePool();
			foreach (ControlPointsBlockXYZUVW block in blocks)
			{
				var points = block.Points;
				int numPoints = points.Length;
				InstanceDataXYZUVW id = _instanceData.GetFromFreePoolOrCreate(block, Device, numPoints);

				// A block is rebuilt only if a rebuild is forced, its entry belonged to another
				// block, or its timestamp or write count changed; otherwise the pooled data is
				// kept as it is.
				if (forceUpdate || id.Source != block ||
					id.TimeStamp !=block.TimeStamp || id.WriteCount != block.WriteCount)
				{
					id.PrepareForReuse(block);

					int numDS = 0;

					int numCS = 0;

					// csMinIndex is the next free slot from the back for non-cross-section
					// samples; while it stays at numPoints-1, none has been recorded yet.
					int csMinIndex = numPoints - 1;
					int csPreTIndex = -1;

					if (rawToDs == null)
						rawToDs = new int[numPoints << 1];

					if (xyzuvw == null)
						xyzuvw = new XYZUVW[numPoints];

					// Walks up to LastRealPointIndex, capped at the array end; numP here is the
					// last index visited, not a count.
					for (int ip = 0, numP = Math.Min(numPoints - 1, block.LastRealPointIndex); ip <= numP; ip++)
					{
						// At the trigger sample, the cross sections counted so far and the slot
						// where the next non-cross-section sample will land become the pre-trigger
						// split. If no non-cross-section sample has been recorded yet, csPreTIndex
						// stays -1 and PointCountPreTrigger is not set below.
						if (isOff && ip == triggerPosition)
						{
							if(csMinIndex < numPoints - 1)
								csPreTIndex = csMinIndex;
							id.CSCountPreTrigger = numCS;
						}

						ref PointXYZUVW? rp = ref points[ip];
						if (rp.HasValue)
						{
							// Position is (XYZ + Offset) * Scale, applied component by component,
							// using the values from UpdateScales.
							Vector3 currPoint = (rp.Value.XYZ + o) * s;
							if (lastPoint.HasValue)
							{
								Vector3 ptDistanceVector = lastPoint.Value - currPoint;
								// Samples within the skip distance of the last kept sample are
								// dropped, except at the final index, so the trail reaches its
								// end. Because the test is written as a negation, a NaN distance
								// is also dropped.
								if (!(ptDistanceVector.Length() > skipDistance) && ip != numP)
								{
									continue;
								}
							}

							// Index among kept samples; xyzuvw is filled densely by it.
							int rawPointIndex = numDS;

							ref XYZUVW txyzuvw = ref xyzuvw[rawPointIndex];
							float u = txyzuvw.u = (rp.Value.U + eu) * su;
							float v = txyzuvw.v = (rp.Value.V + ev) * sv;
							float w = txyzuvw.w = (rp.Value.W + ew) * sw;

							xyzuvw[rawPointIndex].x = currPoint.X;
							xyzuvw[rawPointIndex].y = currPoint.Y;
							xyzuvw[rawPointIndex].z = currPoint.Z;

							id.Center += currPoint;

							lastPoint = currPoint;
							// A sample starts a cross section if it is the first kept sample
							// overall or after a gap, or if U, V or W moved more than the
							// threshold. For example, lastU 0.1 and u 0.4 differ by 0.3, which
							// qualifies.
							bool isCS = isFirstCS || Math.Abs(u - lastU) > CSDiffThreshold
								|| Math.Abs(v - lastV) > CSDiffThreshold
								|| Math.Abs(w - lastW) > CSDiffThreshold;
							if (!isCS)
							{
								// While the angles stay steady, a cross section is still placed
								// once the trail has moved farther than skipDistanceU from the
								// previous one.
								Vector3 lastCurrentDistanceVector = lastCSCenter - currPoint;
								isCS = lastCurrentDistanceVector.Length() > skipDistanceU;
							}

							if (isCS)
							{
								lastU = u;
								lastV = v;
								lastW = w;
								lastCSCenter = currPoint;
								rawToDs[numCS++] = rawPointIndex;
								isFirstCS = false;
							}
							else
							{
								// Non-cross-section samples fill rawToDs from the back, so reading
								// that part downward later restores their order.
								rawToDs[csMinIndex--] = rawPointIndex;
							}

							rawToDs[numPoints + rawPointIndex] = ip;
							++numDS;

						}
						else
						{
							// A null sample is a gap: the next sample with a value is kept
							// regardless of distance and starts a cross section.
							isFirstCS = true;
							lastPoint = null;
						}
					}

					// The first numCS instances are cross sections in kept order. Each transform
					// is scaled to the point size, rotated by U, V and W about X, then Y, then Z,
					// and then moved to its position.
					for (int i = 0; i < numCS; i++)
					{
						int eachInstDataPoint = rawToDs[i];
						Matrix mx = Matrix.Scaling(worldPointSize) *
									Matrix.RotationX(xyzuvw[eachInstDataPoint].u) *
									Matrix.RotationY(xyzuvw[eachInstDataPoint].v) *
									Matrix.RotationZ(xyzuvw[eachInstDataPoint].w) *
									Matrix.Translation(xyzuvw[eachInstDataPoint].x, xyzuvw[eachInstDataPoint].y, xyzuvw[eachInstDataPoint].z);

						id.Points[i].Transform = mx; // InstanceTransform is the cross section cone
						// IndexMap links each instance back to its index in block.Points.
						id.IndexMap[i] = rawToDs[numPoints + eachInstDataPoint];
					}

					// Reads the back half of rawToDs downward from numPoints-1, which turns the
					// reversed fill back into kept order.
					var endSizedPoint = numPoints - 1;
					for (int i = numCS; i < numDS; i++)
					{
						int eachInstDataPoint = rawToDs[endSizedPoint];
						Matrix mx =
							Matrix.Scaling(worldPointSize) *
							Matrix.RotationX(xyzuvw[eachInstDataPoint].u) *
							Matrix.RotationY(xyzuvw[eachInstDataPoint].v) *
							Matrix.RotationZ(xyzuvw[eachInstDataPoint].w) *
							Matrix.Translation(xyzuvw[eachInstDataPoint].x, xyzuvw[eachInstDataPoint].y, xyzuvw[eachInstDataPoint].z);
						id.Points[i].Transform = mx; // InstanceTransform is the rendered point
						id.IndexMap[i] = rawToDs[numPoints + eachInstDataPoint];

						// The first instance whose slot matches the one recorded at the trigger
						// sample sets PointCountPreTrigger; clearing csPreTIndex ensures this
						// happens only once.
						if (isOff && endSizedPoint == csPreTIndex) // if we want a trigger 
						{
							csPreTIndex = -1; // we already reached it!
							id.PointCountPreTrigger = i;
						}
						endSizedPoint--;
					}
					id.PointCount = numDS;
					id.CSCount = numCS;
					// Center was a running sum; dividing by the kept count gives the mean
					// position.
					if (numDS > 0)
					{
						id.Center /= numDS;

						// calculate extents
						float sqd = 0f;

						for (int ip = 0; ip < numDS; ip++)
						{
							ref XYZUVW ip_XYZUVW = ref xyzuvw[ip];
							float lenx = ip_XYZUVW.x - id.Center.X;
							float leny = ip_XYZUVW.y - id.Center.Y;
							float lenz = ip_XYZUVW.z - id.Center.Z;

							float lensq = lenx * lenx + leny * leny + lenz * lenz;

							if (sqd < lensq)
								sqd = lensq;
						}

						// Extents is the largest distance from the center plus the point size, in
						// pixels. For example, 0.5 plus 0.04 at 0.01 world units per pixel gives
						// 54.
						id.Extents = (float)(Math.Sqrt(sqd) + worldPointSize) / worldSizePerPixel;
					}

					// True when the last kept sample is a cross section; its instance is then
					// numCS-1 rather than numDS-1, and Render uses this to pick the end point.
					id.EndPointIndexHasCS = numCS > 0 && rawToDs[numCS - 1] == numDS - 1;

					if (id.PointCount > 0)
					{
						IRenderVertexBuffer pointBuffer = id.PointsBuffer;
						// The buffer is rebuilt only when it is unbuilt or too small, so here it
						// can grow but never shrinks.
						if (!pointBuffer.IsBuilt || pointBuffer.VertexCount < numDS)
						{
							pointBuffer.Dispose();
							pointBuffer.BuildDynamic<InstanceTransform>(numDS);
						}
						pointBuffer.SetData(id.Points, 0, numDS);
					}
				}
			}
		}

		public override void BuildRenderObjects()
		{
			base.BuildRenderObjects();

			// Layouts and buffers are recreated on the device, and the forced flag makes the next
			// UpdateBuffers refill every block.
			_renderHelperPoint.CreateLayoutAndBuffers();
			_renderHelperCS.CreateLayoutAndBuffers();

			_forceUpdate = true;
		}

		public override void DestroyRenderObjects()
		{
			_renderHelperCS.DestroyLayoutAndBuffers();
			_renderHelperPoint.DestroyLayoutAndBuffers();

			// Instance data is disposed together with the device objects, and any pending forced
			// rebuild is cleared.
			_instanceData.Dispose();
			_forceUpdate = false;

			base.DestroyRenderObjects();
		}

		/// <summary>
		/// Builds the hover text for one sample: six labelled values plus the time or point index,
		/// right-aligned by padding to the widest formatted value. Returns null for a negative
		/// index, instance data of another type, or an empty sample.
		/// </summary>
		public override string GetPointInfo(ref ControlPointInfo tracePointInfo)
		{
			int iPoint = tracePointInfo.PointIndex;
			if (iPoint < 0)
				return null;

			var id = tracePointInfo.InstanceData as InstanceDataXYZUVW;
			if (id == null)
				return null;

			// PointIndex is used as an index into the block's original points, not into the
			// instance array.
			var p = id.Source.Points[iPoint];
			if (!p.HasValue)
				return null;

			var accPoint = p.Value;
			ScopeView.ScopeTrace trace = _trace.View.View2D.GetTrace(_trace.LeadTraceIndex);

			StringBuilder sb = new StringBuilder(128);

			// Each value is formatted once only to measure its width, after which the builder is
			// cleared.
			sb.AppendFormat("{0:F3}", accPoint.XYZ.X);
			int lenX = sb.Length;
			sb.Length = 0;

			sb.AppendFormat("{0:F3}", accPoint.XYZ.Y);
			int lenY = sb.Length;
			sb.Length = 0;

			sb.AppendFormat("{0:F3}", accPoint.XYZ.Z);
			int lenZ = sb.Length;
			sb.Length = 0;
			
			sb.AppendFormat("{0:F3}", accPoint.U);
			int lenU = sb.Length;
			sb.Length = 0;

			sb.AppendFormat("{0:F3}", accPoint.V);
			int lenV = sb.Length;
			sb.Length = 0;

			sb.AppendFormat("{0:F3}", accPoint.W);
			int lenW = sb.Length;
			sb.Length = 0;

			int lenPT = 0;
			if (trace.IsTimeBasedTrace)
			{
				sb.AppendFormat("{0:F3}", tracePointInfo.PointTimeStamp);
				lenPT = sb.Length;
				sb.Length = 0;
			}
			else
			{
				sb.Append(iPoint);
				lenPT = sb.Length;
				sb.Length = 0;
			}

			// For example, X formatted as 1.250 (5 characters) and Y as -12.500 (7) give maxLen 7,
			// so X gets two leading spaces.
			int maxLen = Math.Max(Math.Max(Math.Max(lenX, lenY), Math.Max(lenZ, lenU)), Math.Max(Math.Max(lenV, lenW), lenPT));

			sb.Append("X: ");
			sb.Append(' ', maxLen - lenX);
			sb.AppendFormat("{0:F3}", accPoint.XYZ.X);
			sb.AppendLine();

			sb.Append("Y: ");
			sb.Append(' ', maxLen - lenY);
			sb.AppendFormat("{0:F3}", accPoint.XYZ.Y);
			sb.AppendLine();

			sb.Append("Z: ");
			sb.Append(' ', maxLen - lenZ);
			sb.AppendFormat("{0:F3}", accPoint.XYZ.Z);
			sb.AppendLine();

			sb.Append("U: ");
			sb.Append(' ', maxLen - lenU);
			sb.AppendFormat("{0:F3}", accPoint.U);
			sb.AppendLine();

			sb.Append("V: ");
			sb.Append(' ', maxLen - lenV);
			sb.AppendFormat("{0:F3}", accPoint.V);
			sb.AppendLine();

			sb.Append("W: ");
			sb.Append(' ', maxLen - lenW);
			sb.AppendFormat("{0:F3}", accPoint.W);
			sb.AppendLine();

			// The last line has no line break, and time values get an "s" suffix.
			if (trace.IsTimeBasedTrace)
			{
				sb.Append("t: ");
				sb.Append(' ', maxLen - lenPT);
				sb.AppendFormat("{0:F3}", (tracePointInfo.PointTimeStamp));
				sb.Append('s');
			}
			else
			{
				sb.Append("P: ");
				sb.Append(' ', maxLen - lenPT);
				sb.Append(iPoint);
			}

			return sb.ToString();
		}
	}
}
