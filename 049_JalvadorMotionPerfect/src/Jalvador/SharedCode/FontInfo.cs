using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Windows.Media;

namespace Jalvador.SharedCode
{
	/// <summary>
	/// Represents a font in a form that is suitable for serialization.
	/// </summary>
	[Serializable]
	internal struct FontInfo
	{
		/// <summary>
		/// Serialization schema version identifier.
		/// </summary>
		public const byte version = 1;

		private const int int_size = sizeof(Int32);
		private const int float_size = sizeof(float);

		/// <summary>
		/// The family name of the font.
		/// </summary>
		public string familyName;	// "Arial"

		/// <summary>
		/// The height of the font in pixels.
		/// </summary>
		public float pixelSize;		// 14.0f;

		/// <summary>
		/// The style of the font.
		/// </summary>
		public FontStyle style;		// FontStyle.Bold;

		/// <summary>
		/// Writes the font info to a stream.
		/// </summary>
		/// <param name="stream">The stream to which to write the data.</param>
		public void WriteBinary(Stream stream)
		{
			// Layout is a version byte, an Int32 byte count, the UTF-8 family bytes, a float size
			// and one style byte, so "Arial" takes 1+4+5+4+1 = 15 bytes.
			stream.WriteByte(version);

			var familyBytes = System.Text.Encoding.UTF8.GetBytes(familyName);
			// BitConverter uses machine byte order, so the reader must run with the same
			// endianness as the writer.
			stream.Write(BitConverter.GetBytes(familyBytes.Length), 0, int_size);
			stream.Write(familyBytes, 0, familyBytes.Length);

			stream.Write(BitConverter.GetBytes(pixelSize), 0, float_size);

			// The style is truncated to one byte; only flag values below 256 survive a round trip.
			stream.WriteByte((byte)style);
		}

		/// <summary>
		/// Reads font info from a stream.
		/// </summary>
		/// <param name="stream">The stream from which the data is to be read.</param>
		/// <returns></returns>
		public bool ReadBinary(Stream stream)
		{
			// An exact version match is required, so any other font version byte, or -1 at end of
			// stream, rejects the record.
			int fontVersion = stream.ReadByte();

			if (fontVersion != version)
			{
				return false;
			}

			if (fontVersion == version)
			{
				byte[] buffer = new byte[Math.Max(int_size, float_size)];

				if (stream.Read(buffer, 0, int_size) < int_size)
					return false;
				int familyLength = BitConverter.ToInt32(buffer, 0);
				// A zero or negative length is rejected, so a font with an empty family name can
				// be written but never read back.
				if (familyLength <= 0)
					return false;

				byte[] familyArray = new byte[familyLength];
				// A single Read call may return fewer bytes than asked, which is treated here as
				// failure.
				if (stream.Read(familyArray, 0, familyLength) < familyLength)
					return false;
				familyName = System.Text.Encoding.UTF8.GetString(familyArray);

				if (stream.Read(buffer, 0, float_size) < float_size)
					return false;
				pixelSize = BitConverter.ToSingle(buffer, 0);

				int styleAsInt = stream.ReadByte();
				if (styleAsInt == -1)
					return false;
				style = (FontStyle)styleAsInt;

				// All done.
				return true;
			}
			return false;
		}

		/// <summary>
		/// Creates the font described by this FontInfo struct.
		/// </summary>
		/// <returns><see cref="System.Drawing.Font"/> object.</returns>
		public System.Drawing.Font CreateFont()
		{
			// GraphicsUnit.Pixel keeps the size in pixels rather than points, so the same number
			// draws the same height whatever the Graphics page unit.
			return new System.Drawing.Font(familyName, pixelSize, style, GraphicsUnit.Pixel);
		}
	}
}
