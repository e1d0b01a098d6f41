/*
 * Builds, once in the static constructor, a list of brushes from every Color-valued property of
 * System.Windows.Media.Colors. Each color's RGB values are scaled to a unit-length vector. A
 * channel more than 0.25 above both others puts the color in reds, greens or blues. A channel more
 * than 0.25 below both others puts it in reddish, greenish or bluish. Everything else goes to
 * otherArray. Each group is sorted by brightness, and the groups are appended as blues, greenish,
 * reds, reddish, greens, bluish, then otherArray.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Reflection;
using System.Windows;

namespace Jalvador.SharedLibrary
{
	public class StaticColors
	{
		private struct Clr
		{
			public System.Windows.Media.Color _c;
			public float _br;
			public double _rN;
			public double _gN;
			public double _bN;

			public Clr(System.Windows.Media.Color src)
			{
				_c = src;
				System.Drawing.Color cx = System.Drawing.Color.FromArgb(src.A, src.R, src.G, src.B);
				// GetBrightness gives HSL lightness from 0 to 1, which becomes the only sort key.
				_br = cx.GetBrightness();
				// Example: (255,0,0) has d = 255, giving 1, 0, 0, so it lands in reds. Cyan
				// (0,255,255) gives 0, 0.71, 0.71, so it lands in reddish. Black has d = 0, so all
				// three are 0 and it goes to otherArray.
				double d = Math.Sqrt(_c.R * _c.R + _c.G * _c.G + _c.B * _c.B);
				if (d == 0)
				{
					_rN = _bN = _gN = 0;
					return;
				}
				_rN = _c.R / d;
				_gN = _c.G / d;
				_bN = _c.B / d;
			}
		}

		static List<SolidColorBrush> _colors;
		/// <summary>
		/// Returns the shared list itself, so changes made by a caller are seen by every other
		/// user.
		/// </summary>
		static public List<SolidColorBrush> Colors { get { return _colors; } }

		static StaticColors()
		{
			_colors = new List<SolidColorBrush>();
			List<Clr> reds = new List<Clr>();
			List<Clr> greens = new List<Clr>();
			List<Clr> blues = new List<Clr>();
			List<Clr> otherArray = new List<Clr>();
			List<Clr> reddish = new List<Clr>();
			List<Clr> greenish = new List<Clr>();
			List<Clr> bluish = new List<Clr>();

			foreach (PropertyInfo prop in typeof(Colors).GetProperties())
			{
				Object value = prop.GetValue(null, null);
				if (value is Color)
				{
					Color c = (Color)value;
					Clr clr = new Clr(c);
					if (clr._rN - clr._bN > .25 && clr._rN - clr._gN > .25)
						reds.Add(clr);
					else if (clr._gN - clr._rN > .25 && clr._gN - clr._bN > .25)
						greens.Add(clr);
					else if (clr._bN - clr._rN > .25 && clr._bN - clr._gN > .25)
						blues.Add(clr);
					else if (clr._rN - clr._bN < -.25 && clr._rN - clr._gN < -.25)
						reddish.Add(clr);
					else if (clr._gN - clr._rN < -.25 && clr._gN - clr._bN < -.25)
						greenish.Add(clr);
					else if (clr._bN - clr._rN < -.25 && clr._bN - clr._gN < -.25)
						bluish.Add(clr);
					else
						otherArray.Add(clr);
				}
			}
			SortByBrightness(reds);
			SortByBrightness(greens);
			SortByBrightness(blues);
			SortByBrightness(otherArray);
			SortByBrightness(reddish);
			SortByBrightness(greenish);
			SortByBrightness(bluish);

			foreach (Clr clr in blues)
				_colors.Add(new SolidColorBrush(clr._c));
			foreach (Clr clr in greenish)
				_colors.Add(new SolidColorBrush(clr._c));

			foreach (Clr clr in reds)
				_colors.Add(new SolidColorBrush(clr._c));
			foreach (Clr clr in reddish)
				_colors.Add(new SolidColorBrush(clr._c));

			foreach (Clr clr in greens)
				_colors.Add(new SolidColorBrush(clr._c));
			foreach (Clr clr in bluish)
				_colors.Add(new SolidColorBrush(clr._c));

			foreach (Clr clr in otherArray)
				_colors.Add(new SolidColorBrush(clr._c));
		}

		static private void SortByBrightness(List<Clr> sorted)
		{
			// Sorts in ascending order, darkest first. List.Sort is not stable, so colors with
			// equal brightness may appear in any order.
			sorted.Sort(new Comparison<Clr>((a, b) => {
				if (a._br == b._br)
					return 0;
				else
					return (a._br > b._br ? 1 : -1);
			}));
		}
	}
}
