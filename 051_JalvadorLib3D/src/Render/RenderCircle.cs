/*
 * Draws a circle as a line strip through a unit ring of vertices, generated once in the
 * constructor and later uploaded to a device buffer shared by key. Each frame, Render calls
 * UpdateData, which rebuilds one matrix only when the data object's WriteID has changed: the
 * matrix scales the ring by the diameter, turns its Z axis onto the circle's orientation and moves
 * it to the center. BuildRenderObjects must run before Render, because Render draws from the
 * buffer it fetches.
 */
namespace Jalvador.Lib3D.Render
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Jalvador.Lib3D.Model;
	using Jalvador.Lib3D.Properties;
	using SD = System.Drawing;
	using SDXGI = SharpDX.DXGI;
	using SDXDW = SharpDX.DirectWrite;
	using SDX = SharpDX;

	/// <summary>RenderCircle renders a <see cref="Circle"/> data object.</summary>
	public class RenderCircle<TVertex>: RenderTarget where TVertex: struct, IVertexAccessor {
		static Dictionary<int, TVertex[]> s_vertices = new Dictionary<int, TVertex[]>();
		Circle _dataSource;
		int _segments;
		string _vertexBufferKey;
		TVertex[] _vertexData;
		IRenderVertexBuffer _vertices;
		SDX.Matrix _matDirection;
		bool _dataValid;

		/// <summary>Constructor</summary>
		/// <param name="circle"><see cref="Circle"/> data this object takes topology information from.</param>
		/// <param name="writeMask">Vertex mask for the underlying mesh.</param>
		/// <param name="device">The <see cref="RenderDevice"/> of this object.</param>
		/// <exception cref="ArgumentNullException">If param <paramref name="circle"/> is <c>null</c>.</exception>
		public RenderCircle(Circle circle, FaceList.Format writeMask, RenderDevice device): base(device) {
			if (circle == null) throw new ArgumentNullException("circle");
			_dataSource = circle;

			int segments = circle.Segments;
			// Fewer than three segments cannot form a closed ring, so construction fails for 0, 1
			// or 2.
			if(segments <= 2) throw new ApplicationException(Localizable.StrCircleSegmentsMustBeAtLeast3);

			// The key holds the segment count and the vertex mask, so renderers with equal values
			// share one device buffer; e.g. 32 segments and mask 7 give "vb circle32,7".
			_vertexBufferKey = string.Format("vb circle{0},{1}", segments, (int)writeMask);
			_vertexData = new TVertex[BufferDataGenerator.GetRingVertexCount(segments)];
			var matOffset = SDX.Matrix.Zero;
			matOffset.TranslationVector = SDX.Vector3.UnitZ;
			BufferDataGenerator.WriteRingVertices(segments, _vertexData, 0, writeMask, 
				SDX.Matrix.Identity, matOffset);

			_segments = segments;
		}

		/// <summary>Transform <see cref="Circle"/> into rendering space.</summary>
		void UpdateData() {
			if(_dataSource.WriteID != _dataModifiedID) {
				_dataModifiedID = _dataSource.WriteID;
				var v = _dataSource.Orientation;
				var length = v.Length();
				// A zero-length orientation gives no axis, so the circle is marked invalid and is
				// not drawn. It stays hidden until its data changes again, because the WriteID has
				// already been recorded.
				if(SDX.MathUtil.IsZero(length)) {
					_matDirection = SDX.Matrix.Identity;
					_dataValid = false;
					return;
				}
				v.Normalize();
				var orthogonal = SDX.Vector3.Cross(SDX.Vector3.UnitZ, v);
				// A non-zero cross product means the orientation is not parallel to Z, so a local
				// frame can be built from it.
				if(!SDX.MathUtil.IsZero(orthogonal.Length())) {
					_matDirection = Jalvador.Lib3D.Model.Joint.CalcLocalToWorld(SDX.Vector3.Zero, v, orthogonal);
				} else {
					// Parallel to Z: (0,0,3) keeps identity, while (0,0,-2) normalizes to (0,0,-1)
					// and flips the Y and Z axes, a half turn about X.
					if(v.Z >= 0) {
						_matDirection = SDX.Matrix.Identity;
					} else {
						_matDirection = SDX.Matrix.Identity;
						_matDirection.M22 = _matDirection.M33 = -1;
					}
				}
				// Row-vector order applies the scale first, then the rotation, and the center is
				// added last to the translation row.
				var matScale = SDX.Matrix.Scaling(_dataSource.Diameter);
				_matDirection = matScale * _matDirection;
				_matDirection.M41 += _dataSource.Center.X;
				_matDirection.M42 += _dataSource.Center.Y;
				_matDirection.M43 += _dataSource.Center.Z;
				_dataValid = true;
			}
		}

		/// <summary>
		/// Starts at -1 so the first UpdateData recomputes the matrix, unless the data object's
		/// WriteID is itself -1.
		/// </summary>
		int _dataModifiedID = -1;

		/// <inheritdoc />
		public override ISpatialObject DataOrigin { get { return _dataSource; } }

		/// <inheritdoc />
		public override DeviceState Render(IFrameParameters fp, ref SDX.Matrix matLocalToWorld, 
			DeviceState inheritedStates) 
		{
			UpdateData();
			if(_dataValid) {
				var d = fp.Device;
				d.RestoreStatesExcept(inheritedStates | DeviceState.WorldTransform);
				d.WorldTransform = _matDirection * matLocalToWorld;
				_vertices.SetCurrent(0);
				// Draws one line per segment, starting at vertex 0.
				d.DrawPrimitives(RenderDevice.PrimitiveType.LineStrip, 0, _segments);
			}
			return inheritedStates;
		}
		/// <inheritdoc />
		public override void BuildRenderObjects() {
			if(_vertices == null) _vertices = Device.GetOrCreateVertexBuffer(_vertexBufferKey);

			if(!_vertices.IsBuilt) _vertices.Build(_vertexData, true);
		}
		/// <inheritdoc />
		public override void DestroyRenderObjects() {
			if(_vertices != null) { 
				Device.Resources.ReleaseResourceObject(_vertices);
				_vertices = null;
			}
		}

	} // RenderCircle
} // Jalvador.Lib3D.Render
