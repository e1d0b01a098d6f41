/*
 * Lists the three coordinate axes, numbered X = 0, Y = 1 and Z = 2.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
	public enum CoordAxis
	{
		X = 0,
		Y = 1,
		Z = 2
	}
}
