/*
 * Defines resource keys for two 24 by 24 icons, extending the shared IconSet with keys tied to
 * this plug-in's own type.
 */
using System;
using Jalvador.Themes;

namespace Jalvador.PlugIns.ModuleEtherCAT.Themes
{
	public class IconSet : Jalvador.Themes.IconSet
	{
		/// <summary>
		/// The key's name comes from nameof, so renaming the field also renames the key.
		/// </summary>
		public static readonly IconSet.ResKey CoEObjects_24 = new IconSet.ResKey(nameof(CoEObjects_24), typeof(IconSet), 24, 24, new Tuple<Int32, String>[]
			{ new Tuple<Int32, String>(96, "CoEObjects_24.png"),
				new Tuple<Int32, String>(134, "CoEObjects_24.svg") }
		);

		public static readonly IconSet.ResKey PDOMapping_24 = new IconSet.ResKey(nameof(PDOMapping_24), typeof(IconSet), 24, 24, new Tuple<Int32, String>[]
			{ new Tuple<Int32, String>(96, "PDOMapping_24.png"),
				new Tuple<Int32, String>(134, "PDOMapping_24.svg") }
		);
	}
}
