using System;
using System.Drawing;
using System.IO;

namespace Jalvador.SharedCode
{
	/// <summary>
	/// Represents the information about the text and formatting used
	/// in the splash screen image.
	/// </summary>
	[Serializable]
	internal struct SplashInfo
	{
		/// <summary>
		/// Serialization signature byte.
		/// </summary>
		public const byte signature1 = (byte)'S';
		/// <summary>
		/// Serialization signature byte.
		/// </summary>
		public const byte signature2 = (byte)'I';

		/// <summary>
		/// Serialization schema version identifier.
		/// </summary>
		public const byte version = 2;

		/// <summary>
		/// Contains the text and formatting to display version information.
		/// </summary>
		public TextInfo versionInfo;

		/// <summary>
		/// Contains the text and formatting to display the build number.
		/// </summary>
		public TextInfo buildInfo;

		/// <summary>
		/// Contains the text and formatting to display a description of major features.
		/// </summary>
		public TextInfo featuresInfo;

		/// <summary>
		/// Contains the text and formatting to display the hyperlink. The hyperlink 
		/// itself contains no formatting, just a target address.
		/// </summary>
		public TextInfo linkInfo;

		/// <summary>
		/// Contains the text and formatting to display a warning for development builds.
		/// </summary>
		public TextInfo developmentBuildInfo;

		/// <summary>
		/// Sets the members to somthing close to how they will appear from 
		/// the default splash screen.
		/// </summary>
		public void SetDefaults()
		{
			// Each field is copied from the static default; TextInfo is a struct, so later edits
			// do not change s_default.
			versionInfo = s_default.versionInfo;
			buildInfo = s_default.buildInfo;
			featuresInfo = s_default.featuresInfo;
			linkInfo = s_default.linkInfo;
			developmentBuildInfo = s_default.developmentBuildInfo;
		}

		/// <summary>
		/// Writes the splash screen info to a stream.
		/// </summary>
		/// <param name="stream">The stream to which to write the data.</param>
		public void WriteBinary(Stream stream)
		{
			// Layout is 'S', 'I', a version byte, then five TextInfo records in the order
			// versionInfo, build, features, link, development build.
			stream.WriteByte(signature1);
			stream.WriteByte(signature2);
			stream.WriteByte(version);

			versionInfo.WriteBinary(stream);
			buildInfo.WriteBinary(stream);
			featuresInfo.WriteBinary(stream);
			linkInfo.WriteBinary(stream);
			developmentBuildInfo.WriteBinary(stream);
		}

		/// <summary>
		/// Reads splash screen info from a stream.
		/// </summary>
		/// <param name="stream">The stream from which the data is to be read.</param>
		/// <returns></returns>
		public bool ReadBinary(Stream stream)
		{
			if (stream.ReadByte() != signature1)
				return false;
			if (stream.ReadByte() != signature2)
				return false;
			// The splash version must match exactly, unlike TextInfo, which also accepts older
			// versions.
			if (stream.ReadByte() != version)
				return false;

			// A failure part-way leaves the earlier fields already overwritten, so callers should
			// not use this struct after a false return.
			if (!versionInfo.ReadBinary(stream))
				return false;
			if (!buildInfo.ReadBinary(stream))
				return false;
			if (!featuresInfo.ReadBinary(stream))
				return false;
			if (!linkInfo.ReadBinary(stream))
				return false;
			if (!developmentBuildInfo.ReadBinary(stream))
				return false;

			// All done.
			return true;
		}

		/// <summary>
		/// This is the default splash information, for x96 DPI.
		/// </summary>
		public static readonly SplashInfo s_default = new()
		{
			versionInfo = new()
			{
				posInfo = new()
				{
					horizontalAlignment = HorizontalAlignment.Right,
					verticalAlignment = VerticalAlignment.Top,
					placement = new RectangleF(131f, 151, 100, 30)
				},
				fontInfo = new()
				{
					familyName = "Arial",
					style = FontStyle.Bold,
					pixelSize = 14f
				},
				textColor = new()
				{
					a = 255,
					r = 0,
					g = 0,
					b = 0,
					ResourceName = "TextColor"
				},
				shadowOffsetX = 0f,
				shadowOffsetY = 0f,
				shadowColor = new() 
				{
					a = 0,
					r = 0,
					g = 0,
					b = 0
				}
			},

			buildInfo = new() 
			{
				posInfo = new() 
				{
					horizontalAlignment = HorizontalAlignment.Right,
					verticalAlignment = VerticalAlignment.Top,
					placement = new RectangleF(19f, 168, 212, 20)
				},
				fontInfo = new() 
				{
					familyName = "Arial",
					style = FontStyle.Regular,
					pixelSize = 12f
				},
				textColor = new() 
				{
					a = 255,
					r = 0,
					g = 0,
					b = 0,
					ResourceName = "TextColor"
				},
				shadowOffsetX = 0f,
				shadowOffsetY = 0f,
				shadowColor = new() 
				{
					a = 0,
					r = 0,
					g = 0,
					b = 0
				}
			},

			featuresInfo = new()
			{
				posInfo = new()
				{
					horizontalAlignment = HorizontalAlignment.Left,
					verticalAlignment = VerticalAlignment.Top,
					placement = new RectangleF(25f, 197, 220, 130)
				},
				fontInfo = new()
				{
					familyName = "Arial",
					style = FontStyle.Bold,
					pixelSize = 10f
				},
				textColor = new()
				{
					a = 255,
					r = 0,
					g = 0,
					b = 0,
					ResourceName = "TextColor"
				},
				shadowOffsetX = 0f,
				shadowOffsetY = 0f,
				shadowColor = new()
				{
					a = 0,
					r = 0,
					g = 0,
					b = 0
				}
			},

			linkInfo = new()
			{
				posInfo = new()
				{
					horizontalAlignment = HorizontalAlignment.Left,
					verticalAlignment = VerticalAlignment.Center,
					placement = new RectangleF(42f, 333, 205, 20)
				},
				fontInfo = new()
				{
					familyName = "Arial",
					style = FontStyle.Regular,
					pixelSize = 12f
				},
				textColor = new()
				{
					a = 255,
					r = 0,
					g = 0,
					b = 0,
					ResourceName = "TextColor"
				},
				shadowOffsetX = 0f,
				shadowOffsetY = 0f,
				shadowColor = new()
				{
					a = 0,
					r = 0,
					g = 0,
					b = 0
				}
			},

			developmentBuildInfo = new()
			{
				posInfo = new()
				{
					horizontalAlignment = HorizontalAlignment.Center,
					verticalAlignment = VerticalAlignment.Center,
					placement = new RectangleF(266f, 0, 407, 52)
				},
				fontInfo = new()
				{
					familyName = "Arial",
					style = FontStyle.Bold,
					pixelSize = 18f
				},
				textColor = new()
				{
					a = 255,
					r = 255,
					g = 255,
					b = 255
				},
				shadowOffsetX = 0f,
				shadowOffsetY = 0f,
				shadowColor = new()
				{
					a = 0,
					r = 0,
					g = 0,
					b = 0
				},
				canvasRectColor = new()
				{
					a = 255,
					r = 218,
					g = 47,
					b = 54,
				}
			}
		};

		/// <summary>
		/// Add version, build and features details text on an image.
		/// </summary>
		/// <param name="bitmap">The <code>Bitmap</code> to receive the text.</param>
		/// <param name="strVersion">Version information text.</param>
		/// <param name="strBuild">Build information text.</param>
		/// <param name="strFeatures">Major builds information text.</param>
		/// <param name="strLink">Hyperlink target text.</param>
		/// <param name="devBuildWarning">Development build warning, if this is a development build</param>
		/// <param name="addElementsForEditing">Whether to include helper graphics and text.</param>
		public void DrawInfo
		(
			Bitmap bitmap,
			string strVersion,
			string strBuild,
			string strFeatures,
			string strLink,
			string devBuildWarning,
			bool addElementsForEditing,
			SplashScreenParameters parms
		)
		{
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				// Scaling the transform scales both positions and pixel font sizes, so at 1.5 a 14
				// pixel font at x=131 draws at 21 pixels and x=196.5.
				if (parms.UIScaling != 1.0)
				{
					// apply the scaling determined by the dpi
					System.Drawing.Drawing2D.Matrix scale = g.Transform;
					scale.Scale((float)parms.UIScaling, (float)parms.UIScaling);
					g.Transform = scale;
				}

				// Drawing order decides overlap: later items, ending with the development warning,
				// paint over earlier ones.
				versionInfo.DrawText(g, strVersion, addElementsForEditing, parms);
				buildInfo.DrawText(g, strBuild, addElementsForEditing, parms);
				featuresInfo.DrawText(g, strFeatures, addElementsForEditing, parms);
				linkInfo.DrawText(g, strLink, addElementsForEditing, parms);
				developmentBuildInfo.DrawText(g, devBuildWarning, addElementsForEditing, parms);
			}
		}

		/// <summary>
		/// Internal function to get a reference to one of the TextInfo fields
		/// based on the supplied index.
		/// </summary>
		/// <param name="index">Index of the TextInfo to retrieve</param>
		/// <param name="data">Reference to the SplashInfo to get the TextInfo from</param>
		/// <returns>Reference to the TextInfo</returns>
		internal static ref TextInfo GetTextFieldInfo(int index, ref SplashInfo data)
		{
			// Indices 0 to 4 follow the field order in WriteBinary; any other index falls back to
			// versionInfo.
			switch (index)
			{
				case 0: return ref data.versionInfo;
				case 1: return ref data.buildInfo;
				case 2: return ref data.featuresInfo;
				case 3: return ref data.linkInfo;
				case 4: return ref data.developmentBuildInfo;
				default: return ref data.versionInfo;
			}
		}
	}
}
