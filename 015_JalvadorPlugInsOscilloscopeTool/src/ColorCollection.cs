/*
 * Holds an observable list of colors whose defaults come from a fixed palette. Indices past the
 * palette's end get blends of two palette entries, and further indices get blends of earlier
 * derived colors. ToXML writes only entries that differ from their derived default. FromXML first
 * refills every entry with defaults through ResetAll, then overwrites the stored ones.
 * AddDefaultColor uses the derived default for the next index, unless a nearly identical color is
 * already present.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ICSharpCode.SharpDevelop.Widgets;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
	public class ColorCollection : ObservableCollection<Color>
	{
		// XML data
		const string _keyCount = "Count";
		/// <summary>
		/// One converter instance shared by every collection, used to write colors to XML strings
		/// and parse them back.
		/// </summary>
		public static readonly System.Drawing.ColorConverter _colorConverter = new System.Drawing.ColorConverter();
		/// <summary>
		/// The palette everything is derived from, kept as the array reference that was passed in.
		/// </summary>
		Color[] _defaultColors;

		public ColorCollection(Color[] defaultColors)
		{
			_defaultColors = defaultColors;
		}

		// HelperStatic
		static Color GetDefaultColor(Color[] defaultColors, int index)
		{
			// Worked example with 4 palette colors: index 2 gives palette[2]; index 5 gives the
			// blend of palette[1] and palette[2]; index 8 gives the blend of index 4 and index 0.
			int nColors = defaultColors.Length;
			int nStep = index / nColors;
			if (nStep == 0)
				return defaultColors[index];

			if (nStep == 1)
			{
				Color clrSource = defaultColors[index % nColors];
				Color clrTarget = defaultColors[(index + 1) % nColors];
				return CombineColors(clrSource, clrTarget);
			}

			// From index 2*nColors on, the color blends the default at index/2 with another index
			// chosen by OtherIndex from the low bit, recursing down to the first two rounds.
			int nLastIndex = index >> 1;
			bool isSecond = (index & 1) != 0;
			int nOtherIndex = OtherIndex(nLastIndex, isSecond ? 1 : 0, nColors);

			Color clrSource1 = GetDefaultColor(defaultColors, nLastIndex);
			Color clrTarget1 = GetDefaultColor(defaultColors, nOtherIndex);
			return CombineColors(clrSource1, clrTarget1);
		}

		public Color GetDefaultColor(int index)
		{
			return GetDefaultColor(_defaultColors, index);
		}

		static Color CombineColors(Color c1, Color c2)
		{
			// Averages each channel, truncating: (200,0,100) and (100,50,0) give (150,25,50); the
			// three-argument FromArgb makes alpha 255.
			return Color.FromArgb((c1.R + c2.R) / 2, (c1.G + c2.G) / 2, (c1.B + c2.B) / 2);
		}

		static void Color2HSV(Color c, out double h, out double s, out double v)
		{
			ColorHelper.HsvFromRgb(c.R / 255.0, c.G / 255.0, c.B / 255.0, out h, out s, out v);
		}

		static Color HSV2Color(double h, double s, double v)
		{
			System.Windows.Media.Color rgb = ColorHelper.ColorFromHsv(h, s, v);
			return Color.FromArgb(rgb.R, rgb.G, rgb.B);
		}

		static int OtherIndex(int upperIndex, int next, int count)
		{
			// Within the first two rounds this picks the palette slot itself (next 0) or its
			// successor (next 1), wrapping at count.
			if (upperIndex / count <= 1)
			{
				int start = upperIndex % count;
				if (next == 0)
					return start;
				else
					return (start + 1) % count;
			}

			int newUpperIndex = upperIndex >> 1;
			if ((upperIndex & 1) == next)
				return OtherIndex(newUpperIndex, next, count);
			else
				return newUpperIndex;
		}

		static bool AreSimilar(Color c1, Color c2, int distance)
		{
			// All four channels, alpha included, must each differ by no more than distance.
			return (Math.Abs(c1.R - c2.R) <= distance
					&& Math.Abs(c1.G - c2.G) <= distance
					&& Math.Abs(c1.B - c2.B) <= distance
					&& Math.Abs(c1.A - c2.A) <= distance);
		}

		// Public Functions
		public bool CanResetAt(int index)
		{
			// Out-of-range indices report false instead of throwing.
			if (index < 0 || index >= Count)
				return false;

			return GetDefaultColor(index) != this[index];
		}

		public void ResetAt(int index)
		{
			if (index >= 0 && index < Count)
				this[index] = GetDefaultColor(index);
		}

		public void ResetAll(int numColors)
		{
			Clear();
			for (int n = 0; n < numColors; n++)
				AddDefaultColor();
		}

		public void Copy(ColorCollection other)
		{
			Clear();

			foreach (Color clr in other)
				Add(clr);
		}

		// XML
		public XElement ToXML(string key)
		{
			// An empty collection writes no element at all, so callers get null.
			if (Count == 0)
				return null;

			XElement xeContent = new XElement(key, new XAttribute(_keyCount, Count));
			for (int n = 0; n < Count; n++)
			{
				Color color = this[n];
				if (this[n] != GetDefaultColor(_defaultColors, n))
					xeContent.Add(new XElement("_" + n, _colorConverter.ConvertToInvariantString(color)));
			}
			return xeContent;
		}

		public void FromXML(XElement xeContent)
		{
			int numColors = xeContent.GetAttributeValueOrDefault(_keyCount, 0);
			// ResetAll runs before the early return, so a missing or zero Count attribute leaves
			// the collection empty.
			ResetAll(numColors);
			if (numColors <= 0)
				return;

			foreach (XElement xe in xeContent.Elements())
			{
				string strName = xe.Name.ToString();
				if (strName[0] == '_' && int.TryParse(strName.Substring(1), out int nIndex))
				{
					// Stored indices at or past the declared count are ignored.
					if (nIndex < numColors)
						this[nIndex] = (Color)_colorConverter.ConvertFromInvariantString(xe.Value);
				}
			}
		}

		public void AddDefaultColor()
		{
			Color newColor = GetDefaultColor(_defaultColors, Count);

			// Check if we have similar color already, and if so, pick another
			if (this.Any(clr => AreSimilar(clr, newColor, 1)))
			{
				// Scans palette-derived defaults 0..99, skipping the one just rejected; if none is
				// distinct, the last one tried (index 99) is added anyway.
				for (int n = 0; n < 100; n++)
				{
					if (n == Count)
						continue;

					newColor = GetDefaultColor(_defaultColors, n);
					if (!this.Any(clr => AreSimilar(clr, newColor, 1)))
						break;
				}
			}
			Add(newColor);
		}
	}
}
