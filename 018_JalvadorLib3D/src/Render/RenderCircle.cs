/*
 * Draws a circle as a line strip from a unit ring built once in the constructor;
 * BuildRenderObjects uploads that ring into a device buffer shared by key, and must run before
 * Render. Render rebuilds the placement matrix only when the circle's WriteID changes, scaling,
 * turning and moving the ring to the circle's diameter, orientation and center.
 */
using System.Collections.Generic;
using Jalvador.Lib3D.Model;
using SharpDX;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
	public class RenderCircle<TVertex> : RenderTarget where TVertex : struct, IVertexAccessor
	{
		private Circle _dataSource;
		private int _segments;
		private string _vertexBufferKey;
		private TVertex[] _vertexData;
		private IRenderVertexBuffer _vertices;
		private int _dataModifiedID = -1;
		private Matrix _matDirection;
		private bool _dataValid;

		public RenderCircle(Circle circle, FaceList.Format writeMask, I3DEngine engine)
			: base(engine)
		{
			if(circle == null) throw new System.ArgumentNullException(nameof(circle));
			_dataSource = circle;

			int segments = circle.Segments;
			// At least three segments are required; two or fewer throw.
			if(segments <= 2) throw new System.ApplicationException(Localizable.StrCircleSegmentsMustBeAtLeast3);
			// Circles with the same segment count and write mask produce the same key, so they
			// share one device vertex buffer.
			_vertexBufferKey = $"vb circle{segments},{(int)writeMask}";
			_vertexData = new TVertex[BufferDataGenerator.GetRingVertexCount(segments)];
			// Zero matrix with a +Z translation: any point transformed by it comes out as (0,0,1).
			Matrix matNormal = Matrix.Zero;
			matNormal.TranslationVector = Vector3.UnitZ;
			BufferDataGenerator.WriteRingVertices(segments, _vertexData, 0, writeMask, Matrix.Identity, matNormal);
			_segments = segments;
		}

		public override ISpatialObject DataOrigin
		{
			get { return _dataSource; }
		}

		private void UpdateData()
		{
			if(_dataSource.WriteID != _dataModifiedID)
			{
				_dataModifiedID = _dataSource.WriteID;
				Vector3 orientation = _dataSource.Orientation;
				// A zero-length orientation leaves nothing to draw, so the circle is marked
				// invalid and Render skips it until the data changes.
				if(MathUtil.IsZero(orientation.Length()))
				{
					_matDirection = Matrix.Identity;
					_dataValid = false;
					return;
				}

				orientation.Normalize();

				Vector3 v = Vector3.Cross(Vector3.UnitZ, orientation);
				if(!MathUtil.IsZero(v.Length()))
				{
					_matDirection = Joint.CalcLocalToWorld(Vector3.Zero, orientation, v);
				}
				else
				{
					// An orientation parallel to Z gives a zero cross product: +Z keeps the
					// identity, while -Z negates Y and Z, a half turn about X. Orientation
					// (0,0,-5), diameter 2 and center (1,2,3) end as diag(2,-2,-2) translated by
					// (1,2,3).
					if(orientation.Z >= 0) _matDirection = Matrix.Identity;
					else
					{
						_matDirection = Matrix.Identity;
						_matDirection.M22 = _matDirection.M33 = -1;
					}
				}

				Matrix matSize = Matrix.Scaling(_dataSource.Diameter);
				_matDirection = matSize * _matDirection;
				_matDirection.M41 += _dataSource.Center.X;
				_matDirection.M42 += _dataSource.Center.Y;
				_matDirection.M43 += _dataSource.Center.Z;
				_dataValid = true;
			}
		}

		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			UpdateData();
			if(_dataValid)
			{
				RenderDevice dev = fp.Device;
				dev.RestoreStatesExcept(inheritedStates | DeviceState.WorldTransform);
				dev.WorldTransform = _matDirection * matLocalToWorld;

				_vertices.SetCurrent(0);
				dev.DrawPrimitives(RenderDevice.PrimitiveType.LineStrip, 0, _segments);
			}

			return inheritedStates;
		}

		public override void BuildRenderObjects()
		{
			if(_vertices == null) _vertices = Device.GetOrCreateVertexBuffer(_vertexBufferKey);
			if(!_vertices.IsBuilt) _vertices.Build(_vertexData, true);
		}

		public override void DestroyRenderObjects()
		{
			if(_vertices != null) { Device.Resources.ReleaseResourceObject(_vertices); _vertices = null; }
		}

		private static Dictionary<int, TVertex[]> s_vertices = new Dictionary<int, TVertex[]>();
	}
}
