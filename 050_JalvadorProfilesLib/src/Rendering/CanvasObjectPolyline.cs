/*
 * Draws one profile curve as a chain of line segments plus control points, reading position, speed
 * or acceleration from each point according to sourceElement. BuildPolylineFrom fills the
 * children. AddChild and ApplyColorScheme keep each child's foreground and selected colors equal
 * to the polyline's, which come from the named view setting. HitTest gives control points priority
 * so they can be picked on their own, while a hit on any other child selects the whole polyline.
 */
using System.Linq;

namespace Jalvador.ProfilesLib.Rendering
{
	internal class CanvasObjectPolyline : CanvasObjectContainerBase
	{
		private PolylineRenderer _renderer;

		/// <summary>
		/// Name of this curve's color in the view settings; when empty, ApplyColorScheme leaves the
		/// colors as the base class sets them.
		/// </summary>
		private string _sourceColorPropertyName = string.Empty;

		public CanvasObjectPolyline(uint id, string sourceColorPropertyName, ICoordTransform transform)
			: base(transform)
		{
			_renderer = new PolylineRenderer(this);
			_sourceColorPropertyName = sourceColorPropertyName;
			ApplyColorScheme();
			ID = id;
		}
		public override void ApplyColorScheme()
		{
			base.ApplyColorScheme();
			if (!string.IsNullOrEmpty(_sourceColorPropertyName))
			{
				ForegroundColor = ViewSettings.GetColor(_sourceColorPropertyName);
				foreach (ICanvasObject obj in Children)
				{
					obj.ForegroundColor = ForegroundColor;
					obj.SelectedColor = SelectedColor;
				}
			}
		}

		public override ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
		{
			hitX = hitY = 0d;
			if (!IsVisible || !IsHitTestVisible)
				return null;


			foreach (ICanvasObject child in Children.OfType<CanvasObjectControlPoint>())
			{
				if (child.IsVisible && child.IsHitTestVisible)
				{
					var ret = child.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY);
					if (ret != null)
						return ret;
				}
			}

			foreach (ICanvasObject child in Children)
			{
				if (child.IsVisible && child.IsHitTestVisible)
				{
					var ret = child.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY);
					if (ret != null)
						return this;
				}
			}
			return null;
		}

		/// <summary>
		/// sourceElement 0 reads Position, 1 reads Speed, and any other value reads Acceleration.
		/// Each point after the first adds a line of width 1.5 from the previous point, so n points
		/// yield n - 1 segments and a single point yields none.
		/// </summary>
		public void BuildPolylineFrom(IOutputGenerator points, int sourceElement, bool generateControlPoints, IProfileView view)
		{
			Dispose();
			if (points != null)
			{
				if (points.Points != null)
				{
					CanvasObjectPoint prevPoint = null;
					CanvasObjectPoint currentPoint = null;
					foreach (ProfilePoint p in points.Points)
					{
						double x = p.X, y = (sourceElement == 0 ? p.Position : sourceElement == 1 ? p.Speed : p.Acceleration);
						Transform.Convert(ref x, ref y);
						if (prevPoint != null)
						{
							currentPoint = new CanvasObjectPoint(x, y, Transform);
							var line = new CanvasObjectLine(prevPoint, currentPoint, Transform);
							line.LineWidth = 1.5f;
							AddChild(line);
							prevPoint = currentPoint;
						}
						else
							prevPoint = new CanvasObjectPoint(x, y, Transform);
					}
				}
				if (points.ControlPointsManager != null)
				{
					foreach (ProfileControlPoint p in points.ControlPointsManager.ControlPoints)
					{
						double x = p.X, y = (sourceElement == 0 ? p.Position : sourceElement == 1 ? p.Speed : p.Acceleration);
						Transform.Convert(ref x, ref y);
						// The three flags tell the control point which curve it edits; its lock
						// states come from the profile control point.
						AddChild(new CanvasObjectControlPoint(x, y, p, sourceElement == 0, sourceElement == 1, sourceElement == 2, p.IsXLocked, p.IsYLocked, view, Transform));
					}
				}
			}
		}

		public override ICanvasObjectRenderer Renderer
		{
			get { return _renderer; }
		}

		internal override void AddChild(ICanvasObject child)
		{
			base.AddChild(child);
			child.ForegroundColor = ForegroundColor;
			child.SelectedColor = SelectedColor;
		}

	}
}
