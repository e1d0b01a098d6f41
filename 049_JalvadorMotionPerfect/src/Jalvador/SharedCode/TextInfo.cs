using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;

namespace Jalvador.SharedCode
{
	/// <summary>
	/// Represents a collection of characteristics that define how a passage of text 
	/// should be rendered.
	/// </summary>
	[Serializable]
	internal struct TextInfo
	{
		/// <summary>
		/// Serialization schema version identifier.
		/// </summary>
		public const byte version = 3;
		
		/// <summary>
		/// Text position.
		/// </summary>
		public PositionInfo posInfo;

		/// <summary>
		/// Text font.
		/// </summary>
		public FontInfo fontInfo;

		/// <summary>
		/// Text color. Text will not be drawn if alpha is zero.
		/// </summary>
		public MPColor textColor;

		/// <summary>
		/// Text shadow horizontal offset.
		/// </summary>
		public float shadowOffsetX;

		/// <summary>
		/// Text shadow vertical offset.
		/// </summary>
		public float shadowOffsetY;

		/// <summary>
		/// Text shadow color.
		/// </summary>
		public MPColor shadowColor;

		/// <summary>
		/// Backing rectangle color.
		/// </summary>
		public MPColor canvasRectColor;

		/// <summary>
		/// Backing rectangle corner radius.
		/// </summary>
		public float canvasRectCornerRadius;
		
		private const int int_size = sizeof(Int32);
		private const int float_size = sizeof(float);

		/// <summary>
		/// Writes the text info to a stream.
		/// </summary>
		/// <param name="stream">The stream to which to write the data.</param>
		public void WriteBinary(Stream stream)
		{
			// The write order here must match the read order in ReadBinary exactly, with shadow
			// colour before the two shadow offsets.
			stream.WriteByte(version);

			posInfo.WriteBinary(stream);
			fontInfo.WriteBinary(stream);
			textColor.WriteBinary(stream);
			shadowColor.WriteBinary(stream);

			stream.Write(BitConverter.GetBytes(shadowOffsetX), 0, float_size);
			stream.Write(BitConverter.GetBytes(shadowOffsetY), 0, float_size);

			canvasRectColor.WriteBinary(stream);
			stream.Write(BitConverter.GetBytes(canvasRectCornerRadius), 0, float_size);
		}

		/// <summary>
		/// Reads text info from a stream.
		/// </summary>
		/// <param name="stream">The stream from which the data is to be read.</param>
		/// <returns></returns>
		public bool ReadBinary(Stream stream)
		{
			byte[] buffer = new byte[Math.Max(int_size, float_size)];
			// Older versions are accepted and passed to the colour readers so they can parse older
			// colour layouts; only versions above 3 are rejected.
			int infoVersion = stream.ReadByte();

			if (infoVersion > version)
			{
				// Bad version
				return false;
			}

			// The position and font readers check their own version bytes and do not take
			// infoVersion.
			if (!posInfo.ReadBinary(stream))
				return false;
			if (!fontInfo.ReadBinary(stream))
				return false;

			if (!textColor.ReadBinary(stream, infoVersion))
				return false;

			if (!shadowColor.ReadBinary(stream, infoVersion))
				return false;

			if (stream.Read(buffer, 0, float_size) < float_size)
				return false;
			shadowOffsetX = BitConverter.ToSingle(buffer, 0);

			if (stream.Read(buffer, 0, float_size) < float_size)
				return false;
			shadowOffsetY = BitConverter.ToSingle(buffer, 0);

			if (!canvasRectColor.ReadBinary(stream, infoVersion))
				return false;

			if (stream.Read(buffer, 0, float_size) < float_size)
				return false;
			canvasRectCornerRadius = BitConverter.ToSingle(buffer, 0);

			// All done.
			return true;
		}

		/// <summary>
		/// Returns a rounded GraphicsPath.
		/// </summary>
		/// <param name="bounds">The bounding rectangle of resulting path.</param>
		/// <param name="radius">The corner radius.</param>
		public static GraphicsPath RoundedRect(RectangleF bounds, float radius)
		{
			return RoundedRect(bounds, radius, radius, radius, radius);
		}

		/// <summary>
		/// Returns a rounded GraphicsPath with different radius for each corner.
		/// Warning: very unclean implementation.
		/// </summary>
		/// <param name="bounds">The bounding rectangle of resulting path.</param>
		/// <param name="radius1">The top left corner radius.</param>
		/// <param name="radius2">The top right corner radius.</param>
		/// <param name="radius3">The bottom right corner radius.</param>
		/// <param name="radius4">The bottom left corner radius.</param>
		public static GraphicsPath RoundedRect(RectangleF bounds, float radius1, float radius2, float radius3, float radius4)
		{
			// Each corner uses a square of side twice its radius, so radius 5 gives a 10 by 10 arc
			// box anchored at that corner.
			float diameter1 = radius1 * 2;
			float diameter2 = radius2 * 2;
			float diameter3 = radius3 * 2;
			float diameter4 = radius4 * 2;

			RectangleF arcRect1 = new RectangleF(bounds.Location, new SizeF(diameter1, diameter1));
			RectangleF arcRect2 = new RectangleF(bounds.Location, new SizeF(diameter2, diameter2));
			RectangleF arcRect3 = new RectangleF(bounds.Location, new SizeF(diameter3, diameter3));
			RectangleF arcRect4 = new RectangleF(bounds.Location, new SizeF(diameter4, diameter4));
			GraphicsPath path = new GraphicsPath();

			// top left
			if (radius1 == 0)
			{
				// A zero-length line keeps a sharp corner as a point in the figure, so CloseFigure
				// still joins all four corners.
				path.AddLine(arcRect1.Location, arcRect1.Location);
			}
			else
			{
				// Arcs are added clockwise from 180 degrees, so the path runs top left, top right,
				// bottom right, bottom left.
				path.AddArc(arcRect1, 180, 90);
			}

			// top right
			arcRect2.X = bounds.Right - diameter2;

			if (radius2 == 0)
			{
				path.AddLine(arcRect2.Location, arcRect2.Location);
			}
			else
			{
				path.AddArc(arcRect2, 270, 90);
			}

			// bottom right
			arcRect3.X = bounds.Right - diameter3;
			arcRect3.Y = bounds.Bottom - diameter3;

			if (radius3 == 0)
			{
				path.AddLine(arcRect3.Location, arcRect3.Location);
			}
			else
			{
				path.AddArc(arcRect3, 0, 90);
			}

			// bottom left
			arcRect4.X = bounds.Right - diameter4;
			arcRect4.Y = bounds.Bottom - diameter4;
			// This overrides the X set two lines above, so the bottom left arc box sits on the
			// left edge.
			arcRect4.X = bounds.Left;

			if (radius4 == 0)
			{
				path.AddLine(arcRect4.Location, arcRect4.Location);
			}
			else
			{
				path.AddArc(arcRect4, 90, 90);
			}

			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Draws a string with given graphics object and given attributes.
		/// </summary>
		/// <param name="g">The <see cref="System.Drawing.Graphics"/> object to which the text is drawn.</param>
		/// <param name="text">The string to draw.</param>
		/// <param name="drawSelectionRectangle">Whether to draw helper graphics for exposure configuration.</param>
		public void DrawText(Graphics g, string text, bool drawSelectionRectangle, SplashScreenParameters parms)
		{
			// Text with zero alpha in the stored colour is skipped even if the skin supplies a
			// visible colour for its resource name.
			if (string.IsNullOrEmpty(text) || textColor.a == 0)
				return;

			// fontInfo.pixelSize is intended to be an absolute measure, not 
			// scaled by the DPI
			var font = fontInfo.CreateFont();

			g.TextRenderingHint = TextRenderingHint.AntiAlias;

			var boundsRectangle = posInfo.placement;

			// The backing rectangle is filled before the text so the text draws on top of it.
			if (canvasRectColor.a > 0)
			{
				var brush = new SolidBrush(canvasRectColor.ToSDColor());
				if (canvasRectCornerRadius > 0)
				{
					using (GraphicsPath strawberry = RoundedRect(boundsRectangle, canvasRectCornerRadius))
					{
						g.FillPath(brush, strawberry);
					}
				}
				else
				{
					g.FillRectangle(brush, boundsRectangle);
				}
			}

			var format = new StringFormat(StringFormatFlags.FitBlackBox);
			format.Alignment = posInfo.horizontalAlignment.ToDrawingsStringAlignment();
			format.LineAlignment = posInfo.verticalAlignment.ToDrawingsStringAlignment();

			var shadowRect = boundsRectangle;
			// The shadow is the text box moved by the offsets, so offsets of 2 and 2 draw the
			// shadow two pixels right and down.
			shadowRect.Offset(shadowOffsetX, shadowOffsetY);

			if (drawSelectionRectangle)
			{
				var rect = Rectangle.Truncate(boundsRectangle);

				// first draw black lines in gaps of white
				var pen = new Pen(Color.FromArgb(96, Color.Black));
				pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				pen.DashPattern = new float[] { 4, 4 };
				g.DrawRectangle(pen, rect);

				// then draw white lines in gaps of black
				pen.DashOffset = 4;
				pen.Color = Color.FromArgb(96, Color.White);
				g.DrawRectangle(pen, rect);
			}

			// Draw shadow if we have one
			if (shadowOffsetX != 0 || shadowOffsetY != 0 || shadowColor.a != 0)
			{
				Color scol;
				// A skin colour named by ResourceName wins; the stored colour is only a fallback.
				if (!parms.GetColor(shadowColor.ResourceName, out scol))
					scol = shadowColor.ToSDColor();
				if (scol.A > 0)
					g.DrawString(text, font, new SolidBrush(scol), shadowRect, format);
			}

			// Now the main text
			Color tcol;
			if (!parms.GetColor(textColor.ResourceName, out tcol))
				tcol = textColor.ToSDColor();
			// The shadow is drawn first so the main text covers it.
			if (tcol.A != 0)
				g.DrawString(text, font, new SolidBrush(tcol), boundsRectangle, format);
		}
	}
}
