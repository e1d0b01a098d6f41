/*
 * Picks an icon or, when the converter parameter parses as true, a localized message describing
 * the online-change status of the bound item. Checks run in order: disabled online change comes
 * first, then manual settings are checked for exhausted or unknown capacity, and otherwise the
 * status is OK.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.BaseLib;
using static Jalvador.PlugIns.IEC61131_3.Models.ContainerTask;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
	/// <summary>
	/// <see cref="OnlineChangeItem"/> converter.
	/// </summary>
	public class OnlineChangeItemValueConverter : Singleton<OnlineChangeItemValueConverter>, IMultiValueConverter
	{
		private ImageSource _OK = ImageHelper.LoadCurrentImageFromResources(IconSet.Tick_OK);
		private ImageSource _NOK = ImageHelper.LoadCurrentImageFromResources(IconSet.Tick_NOK);
		private ImageSource _WARNING = ImageHelper.LoadCurrentImageFromResources(IconSet.Warning_16);

		/// <inheritdoc />
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Only the first binding value is used; any other type leaves the target unchanged.
			if (!(values[0] is OnlineChangeItem item))
				return Binding.DoNothing;

			// A null parameter selects the icon; a non-boolean string makes Boolean.Parse throw a
			// FormatException.
			bool useText = parameter != null && Boolean.Parse(parameter.ToString());

			if (!item.Owner.IsOnlineChangeEnabled)
			{
				if (!useText)
					return _NOK;
				else
					return Localizable.StrOnlineChangeDisabled;
			}

			if (!item.Owner.AutoOnlineChangeSettings)
			{
				// This runs before the MaxValue <= 0 check, so with MaxValue 0 and Value 0 the
				// "not enough resources" result wins over "unknown setting".
				if (item.Value >= item.MaxValue)
				{
					if (!useText)
						return _WARNING;
					else
						return Localizable.StrNotEnoughResourcesAllocatedForThisItem;
				}

				if (item.MaxValue <= 0)
				{
					if (!useText)
						return _WARNING;
					else
						return Localizable.StrUnknownOnlineSetting;
				}

				if (!useText)
					return _OK;
				else
					return Localizable.StrOnlineChangeIsConfigured;
			}

			if (!useText)
				return _OK;
			else
				return Localizable.StrSettingsAutoConfigured;
		}

		/// <inheritdoc />
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
