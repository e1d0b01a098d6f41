using System;
using System.IO;
using System.Text;

namespace Jalvador.SharedCode
{
	/// <summary>
	/// A colour of the splash information: alpha, red, green, blue, and optionally the name of a
	/// resource (skin colour) that replaces it when the skin gives one.
	/// </summary>
	[Serializable]
	public struct MPColor
	{
		/// <summary>
		/// The first info version whose colours carry a resource name.
		/// </summary>
		private const int resourceNameVersion = 3;

		public byte a;
		public byte r;
		public byte g;
		public byte b;

		public string ResourceName { get; set; }

		public System.Drawing.Color ToSDColor()
		{
			return System.Drawing.Color.FromArgb(a, r, g, b);
		}

		public System.Windows.Media.Color ToWPFColor()
		{
			return System.Windows.Media.Color.FromArgb(a, r, g, b);
		}

		public void SetFromWPFColor(System.Windows.Media.Color color)
		{
			a = color.A;
			r = color.R;
			g = color.G;
			b = color.B;
		}

		/// <summary>
		/// Writes a, r, g, b and the resource name (an Int32 byte count, then UTF-8).
		/// </summary>
		public void WriteBinary(Stream stream)
		{
			stream.WriteByte(a);
			stream.WriteByte(r);
			stream.WriteByte(g);
			stream.WriteByte(b);
			byte[] name = Encoding.UTF8.GetBytes(ResourceName ?? string.Empty);
			stream.Write(BitConverter.GetBytes(name.Length), 0, sizeof(Int32));
			stream.Write(name, 0, name.Length);
		}

		/// <summary>
		/// Reads what WriteBinary writes; colours of older info versions have no resource name.
		/// </summary>
		public bool ReadBinary(Stream stream, int infoVersion)
		{
			byte[] argb = new byte[4];
			if (stream.Read(argb, 0, 4) < 4)
				return false;
			a = argb[0];
			r = argb[1];
			g = argb[2];
			b = argb[3];
			ResourceName = null;
			if (infoVersion >= resourceNameVersion)
			{
				byte[] length = new byte[sizeof(Int32)];
				if (stream.Read(length, 0, length.Length) < length.Length)
					return false;
				int count = BitConverter.ToInt32(length, 0);
				if (count < 0)
					return false;
				byte[] name = new byte[count];
				if (stream.Read(name, 0, count) < count)
					return false;
				ResourceName = count == 0 ? null : Encoding.UTF8.GetString(name);
			}
			return true;
		}
	}
}
