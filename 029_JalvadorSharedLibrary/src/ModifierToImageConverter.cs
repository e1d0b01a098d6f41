/*
 * Maps a configuration modifier name to the resource key of a 16-pixel icon. The input may be the
 * name itself or a parameter whose Modifier supplies the name. "SLOT", "AXIS", "PROC" and "PORT"
 * are matched in any case; everything else, including null or empty input, gives the generic icon
 * key.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary
{
	internal class ModifierToImageConverter: Singleton<ModifierToImageConverter>, IValueConverter
	{
		#region IValueConverter implementation

		/// <summary>
		/// These are resource keys, not images, so the binding target still resolves them. They are
		/// read once, when the type is initialised.
		/// </summary>
		private static ResourceKey _SlotKey = IconSet.Slot_16;
		private static ResourceKey _AxisKey = IconSet.ServoMotor16;
		private static ResourceKey _PortKey = IconSet.Port_16;
		private static ResourceKey _ProcessKey = IconSet.Process_16;
		private static ResourceKey _GenericKey = IconSet.Unknown_16;
		
		
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var sourceStr = value as string ;
			if( sourceStr == null ) {
				// Input that is neither a string nor a parameter with a modifier goes straight to
				// the generic key.
				var property = value as IMCConfigParameter;
				if( property == null || property.Modifier == null ) {
					return _GenericKey;
				} else {
					sourceStr = property.Modifier.Name;
				}
			}

			if( string.IsNullOrEmpty( sourceStr )) {
				return _GenericKey;
			}
			
			if( string.Equals(sourceStr, "SLOT", StringComparison.OrdinalIgnoreCase )) {
				return _SlotKey;
			}
			if( string.Equals( sourceStr, "AXIS", StringComparison.OrdinalIgnoreCase )) {
				return _AxisKey;
			}
			if( string.Equals( sourceStr, "PROC", StringComparison.OrdinalIgnoreCase )) {
				return _ProcessKey;
			}
			if( string.Equals( sourceStr, "PORT", StringComparison.OrdinalIgnoreCase )) {
				return _PortKey;
			}
			
			return _GenericKey;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}
		#endregion
	}
}
