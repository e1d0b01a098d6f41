/*
 * Converts between the code's own unqualified horizontal and vertical alignment values and the
 * matching WPF layout alignments, WPF brush tile alignments and System.Drawing string alignments.
 * Each method is an independent switch, so nothing is shared and calls may come in any order. The
 * brush alignment conversions go both ways, which lets a value survive a round trip through WPF
 * and back.
 */
using System;
using System.Drawing;

namespace Jalvador.SharedCode
{
	internal static class AlignmentExtensions
	{
		/// <summary>
		/// Any value outside the three named cases throws ArgumentException whose message is the
		/// literal parameter name, and does not fall back to a default.
		/// </summary>
		public static System.Windows.HorizontalAlignment ToWPFAlignment(this HorizontalAlignment alignment)
		{
			switch (alignment)
			{
				case HorizontalAlignment.Left   : return System.Windows.HorizontalAlignment.Left;
				case HorizontalAlignment.Center : return System.Windows.HorizontalAlignment.Center;
				case HorizontalAlignment.Right  : return System.Windows.HorizontalAlignment.Right;
				default : throw new System.ArgumentException("alignment");
			}
		}

		public static System.Windows.VerticalAlignment ToWPFAlignment(this VerticalAlignment alignment)
		{
			switch (alignment)
			{
				case VerticalAlignment.Top    : return System.Windows.VerticalAlignment.Top;
				case VerticalAlignment.Center : return System.Windows.VerticalAlignment.Center;
				case VerticalAlignment.Bottom : return System.Windows.VerticalAlignment.Bottom;
				default : throw new System.ArgumentException("alignment");
			}
		}

		/// <summary>
		/// Gives the position of a brush's content inside the painted area rather than the layout
		/// position of an element, so it returns AlignmentX and not HorizontalAlignment.
		/// </summary>
		public static System.Windows.Media.AlignmentX ToWPFBrushAlignment(this HorizontalAlignment alignment)
		{
			switch (alignment)
			{
				case HorizontalAlignment.Left   : return System.Windows.Media.AlignmentX.Left;
				case HorizontalAlignment.Center : return System.Windows.Media.AlignmentX.Center;
				case HorizontalAlignment.Right  : return System.Windows.Media.AlignmentX.Right;
				default : throw new System.ArgumentException("alignment");
			}
		}
		
		/// <summary>
		/// Inverse of the AlignmentX conversion above: Left, Center and Right map straight back, so
		/// converting there and back returns the starting value.
		/// </summary>
		public static HorizontalAlignment ToHorizontalAlignment(this System.Windows.Media.AlignmentX alignment)
		{
			switch (alignment)
			{
				case System.Windows.Media.AlignmentX.Left   : return HorizontalAlignment.Left;
				case System.Windows.Media.AlignmentX.Center : return HorizontalAlignment.Center;
				case System.Windows.Media.AlignmentX.Right  : return HorizontalAlignment.Right;
				default : throw new System.ArgumentException("alignment");
			}
		}

		public static System.Windows.Media.AlignmentY ToWPFBrushAlignment(this VerticalAlignment alignment)
		{
			switch (alignment)
			{
				case VerticalAlignment.Top    : return System.Windows.Media.AlignmentY.Top;
				case VerticalAlignment.Center : return System.Windows.Media.AlignmentY.Center;
				case VerticalAlignment.Bottom : return System.Windows.Media.AlignmentY.Bottom;
				default : throw new System.ArgumentException("alignment");
			}
		}
		
		public static VerticalAlignment ToVerticalAlignment(this System.Windows.Media.AlignmentY alignment)
		{
			switch (alignment)
			{
				case System.Windows.Media.AlignmentY.Top    : return VerticalAlignment.Top;
				case System.Windows.Media.AlignmentY.Center : return VerticalAlignment.Center;
				case System.Windows.Media.AlignmentY.Bottom : return VerticalAlignment.Bottom;
				default : throw new System.ArgumentException("alignment");
			}
		}

		/// <summary>
		/// StringAlignment has no left or right, only Near, Center and Far measured from where the
		/// text starts, so Left becomes Near and Right becomes Far.
		/// </summary>
		public static System.Drawing.StringAlignment ToDrawingsStringAlignment(this HorizontalAlignment alignment)
		{
			switch (alignment)
			{
				case HorizontalAlignment.Left   : return System.Drawing.StringAlignment.Near;
				case HorizontalAlignment.Center : return System.Drawing.StringAlignment.Center;
				case HorizontalAlignment.Right  : return System.Drawing.StringAlignment.Far;
				default : throw new System.ArgumentException("alignment");
			}
		}
		
		/// <summary>
		/// The vertical case follows the same scheme, with Top becoming Near and Bottom becoming
		/// Far.
		/// </summary>
		public static System.Drawing.StringAlignment ToDrawingsStringAlignment(this VerticalAlignment alignment)
		{
			switch (alignment)
			{
				case VerticalAlignment.Top    : return System.Drawing.StringAlignment.Near;
				case VerticalAlignment.Center : return System.Drawing.StringAlignment.Center;
				case VerticalAlignment.Bottom : return System.Drawing.StringAlignment.Far;
				default : throw new System.ArgumentException("alignment");
			}
		}
	}
}
