using System;
using System.Drawing;
using Jalvador.Themes;

namespace Jalvador.SharedCode
{
	/// <summary>
	/// Encapsulates splash screen parameters
	/// </summary>
	class SplashScreenParameters
	{
		/// <summary>
		/// Gets the current SkinId used for splash screens,
		/// or String.Empty if none is defined.
		/// </summary>
		public string SkinId
		{
			get
			{
				// The default skin id is reported as empty, the same as having no skin.
				if (this.Skin != null 
					&& !String.IsNullOrEmpty(this.Skin.SkinId) 
					&& this.Skin.SkinId != SkinService.DefaultID)
				{
					return this.Skin.SkinId;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// A value of 1.0 draws the splash layout unscaled; DrawInfo scales by any other value.
		/// </summary>
		public double UIScaling = 1.0;
		public string ImageNameFileFormat;
		public string InfoFile;
		public SplashSkin Skin;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="skin"></param>
		public SplashScreenParameters(SplashSkin skin)
		{
			Skin = skin;
		}

		/// <summary>
		/// Maps a color name to a real color, taking account of any skin.
		/// </summary>
		/// <param name="name"> The name of the a color e.g SplashTextColor, MenuBackgroundColor.</param>
		/// <param name="result"> The output location for a defined colored.</param>
		/// <returns>
		/// <para>Returns true if success, or false if name is not found.</para>
		/// <para>if false is returned, the result is set to Transparent.</para>
		/// </returns>
		public bool GetColor(string name, out Color result)
		{
			// On false the result is always Transparent, whether the skin is missing or lacks the
			// name.
			if (Skin == null || !Skin.GetColor(name, out result))
			{
				result = Color.Transparent;
				return false;
			}
			return true;
		}
	}
}
