/*
 * Builds the popup that pops out of a pressed key to show extra keys in a 3x3 grid around it.
 * CreateAndLoadLayout tries each candidate arrangement in s_buttonLayout, and GetLayoutExtents
 * reports which cells of a candidate are occupied and where key 0 sits. Each candidate is
 * positioned so that key 0 lands on the pressed key. The first candidate that fits on screen is
 * used; if none fits, the one with the largest visible area is used. The chosen grid becomes a
 * LayoutDef that is loaded into the keypad, and the popup is resized to match. Releasing the mouse
 * anywhere closes the owning popup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Jalvador.HMI.Controls
{
	internal class KeyExtenderPopupContent : KeypadBase
	{
		private KeyExtenderPopup _owner;
		/// <summary>
		/// Holds 9-byte candidates, each a 3x3 grid in row-major order. Each byte is the index of
		/// the key shown in that cell, and a cell counts as empty when its index is not below the
		/// key count.
		/// </summary>
		private static byte[] s_buttonLayout = { 
			8, 7, 4, 5, 2, 1, 6, 3, 0, 
			7, 6, 8, 2, 1, 4, 3, 0, 5, 
			4, 2, 1, 5, 3, 0, 6, 7, 8,
			2, 1, 3, 4, 0, 5, 6, 7, 8,
			1, 2, 4, 0, 3, 5, 8, 7, 6, 
			4, 5, 8, 1, 2, 6, 0, 3, 7, 
			4, 1, 0, 5, 2, 3, 6, 7, 8,
			1, 0, 2, 3, 4, 5, 6, 7, 8,
			0, 1, 2, 3, 4, 5, 6, 7, 8, 
		};

		public KeyExtenderPopupContent(KeyExtenderPopup owner, Jalvador.HMI.Controls.Rendering.DefaultRenderParamDictionary defaultRenderParams)
			: base(defaultRenderParams)
		{
			this._owner = owner;
		}

		/// <summary>
		/// Capturing the mouse on the first move keeps move and release events coming to this
		/// control even when the pointer leaves it, so the release below still closes the popup.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (!Capture)
				Capture = true;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (this._owner != null)
				this._owner.Close();
		}

		/// <summary>
		/// Returns the popup's bounds in the same coordinates as pivot, or an empty rectangle when
		/// there are no keys; as a side effect it sets Size and loads the built layout.
		/// </summary>
		internal Rectangle CreateAndLoadLayout(Rectangle pivot, LayoutDef.Row keys, int btnHGap, int btnVGap, Jalvador.HMI.Controls.Rendering.RenderParamDictionary rpBase)
		{
			if (keys == null || keys.Keys.Count==0)
				return new Rectangle();

			// Candidates
			Point bestPt = pivot.Location;
			// The best-candidate fields start out as the pivot, and the first candidate that does
			// not fit always replaces them.
			Rectangle bestCandidateLayout = pivot;
			Rectangle bestCandidateRect = pivot;
			int bestCandidateOffset = 0;
			int bestCandidateArea = 0;

			// The work area is taken at the origin with only its size, so the fit test assumes the
			// screen starts at (0,0).
			Size screen = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Size;
			Rectangle workingRect = new Rectangle(0,0,screen.Width,screen.Height);

			const int LAYOUT_SIZE_IN_BYTES = 9;
			int candidates = s_buttonLayout.Length/LAYOUT_SIZE_IN_BYTES;
			for (int ci=0; ci<candidates; ci++)
			{
				int layoutIndex = ci*LAYOUT_SIZE_IN_BYTES;

				Point pivotP;
				Rectangle layoutExtents = GetLayoutExtents(layoutIndex, keys.Keys, out pivotP);
				// The cell of key 0 is aligned to pivot, and the rectangle is widened by one gap
				// on each side. For example, with pivot at x=100, width 40, gap 4, extents.X=1 and
				// key 0 in column 2: x = 100 + (1-2)*44 - 4 = 52. Two columns give a width of 2*44
				// + 4 = 92.
				Rectangle popupRect = new Rectangle(
					pivot.X + (layoutExtents.X - pivotP.X)*(pivot.Width+btnHGap) - btnHGap, 
					pivot.Y + (layoutExtents.Y-pivotP.Y)*(pivot.Height+btnVGap) - btnVGap, 
					layoutExtents.Width*(pivot.Width+btnHGap) + btnHGap, 
					layoutExtents.Height*(pivot.Height+btnVGap) + btnVGap);

				// If everything fits, use this layout
				if (!workingRect.Contains(popupRect))
				{
					// Work out intersection
					Rectangle rc = workingRect;
					// rc becomes the part of the popup that is visible on screen, and its area
					// ranks the candidates that do not fit.
					rc.Intersect(popupRect);

					// If it's bigger that the previously found candidate, save it
					if (ci==0)
					{
						// The first candidate is stored even when its visible area is zero, so a
						// fallback exists before any comparison is made.
						bestCandidateArea = rc.Width * rc.Height;
						bestPt = pivotP;
						bestCandidateLayout = layoutExtents;
						bestCandidateRect = popupRect;
						bestCandidateOffset = layoutIndex;
						continue;
					}
					else
					{
						// A later candidate replaces the stored one only when its visible area is
						// strictly larger, so on ties the earlier candidate wins.
						if (rc.Width>0 && rc.Height>0 && bestCandidateArea < rc.Width * rc.Height)
						{
							bestCandidateArea = rc.Width * rc.Height;
							bestPt = pivotP;
							bestCandidateLayout = layoutExtents;
							bestCandidateRect = popupRect;
							bestCandidateOffset = layoutIndex;
						}

						// not the last one? try the next candidate
						if (ci<candidates-1)
							continue;

						// last one? better use the best candidate
						pivotP = bestPt;
						// On the final candidate, the stored best replaces the current values, so
						// the build below uses it.
						layoutExtents = bestCandidateLayout;
						popupRect = bestCandidateRect;
						layoutIndex = bestCandidateOffset;
					}
				}

				// build layout
				LayoutDef.Row[] allrows = new LayoutDef.Row[layoutExtents.Height];
				for (int row=0;row<layoutExtents.Height;row++)
				{
					// Maps row `row` of the occupied extents back into the 3x3 grid at column
					// extents.X. The inner loop then walks extents.Width cells to the right.
					int srcIndex = layoutIndex + (layoutExtents.Y + row)*3 + layoutExtents.X;
					List<KeyDef> rowKeys = new List<KeyDef>(layoutExtents.Width);
					// Cells with an index not below the key count get a blank KeyDef, so every row
					// keeps the full width of the extents.
					for (int i=0;i<layoutExtents.Width;i++,srcIndex++)
					{
						if (s_buttonLayout[srcIndex]<keys.Keys.Count)
							rowKeys.Add(keys.Keys[s_buttonLayout[srcIndex]]);
						else
							rowKeys.Add(new KeyDef(null, null, null, null, 1, 1, 1, 0, null, null));
					}
					allrows[row] = new LayoutDef.Row(rowKeys);
				}

				// The margin uses the gaps on all four sides, which matches the extra gap added
				// around popupRect.
				this.Size = popupRect.Size;
				LayoutDef result = new LayoutDef("popup", allrows, new int[] { btnHGap,btnVGap, btnHGap,btnVGap }, btnHGap, btnVGap, null, rpBase);
				if (result!=null)
					LoadLayoutDef(result);

				
				return popupRect;
			}

			return new Rectangle();
		}

		/// <summary>
		/// Scans the 9 cells at layoutIndex and returns the bounding box, in cell units, of those
		/// holding a valid key index. ptZeroElement receives the cell holding index 0, or (0,0) if
		/// none does.
		/// </summary>
		private Rectangle GetLayoutExtents(int layoutIndex, List<KeyDef> keys, out Point ptZeroElement)
		{
			// The count is cast to a byte before it is compared with the table entries.
			int keysCount = (byte) keys.Count;
			int min_x = 255;
			int min_y = 255;
			int max_x = 0;
			int max_y = 0;

			int x0 = 0;
			int y0 = 0;

			for (int i=0;i<9;i++)
			{
				byte n = s_buttonLayout[i+layoutIndex];
				int x = (i%3);
				int y = (i/3);
				if (n<keysCount)
				{
					if (min_x > x)
						min_x = x;
					if (max_x < x)
						max_x = x;
					if (min_y > y)
						min_y = y;
					if (max_y < y)
						max_y = y;
				}

				if (n==0)
				{
					x0 = x;
					y0 = y;
				}

			}

			ptZeroElement = new Point(x0, y0);
			// For example, occupied cells in columns 1–2 and rows 0–2 give (1, 0, 2, 3).
			return new Rectangle(min_x, min_y, max_x-min_x+1, max_y-min_y+1);
		}
	}
}
