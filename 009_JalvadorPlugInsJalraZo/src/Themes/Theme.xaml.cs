/*
 * Supplies this plug-in's XAML-backed Theme as a single instance and the icon keys it exposes.
 * Theme loads its XAML content and then wraps itself in a ThemeSwitch typed on the local IconSet.
 * IconSet declares one static key for each MSBus device icon: analog, digital and unknown, each in
 * big and small. Every key is 19 by 19 and maps resolution 96 to one PNG file.
 */
using System;
using System.Windows;
using Jalvador.Themes;

namespace Jalvador.PlugIns.JalraZo.Themes {
	public partial class Theme {
		#region Singleton pattern

		/// <summary>
		/// Singleton instance
		/// </summary>
		public static readonly Theme Instance = new Theme();

		#endregion

		/// <summary>
		/// Created after InitializeComponent, so the switch is built over a theme whose XAML
		/// content is already loaded.
		/// </summary>
		private ThemeSwitch<IconSet> _themeAware;

		public Theme () {
			InitializeComponent();
			_themeAware = new ThemeSwitch<IconSet>(this);
		}
	}

	/// <summary>
	/// Extends the shared IconSet; the key fields tie each icon name to this type, so lookups
	/// resolve within this plug-in.
	/// </summary>
	public class IconSet : Jalvador.Themes.IconSet {
		#region Static Resource

		/// <summary>
		/// Passes typeof(IconSet) to the inherited two-argument overload, which limits the id
		/// lookup to keys declared on this class.
		/// </summary>
		internal static ResourceKey FindKeyById (string id) {
			return FindKeyById(typeof (IconSet), id);
		}

		/// <summary>
		/// Icon equals to "MSBusDevice_Analog_big"
		/// </summary>
		public static readonly ResKey MSBusDevice_Analog_big = new ResKey(nameof(MSBusDevice_Analog_big), typeof (IconSet), 19, 19, new[] { new Tuple<int, string>(96, "MSBusDevice_Analog_big.png") });

		/// <summary>
		/// Icon equals to "MSBusDevice_Analog_small"
		/// </summary>
		public static readonly ResKey MSBusDevice_Analog_small = new ResKey(nameof(MSBusDevice_Analog_small), typeof (IconSet), 19, 19, new[] { new Tuple<int, string>(96, "MSBusDevice_Analog_small.png") });

		/// <summary>
		/// Icon equals to "MSBusDevice_Digital_big"
		/// </summary>
		public static readonly ResKey MSBusDevice_Digital_big = new ResKey(nameof(MSBusDevice_Digital_big), typeof (IconSet), 19, 19, new[] { new Tuple<int, string>(96, "MSBusDevice_Digital_big.png") });

		/// <summary>
		/// Icon equals to "MSBusDevice_Digital_small"
		/// </summary>
		public static readonly ResKey MSBusDevice_Digital_small = new ResKey(nameof(MSBusDevice_Digital_small), typeof (IconSet), 19, 19, new[] { new Tuple<int, string>(96, "MSBusDevice_Digital_small.png") });

		/// <summary>
		/// Icon equals to "MSBusDevice_Unknown_big"
		/// </summary>
		public static readonly ResKey MSBusDevice_Unknown_big = new ResKey(nameof(MSBusDevice_Unknown_big), typeof (IconSet), 19, 19, new[] { new Tuple<int, string>(96, "MSBusDevice_Unknown_big.png") });

		/// <summary>
		/// Icon equals to "MSBusDevice_Unknown_small"
		/// </summary>
		public static readonly ResKey MSBusDevice_Unknown_small = new ResKey(nameof(MSBusDevice_Unknown_small), typeof (IconSet), 19, 19, new[] { new Tuple<int, string>(96, "MSBusDevice_Unknown_small.png") });


		#endregion
	}
}
