/*
 * Turns a package entry's SpecialState flags into an icon resource key for WPF bindings. The
 * binding parameter picks the 48 or 16 pixel set. Within each set, earlier checks win over later
 * ones. Converting back is not supported.
 */
using System;

using Jalvador.BaseLib;
using Jalvador.MotionPerfect.GroupsAndPackages;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Xml.Serialization;

namespace Jalvador.MotionPerfect
{
	public class PackageStateToImageConverter : IValueConverter
	{
		/// <summary>
		/// Shared instance that bindings can reference without creating a converter per binding.
		/// </summary>
		public static PackageStateToImageConverter Instance = new PackageStateToImageConverter();

		private static readonly ResourceKey biNoEnter_16 = IconSet.NoEnter_16;
		private static readonly ResourceKey biNoEnter_48 = IconSet.NoEnter_48;
		private static readonly ResourceKey biWarning_16 = IconSet.Warning_16;
		private static readonly ResourceKey biWarning_48 = IconSet.Warning_48;
		private static readonly ResourceKey biOkSignG_16 = IconSet.OkSignG_16;
		private static readonly ResourceKey biOkSignGH_16 = IconSet.OkSignGH_16;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return Binding.DoNothing;

			// The value must be a SpecialState; any other non-null type makes this cast throw.
			PackageUIEntry.SpecialState flags = (PackageUIEntry.SpecialState)value;
			// Only an int parameter or one whose text is "48" selects the large set; anything
			// else, including 16 or null, falls to the 16 pixel branch.
			int imageSize = 0;
			if (parameter is int)
				imageSize = (int)parameter;
			else if (parameter != null && parameter.ToString() == "48")
				imageSize = 48;

			if (imageSize == 48)
			{
				// NotInstalled or Error takes priority, so flags of Error plus
				// ControllerIncompatible show the warning icon.
				if ((flags & (PackageUIEntry.SpecialState.NotInstalled | PackageUIEntry.SpecialState.Error)) != 0)
					return biWarning_48;
				else if (flags.HasFlag(PackageUIEntry.SpecialState.ControllerIncompatible))
					return biNoEnter_48;
				else
					return null;
			}
			else
			{
				// The small set also covers project offspring and the two AddedToProject states.
				// For example, AddedToProject plus IsProjectOffspring yields NoEnter_16, because
				// that test runs first.
				if ((flags & (PackageUIEntry.SpecialState.NotInstalled | PackageUIEntry.SpecialState.Error)) != 0)
					return biWarning_16;
				else if ((flags & (PackageUIEntry.SpecialState.ControllerIncompatible | PackageUIEntry.SpecialState.IsProjectOffspring)) != 0)
					return biNoEnter_16;
				else if (flags.HasFlag(PackageUIEntry.SpecialState.AddedToProject))
					return biOkSignG_16;
				else if (flags.HasFlag(PackageUIEntry.SpecialState.AddedToProjectVersionDiff))
					return biOkSignGH_16;

				return null;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
