/*
 * WPF value converter that turns an item group into its icon through ItemGroupUIFactoryRegistry.
 * Anything that is not a group, or a lookup that throws, gets the normal program-group icon. It
 * converts one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
namespace Jalvador.SharedLibrary
{
	using BaseLib;
	using System.Globalization;
	using Themes;

	public class ItemGroupIconConverter : Singleton<ItemGroupIconConverter>, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var item = value as IItemGroup;
			if (item == null)
			{
				return IconSet.ProgramGroupNormal16;
			}

			try
			{
				return ItemGroupUIFactoryRegistry.GroupIcon(item);
			}
			catch (Exception)
			{
				return IconSet.ProgramGroupNormal16;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Binding.DoNothing leaves the source value untouched.
			return Binding.DoNothing;
		}
	}
}
