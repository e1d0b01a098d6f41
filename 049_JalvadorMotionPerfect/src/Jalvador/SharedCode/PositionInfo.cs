/*
 * Saves and loads a placement rectangle and two alignments in a fixed 19-byte binary layout. The
 * layout is a version byte of 2, then four 4-byte floats (X, Y, Width, Height) in BitConverter's
 * machine byte order, then one byte per alignment.
 */
using System;
using System.Drawing;
using System.IO;

namespace Jalvador.SharedCode
{
	[Serializable]
	internal struct PositionInfo
	{
		public const byte version = 2;
		private const int float_size = 4;

		public RectangleF           placement;
		public HorizontalAlignment  horizontalAlignment;
		public VerticalAlignment    verticalAlignment;

		public void WriteBinary(Stream stream)
		{
			// Writes the literal 2, which ReadBinary insists on, so a change of format must update
			// both places together.
			stream.WriteByte(2);  // VERSION
			stream.Write(BitConverter.GetBytes(placement.X     ), 0, float_size);
			stream.Write(BitConverter.GetBytes(placement.Y     ), 0, float_size);
			stream.Write(BitConverter.GetBytes(placement.Width ), 0, float_size);
			stream.Write(BitConverter.GetBytes(placement.Height), 0, float_size);
			
			stream.WriteByte((byte)horizontalAlignment);
			stream.WriteByte((byte)verticalAlignment);
		}

		public bool ReadBinary(Stream stream)
		{
			// A wrong version byte or end of stream (-1) returns false at once, before any field
			// is changed.
			int read = stream.ReadByte();
			if (read != 2) return false;  // VERSION

			if (read == 2)
			{
				const int length = 4 * float_size;
				byte[] input = new byte[length];
				// The four floats are taken from one Read call, and fewer than 16 bytes returns
				// false. Fields set before a later failure keep their new values.
				if (stream.Read(input, 0, length) < length) return false;
				placement.X      = BitConverter.ToSingle(input, 0);
				placement.Y      = BitConverter.ToSingle(input, float_size);
				placement.Width  = BitConverter.ToSingle(input, 2*float_size);
				placement.Height = BitConverter.ToSingle(input, 3*float_size);

				read = stream.ReadByte();
				if (read == -1) return false;
				// The byte is cast without checking it against the defined alignments. An unknown
				// value only fails later, in the AlignmentExtensions conversions.
				horizontalAlignment = (HorizontalAlignment)(byte)read;
				
				read = stream.ReadByte();
				if (read == -1) return false;
				verticalAlignment = (VerticalAlignment)(byte)read;
				return true;
			}
			else
				return false;
		}
	}
}
