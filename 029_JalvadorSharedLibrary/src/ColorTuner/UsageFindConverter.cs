/*
 * Converts an ItemModel.PathChain for display in one of two modes, fixed by the two static
 * instances. In Paths mode it returns the chain's Paths unchanged. In Chain mode it builds one
 * string per path, labeling each step with the two other converters and joining the labels with
 * arrows. Any other value gives null, and converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary.ColorTuner
{
	class UsageFindConverter : IValueConverter
	{
		public static UsageFindConverter Instance_Chains = new UsageFindConverter() { Mode = Operation.Chain };
		public static UsageFindConverter Instance_Paths = new UsageFindConverter() { Mode = Operation.Paths };

		public enum Operation
		{
			Chain,
			Paths
		}

		public Operation Mode { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is ItemModel.PathChain pch)
			{
				if (Mode == Operation.Paths)
					return pch.Paths;
				StringBuilder sb = new StringBuilder(256);
				List<string> result = new List<string>(pch.Paths.Count);
				foreach (var path in pch.Paths)
				{
					// Precalculate the string here that we can get a usable value
					sb.Clear();
					for (int i = 0; i < path.Length; i++)
					{
						if (i != 0)
							sb.Append('→');
						sb.Append(UriStringToNameConverter.GetFileName(ResourceDictionaryUriConverter.GetValue(path[i])));
					}
					result.Add(sb.ToString());
				}
				return result;
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
