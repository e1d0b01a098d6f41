/*
 * Static GDI and GDI+ drawing helpers for the progress control, plus the parameter class the
 * control fills in. `SpanT` reduces a rectangle to its extent along one orientation axis and can
 * write that extent back. `DrawFrame` paints square or rounded borders and fills through Win32
 * calls on an HDC. `DrawImage` draws a GDI+ image, optionally through a cached canvas. The
 * `DrawImageGDI` overloads alpha-blend an HBITMAP onto a device context.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls.Rendering
{
	internal static class Renderer
	{
		#region SpanT structure
		/// <summary>
		/// A one-dimensional interval whose `End` is exclusive.
		/// </summary>
		public struct SpanT
		{
			public int Start;
			public int Length;

			static public readonly Renderer.SpanT Zero;

			public int End { get { return this.Start + this.Length; } }

			public SpanT(int start, int length)
			{
				Start = start;
				Length = length;
			}

			//
			// Summary:
			//     Checks if the span intersects with the other span.
			//
			// Parameters:
			//   other:
			//     Span to check against
			//
			// Returns:
			//     The result is true if spans intersect.
			//
			public bool Intersects(ref Renderer.SpanT other)
			{
				// Half-open test, so touching spans do not intersect: [0,10) and [10,15) give
				// false.
				return this.Start < other.End && this.End > other.Start;
			}

			public void ApplyTo(ref System.Drawing.Rectangle rect, Orientation orientation)
			{
				if (orientation == System.Windows.Forms.Orientation.Horizontal)
				{
					// Writes only the axis picked by the orientation. The other axis of the
					// rectangle is left as it was.
					rect.X = Start; rect.Width = Length;
				}
				else
				{
					rect.Y = Start; rect.Height = Length;
				}
			}

            public static SpanT FromRect(ref Rectangle rect, Orientation orientation)
            {
                SpanT span = default(SpanT);
                if(orientation == Orientation.Horizontal)
                {
                    span.Start = rect.X;
                    span.Length = rect.Width;
                }
                else
                {
                    span.Start = rect.Y;
                    span.Length = rect.Height;
                }
                return span;
            }
        }
        #endregion SpanT structure

        #region DrawFrame
		public static void DrawFrame(
			System.Drawing.Rectangle	pos,
			int							thickness,
			int							cornerRadius,
			System.Drawing.Color		frameColor,
			System.Drawing.Color		fillColor, 
			System.Drawing.Color		cornerFillColor, 
			nint					hDC)
		{
			// Thickness and radius are clamped to half the smaller side. Example: a 40x10
			// rectangle allows at most 5, so thickness 8 becomes 5.
			int maxRadius = System.Math.Min(pos.Width, pos.Height) >> 1;

			int borderThickness	= thickness;
			int cornerRadiusOut	= cornerRadius;
			if (borderThickness < 0) borderThickness = 0;
			else if (borderThickness > maxRadius) borderThickness = maxRadius;

			if (cornerRadiusOut < 0) cornerRadiusOut = 0;
			else if (cornerRadiusOut > maxRadius) cornerRadiusOut = maxRadius;

			System.Drawing.Rectangle rect = pos;
			// Rectangles of 2 pixels or less in either dimension get no border. They are only
			// filled when no border was requested and the fill color is visible, and then the
			// method returns.
			if (rect.Width <= 2 || rect.Height <= 2)
			{
				if (thickness <= 0 && fillColor.A != 0)
				{
					using (Win32.SolidBrush tmp = new Win32.SolidBrush(thickness > 0 ? frameColor : fillColor))
					{
						Win32.RECT r = new Win32.RECT(rect);
						Win32.FillRect(hDC, ref r, tmp.Handle);
					}
				}
				return;
			}
			// A fully transparent fill gets no brush at all, so nothing is filled.
			using (Win32.SolidBrush alphaBrush = (fillColor.A != 0 ? new Win32.SolidBrush(fillColor) : null))
			{
				Win32.RECT r = new Win32.RECT(rect);
				if (cornerRadiusOut <= 0)
				{
					if (alphaBrush != null)
						Win32.FillRect(hDC, ref r, alphaBrush.Handle);
					if (borderThickness > 0)
					{
						using (Win32.SolidBrush borderBrush = new Win32.SolidBrush(frameColor))
						{
							// Square border: after the full fill, four strips of `borderThickness`
							// are painted (top, bottom, left, right), and the corner pixels are
							// painted twice.
							r.Bottom= r.Top + borderThickness;
							Win32.FillRect(hDC, ref r, borderBrush.Handle);
							r.Bottom= rect.Bottom;
							r.Top	= r.Bottom - borderThickness;
							Win32.FillRect(hDC, ref r, borderBrush.Handle);
							r.Top	= rect.Top;
							r.Bottom= rect.Bottom;
							r.Right	= r.Left	+ borderThickness;
							Win32.FillRect(hDC, ref r, borderBrush.Handle);
							r.Right = rect.Right;
							r.Left	= r.Right	- borderThickness;
							Win32.FillRect(hDC, ref r, borderBrush.Handle);
						}
					}
				}
				else
				{
					// Half of (thickness − 1) widens the corner-erase radius so the erase reaches
					// under a thick pen's outer edge. Thickness 5 gives 2.
					int roundCorrect = borderThickness > 0 ? ((borderThickness - 1) >> 1) : 0;
					if(cornerFillColor.A != 0)
					{
						// Paints `cornerFillColor` in the corners outside the rounded shape.
						Jalvador.HMI.Support.ButtonRenderer.EraseRoundedBackground(hDC, rect, cornerRadiusOut + roundCorrect, cornerFillColor);
					}
					int startHalfPenWidth, endHalfPenWidth;
					if (borderThickness > 0)
					{
						// we can move 1 pixel to bottom right with left reduction, so we
						// must account for that too
						startHalfPenWidth	= (borderThickness >> 1);
						// A GDI pen is centered on its path, so the outline is inset by half the
						// pen on the top-left and by the rest on the bottom-right. Thickness 4
						// gives insets 2 and 1.
						endHalfPenWidth		= ((borderThickness - 1) >> 1);
						// If the inset would leave 2 pixels or less, the start inset is dropped
						// first, then the end inset too if still needed.
						if ((r.Width - (startHalfPenWidth + endHalfPenWidth)) <= 2 || 
							(r.Height - (startHalfPenWidth + endHalfPenWidth)) <= 2)
							startHalfPenWidth = 0;
						if((r.Width - (startHalfPenWidth + endHalfPenWidth)) <= 2 ||
							(r.Height - (startHalfPenWidth + endHalfPenWidth)) <= 2)
							endHalfPenWidth = 0;
						// The null stock brush lets `RoundRect` stroke the border without filling
						// when the fill is transparent.
						using (new Win32.SelectGdiObject(hDC, alphaBrush != null ? alphaBrush.Handle : Win32.GetStockObject(Win32.StockObjects.NULL_BRUSH)))
						using (Win32.Pen borderPen = new Win32.Pen(0, borderThickness, frameColor)) // PS_SOLID
						using (new Win32.SelectGdiObject(hDC, borderPen.Handle))
						{
							// this must be RoundRect in order to accept pen and brush
							Win32.RoundRect(
								hDC,
								r.X + startHalfPenWidth,
								r.Y + startHalfPenWidth,
								r.Right - endHalfPenWidth,
								r.Bottom - endHalfPenWidth,
								(cornerRadiusOut << 1),
								(cornerRadiusOut << 1)
							);
						}
					}
					else
					{
						// A negative correction moves right and bottom out one pixel, since with a
						// null pen the filled shape otherwise stops one pixel short.
						int correct = -1;
						using (new Win32.SelectGdiObject(hDC, alphaBrush != null ? alphaBrush.Handle : Win32.GetStockObject(Win32.StockObjects.NULL_BRUSH)))
						using (new Win32.SelectGdiObject(hDC, Win32.GetStockObject(Win32.StockObjects.NULL_PEN)))
						{
							// this must be RoundRect in order to accept pen and brush
							Win32.RoundRect(
								hDC,
								r.X,
								r.Y,
								r.Right - correct,
								r.Bottom - correct,
								(cornerRadiusOut << 1),
								(cornerRadiusOut << 1)
							);
						}
					}
				}
			}
		} // DrawFrame
		#endregion DrawFrame

		#region DrawImage
		public static void DrawImage(Graphics g, ref Rectangle rectDst, Image image, ref Rectangle rectSrc, SolidBrush backBrush, bool flickerFree)
		{
			if (image == null)
				return;

			// The off-screen canvas is used only for flicker-free requests with a visible
			// background and an image that has alpha.
			bool renderToCanvas	= flickerFree && (backBrush != null) && (backBrush.Color.A != 0);

			CanvasBitmap backBitmap = null;
			Graphics bg = null;
			Rectangle rect = rectDst;

			bool hasAlpha = ((image.PixelFormat & PixelFormat.Alpha) != PixelFormat.Undefined || (image.PixelFormat & PixelFormat.PAlpha) != PixelFormat.Undefined);
			renderToCanvas &= hasAlpha;
			try
			{
				if (renderToCanvas)
				{
					// The canvas is drawn at its own origin, and the result is later copied to
					// `rectDst`.
					rect.X = rect.Y = 0;
					backBitmap = CanvasCache.GetCanvas(rect.Width, rect.Height);
					bg = backBitmap.GetGraphics();
				}
				else
				{
					bg = g;
				}
				if (backBrush != null)
				{
					// The background is filled only under images with alpha, because opaque images
					// cover it fully.
					if(hasAlpha)
						bg.FillRectangle(backBrush, rect);
				}
                PixelOffsetMode pixelMode = bg.PixelOffsetMode;
                InterpolationMode interpolationMode = bg.InterpolationMode;
                // Nearest-neighbor sampling with half-pixel offset copies source pixels without
                // blur. The previous modes are restored afterwards.
                bg.PixelOffsetMode = PixelOffsetMode.Half;
                bg.InterpolationMode = InterpolationMode.NearestNeighbor;
                bg.DrawImage(image, rect, rectSrc, GraphicsUnit.Pixel);
                bg.InterpolationMode = interpolationMode;
                bg.PixelOffsetMode = pixelMode;
            }
			finally
			{
				// Runs in `finally`, so a borrowed canvas is always copied out, and its graphics
				// is disposed and returned to the cache.
				if (backBitmap != null)
				{
					backBitmap.DrawTo(g, rectDst.X, rectDst.Y, rectDst.Width, rectDst.Height);
					bg.Dispose();
					CanvasCache.ReturnCanvas(backBitmap);
				}
			}
		} // DrawImage

		public static void DrawImageGDI(Graphics g, ref Rectangle rectDst, ref Rectangle rectSrc, SolidBrush backBrush, nint hBmp, bool hasAlpha)
		{
			nint hDC = IntPtr.Zero;
			try
			{
				// The HDC is borrowed from the `Graphics` and released in `finally`, even if
				// drawing throws.
				hDC = g.GetHdc();
				DrawImageGDI(hDC, ref rectDst, ref rectSrc, backBrush, hBmp, hasAlpha);
			}
			finally
			{
				g.ReleaseHdc(hDC);
			}
		}

		public static void DrawImageGDI(
			nint hDC,
			ref Rectangle rectDst,
			ref Rectangle rectSrc,
			SolidBrush backBrush,
			nint hBmp,
			bool hasAlpha)
		{
			nint memDC = IntPtr.Zero;
			try
			{
				memDC = Win32.CreateCompatibleDC(hDC);
				// As in `DrawImage`, the destination is cleared to the brush color only for images
				// with alpha.
				if (backBrush != null)
				{
					if (hasAlpha)
					{
						Color clr = backBrush.Color;
						Win32.RECT r = new Win32.RECT(rectDst);
						// clear to specified color
						uint oldCol = Win32.SetBkColor(hDC, Win32.Color2COLORREF(clr));
						int oldMode = Win32.SetBkMode(hDC, 2); // OPAQUE
						// `ExtTextOut` with no text and the opaque flag fills the rectangle with
						// the background color. The previous color and mode are restored right
						// after.
						Win32.ExtTextOut(hDC, 0, 0, 6u, ref r, null, 0, null); // ETO_OPAQUE | ETO_CLIPPED
						Win32.SetBkMode(hDC, oldMode);
						Win32.SetBkColor(hDC, oldCol);
					}
				}

				// The bitmap is selected into the memory DC only for the duration of the blend.
				using (new Win32.SelectGdiObject(memDC, hBmp))
				{
					//Alpha blend the images
					Win32.AlphaBlend(
						hDC,			// hdcDest,
						rectDst.X,		// xoriginDest,
						rectDst.Y,		// yoriginDest,
						rectDst.Width,	// wDest,
						rectDst.Height,	// hDest,
						memDC,			// hdcSrc,
						rectSrc.X,		// xoriginSrc,
						rectSrc.Y,		// yoriginSrc,
						rectSrc.Width,	// wSrc,
						rectSrc.Height, // hSrc,
						Win32.BLENDFUNCTION.WithAlpha);
				}
			}
			finally
			{
				Win32.DeleteDC(memDC); // ignore result
			}
		}
		#endregion DrawImage


		#region ProgressPaintParams structure
		/// <summary>
		/// A class rather than a struct, so the control's `_paint` instance is shared by reference
		/// with the renderer. The color defaults match those set in the control's constructor.
		/// </summary>
		public class ProgressPaintParams
		{
			public System.Int32				CornerRadius;
			public System.Drawing.Color		BorderColor				= System.Drawing.SystemColors.ControlDark;
			public System.Drawing.Color		ProgressColor			= System.Drawing.Color.DarkBlue;
			public System.Drawing.Color		NonProgressColor		= System.Drawing.SystemColors.Control;
			public System.Drawing.Color		NegativeProgressColor	= System.Drawing.Color.DarkBlue;
			public System.Windows.Forms.Orientation		Orientation;
			public System.Int32				BorderThickness			= 1;
			public System.Int32				Padding					= 2;
			/// <summary>
			/// A zero handle means no GDI bitmap is available for that image.
			/// </summary>
			public nint				hTrackImage				= System.IntPtr.Zero;
			public System.Drawing.Image		TrackImage;
			public nint				hProgressImage			= System.IntPtr.Zero;
			public System.Drawing.Image		ProgressImage;
			public Jalvador.HMI.Controls.Rendering.RenderingStyle	BorderStyle		= RenderingStyle.Classic3D;
			/// <summary>
			/// Set by the image provider when each handle is produced.
			/// </summary>
			public bool						TrackImageHasAlpha;
			public bool						ProgressImageHasAlpha;
			public bool						EndCap;
		}
		#endregion // ProgressPaintParams structure
	}
}
