namespace Jalvador.Lib3D.Render {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Jalvador.Lib3D.Model;
	using Jalvador.Lib3D.Properties;
	using SD = System.Drawing;
	using SDXGI = SharpDX.DXGI;
	using SDXDW = SharpDX.DirectWrite;
	using SDX = SharpDX;


	/// <summary>Renders general <see cref="SpatialObject"/>.</summary>
	public class RenderSpatialObject : RenderTarget {

		/// <summary>Renderer object of <see cref="SpatialObject"/> data object.</summary>
		public readonly SpatialObject Node;

		/// <summary>Matrix that transforms from local to world coordinates.</summary>
		protected SDX.Matrix MatLocalToWorld;

		/// <summary>Constructor</summary>
		/// <param name="node">Topology information source.</param>
		/// <param name="device">The <see cref="RenderDevice"/> of this object.</param>
		/// <exception cref="System.ArgumentNullException">If param <paramref name="node"/> is <c>null</c>.</exception>
		public RenderSpatialObject(SpatialObject node, RenderDevice device) : base(device) {
			// Null is rejected before any children are read.
			if (node == null) throw new ArgumentNullException(null, Localizable.StrNodeCannotBeNull);
			Node = node;

			var children = node.Children;
			if (node.HasChildren) {
				// A renderer is created only for children implementing IRenderable; others are
				// skipped silently.
				if (_children == null) {
					_children = new List<IRenderTarget>(children.Count());
				}
				foreach (var child in children) {
					var renderObject = child as IRenderable;
					if (renderObject != null) {
						var child_render_target = renderObject.CreateRendererTarget(device);
						_children.Add(child_render_target);
					}
				}
			}
		}

		/// <inheritdoc />
		public override ISpatialObject DataOrigin { get { return Node; } }

		/// <inheritdoc />
		public override DeviceState Render(IFrameParameters fp, ref SDX.Matrix matLocalToWorld,
			DeviceState inheritedStates) {
			// A plain node draws nothing itself and passes inherited states on unchanged.
			return inheritedStates;
		}
		/// <inheritdoc />
		public override void GetTransformation(out SDX.Matrix t) {
			// Identity, so this node adds no transform of its own.
			t = SDX.Matrix.Identity;
		}
	} // RenderSpatialObject
} // Jalvador.Lib3D.Render
