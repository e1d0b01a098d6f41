/*
 * Replaces a string with a localized text from ResourceProvider, stored under StringIdPrefix plus
 * the string. The input is returned unchanged when it is null, blank, lacks the required first
 * character, or has no resource.
 */
using System;
using System.Resources;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
public class StringToResourceStringConverter : IValueConverter
{
public string StringIdPrefix { get; set; }
public char InputStringPrefix { get; set; }
public ResourceManager ResourceProvider { get; set; }

#region IValueConverter Members

public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
{
  string stringValue = value as string;
  if (stringValue != null && !string.IsNullOrWhiteSpace(stringValue))
  {
    // The default char value 0 turns the first-character check off. The prefix character stays in
    // the key: StringIdPrefix "Str" with input "#Ok" looks up "Str#Ok".
    if (InputStringPrefix == 0 || stringValue[0] == InputStringPrefix)
    {
      string lookupKey = StringIdPrefix + stringValue;
      string translation = ResourceProvider.GetString(lookupKey);
      if (translation != null)
        return translation;
    }
  }
  return value;
}

public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
{
  return null;
}

#endregion
}
}
