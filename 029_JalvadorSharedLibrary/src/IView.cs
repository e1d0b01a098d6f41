/*
 * Declares a view that computes its transform to another visual.
 */
using System.Windows;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
	public interface IView
	{
		GeneralTransform TransformToVisual(Visual visual);
	}
}
