using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public static class DiagramExtensions
	{
		/// <summary>
		/// Transforms a point in relative coordinate positions to the coordinate system of another visual element.
		/// </summary>
		/// <param name="view">The view that contains the point (all visuals can be points).</param>
		/// <param name="element">The visual element to transform the point to.</param>
		/// <param name="point">The point in relative coordinates.</param>
		/// <returns>The point in absolute coordinates.</returns>
		public static Point TransformToVisual(this IView view, Visual element, Point point)
		{
			// Get transformation from the view to the other element.
			var trf = view.TransformToVisual(element);
			// This fails when the two visuals have no common ancestor.
			if (trf == null) throw new ApplicationException(Localizable.StrNoTransformationBetweenTwoVisualElements);

			// The point is relative to the view; e.g. (10, 5) in a view placed at (100, 50) maps
			// to (110, 55) in the parent.
			return trf.Transform(point);
		}

		/// <summary>
		/// Transforms the offset of a connector to the coordinate system of another visual element.
		/// </summary>
		/// <param name="connector">The connector to get the offset from.</param>
		/// <param name="element">The visual element to transform the offset to.</param>
		/// <returns>The offset in absolute coordinates.</returns>
		public static Point GetOffsetToVisual(this DiagramConnector connector, Visual element)
		{
			if (connector == null) throw new ArgumentNullException("connector");

			// ModuleView must not be null here or the extension call fails.
			return connector.ModuleView.TransformToVisual(element, connector.Offset);
		}

		/// <summary>
		/// Breadth-first on the first level only, then depth-first per child: direct children win
		/// over deeper matches. Returns null when nothing matches or Children is null.
		/// </summary>
		public static IDiagramModuleViewModel FindChildModel(this IDiagramModuleViewModel model, IModuleControl module)
		{
			var children = model.Children;
			if (children != null)
			{
				// First search own children.
				foreach (var ch in children)
					if (ch.Module == module)
						return ch;

				// If not found, search the grandchildren.
				foreach (var ch in children)
				{
					var foundChild = FindChildModel(ch, module);
					if (foundChild != null) return foundChild;
				}
			}

			return null;
		}
	}
}
