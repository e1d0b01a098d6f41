using System;
using SharpDX;
using System.Runtime.InteropServices;
using Jalvador.MathBase;
using SColor3 = SharpDX.Color3;
using SColor4 = SharpDX.Color4;

namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// Holds the material components (colors, alpha and power).
	/// It is used to send the material to the device.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Material
	{
		/// <summary>
		/// Flags that select material components.
		/// </summary>
		[Flags]
		public enum Component
		{
			/// <summary>
			/// Each component has its own hex digit: 1, 0x10, 0x100 and so on. AllColor is 0x1111
			/// (the four colours) and All is 0x111111.
			/// </summary>
			None = 0,
			/// <summary>
			/// Ambient fractional RGB.
			/// </summary>
			AmbientColor = 1,
			/// <summary>
			/// Diffuse fractional RGB.
			/// </summary>
			DiffuseColor = 16,
			/// <summary>
			/// Specular fractional RGB.
			/// </summary>
			SpecularColor = 256,
			/// <summary>
			/// Emissive fractional RGB.
			/// </summary>
			EmissiveColor = 4096,
			/// <summary>
			/// Alpha value. Does not affect the color in any way.
			/// </summary>
			Alpha = 65536,
			/// <summary>
			/// Specular power.
			/// </summary>
			Power = 1048576,
			/// <summary>
			/// Alias for AmbientColor.
			/// </summary>
			Ambient = AmbientColor,
			/// <summary>
			/// Alias for DiffuseColor.
			/// </summary>
			Diffuse = DiffuseColor,
			/// <summary>
			/// Alias for SpecularColor.
			/// </summary>
			Specular = SpecularColor,
			/// <summary>
			/// Alias for EmissiveColor.
			/// </summary>
			Emissive = EmissiveColor,
			/// <summary>
			/// All colors.
			/// </summary>
			AllColor = 4369,
			/// <summary>
			/// All components (colors, alpha and power).
			/// </summary>
			All = 1118481
		}

		//--------------------------------------------------------------------------------------

		public Color3 Diffuse;
		/// <summary>
		/// Each colour is followed by one float, so the struct is four rows of four floats. The
		/// sequential layout keeps this order for the device.
		/// </summary>
		public float Alpha;

		public Color3 Specular;
		public float Power;

		public Color3 Ambient;
		/// <summary>
		/// Padding that fills out the Ambient and Emissive rows. EqualsTo ignores it.
		/// </summary>
		public float dummy1;

		public Color3 Emissive;
		public float dummy2;

		/// <summary>
		/// Compares every field except the padding. Floats are compared exactly, with no tolerance.
		/// </summary>
		public bool EqualsTo( ref Material m )
		{
			return Diffuse == m.Diffuse && Alpha == m.Alpha && Specular == m.Specular
				&& Power == m.Power && Ambient == m.Ambient && Emissive == m.Emissive;
		}

		/// <summary>
		/// Returns a copy of this material in which the flagged parts come from m. This material is
		/// not changed. Colours copy only RGB. For example, Diffuse|Alpha takes m's diffuse RGB and
		/// alpha and keeps everything else.
		/// </summary>
		public Material MergeWith( ref Material m, Component component )
		{
			if( component == Component.None ) return this;
			Material result = this;
			if( (component & Component.AmbientColor) != 0 )
			{
				result.Ambient.Red = m.Ambient.Red;
				result.Ambient.Green = m.Ambient.Green;
				result.Ambient.Blue = m.Ambient.Blue;
			}
			if( (component & Component.DiffuseColor) != 0 )
			{
				result.Diffuse.Red = m.Diffuse.Red;
				result.Diffuse.Green = m.Diffuse.Green;
				result.Diffuse.Blue = m.Diffuse.Blue;
			}
			if( (component & Component.SpecularColor) != 0 )
			{
				result.Specular.Red = m.Specular.Red;
				result.Specular.Green = m.Specular.Green;
				result.Specular.Blue = m.Specular.Blue;
			}
			if( (component & Component.EmissiveColor) != 0 )
			{
				result.Emissive.Red = m.Emissive.Red;
				result.Emissive.Green = m.Emissive.Green;
				result.Emissive.Blue = m.Emissive.Blue;
			}
			if( (component & Component.Alpha) != 0 ) result.Alpha = m.Alpha;
			if( (component & Component.Power) != 0 ) result.Power = m.Power;
			return result;
		}
	}
}
