namespace Jalvador.Lib3D.Model {
	using Jalvador.Lib3D.Render;
	using SDX = SharpDX;

	/// <summary>Sphere data object defined by center, diameter and mesh topology.</summary>
	public class Sphere: SpatialObject {
		SphereTopology _topology;
		int _segments;
		int _writeID;
		SDX.Vector3 _center;
		/// <summary>
		/// Default diameter 1 matches the unit mesh scale.
		/// </summary>
		float _diameter = 1;

		/// <summary>Constructor</summary>
		/// <param name="topology">Mesh topology used for rendering.</param>
		/// <param name="segments">Number of segments of the mesh.</param>
		public Sphere(SphereTopology topology, int segments) {
			_topology = topology;
			_segments = segments;
		}

		/// <summary>Mesh topology used for rendering.</summary>
		public SphereTopology Topology { get { return _topology; } }

		/// <summary>Number of segments of the mesh.</summary>
		public int Segments { get { return _segments; } }

		/// <summary>Counter that changes whenever the sphere data is modified.</summary>
		public int WriteID { get { return _writeID; } }

		/// <summary>Diameter of the sphere.</summary>
		public float Diameter {
			get { return _diameter; }
			set {
				_diameter = value;
				// Each change bumps WriteID so renderers rebuild their cached transforms.
				_writeID++;
			}
		}

		/// <summary>Center of the sphere.</summary>
		public SDX.Vector3 Center {
			get { return _center; }
			set {
				_center = value;
				_writeID++;
			}
		}

		/// <inheritdoc />
		public override void AddExtents(ref Extents3D ext) {
			// Extents take the axis-aligned cube around the sphere, center plus or minus half the
			// diameter.
			var v = _center;
			v.X -= _diameter / 2;
			v.Y -= _diameter / 2;
			v.Z -= _diameter / 2;
			ext.Update(v);
			v.X += _diameter;
			v.Y += _diameter;
			v.Z += _diameter;
			ext.Update(v);
			base.AddExtents(ref ext);
		}

		/// <inheritdoc />
		public override bool HasContent { get { return false; } }

		/// <inheritdoc />
		public override IRenderTarget CreateRendererTarget(RenderDevice device) {
			return new RenderSphere<PosAndNormalAndTexture>(this,
				FaceList.Format.Vertex | FaceList.Format.Normal | FaceList.Format.TexCoord, device);
		}

		/// <inheritdoc />
		public override void Dispose() {
			base.Dispose();
		}
	} // Sphere
} // Jalvador.Lib3D.Model
