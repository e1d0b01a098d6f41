/*
 * Holds a circle as segment count, center, orientation and diameter, and draws it through a
 * RenderCircle with position-and-normal vertices. Every setter bumps a write counter, so a reader
 * that compares WriteID with a saved value can tell the shape changed.
 */
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
	public class Circle : SpatialObject
	{
		/// <summary>
		/// Increased by each Diameter, Center or Orientation assignment, even when the value is the
		/// same.
		/// </summary>
		private int _writeID;
		private int _segments;

		Vector3 _center;
		Vector3 _orientation;
		private float _diameter = 1;

		public Circle(int segments)
		{
			// Segments is fixed at construction and has no setter.
			_segments = segments;
		}

		public int WriteID
		{
			get { return _writeID; }
		}

		public int Segments
		{
			get { return _segments; }
		}

		public float Diameter
		{
			get { return _diameter; }
			set
			{
				_diameter = value; _writeID++;
			}
		}

		public Vector3 Center
		{
			get { return _center; }
			set
			{
				_center = value; _writeID++;
			}
		}

		public Vector3 Orientation
		{
			get { return _orientation; }
			set
			{
				_orientation = value; _writeID++;
			}
		}

		/// <summary>
		/// Adds a cube of half-width Diameter around the center. Example: center (0, 0, 0) with
		/// diameter 2 adds corners (-2, -2, -2) and (2, 2, 2).
		/// </summary>
		public override void AddExtents(ref Extents3D ext)
		{
			Vector3 xformed = _center;
			xformed.X = xformed.X - _diameter;
			xformed.Y = xformed.Y - _diameter;
			xformed.Z = xformed.Z - _diameter;
			ext.Update(xformed);

			xformed = _center;
			xformed.X = xformed.X + _diameter;
			xformed.Y = xformed.Y + _diameter;
			xformed.Z = xformed.Z + _diameter;
			ext.Update(xformed);

			base.AddExtents(ref ext);
		}

		public override bool HasContent
		{
			get { return false; }
		}

		public override IRenderTarget CreateRendererTarget(RenderDevice device)
		{
			return new RenderCircle<PosAndNormal>(this, FaceList.Format.Vertex | FaceList.Format.Normal, device);
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
