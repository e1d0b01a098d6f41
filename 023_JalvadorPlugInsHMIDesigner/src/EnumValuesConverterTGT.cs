/*
 * Turns a property descriptor into the list of enum values to offer. The list is narrowed to the
 * names that the parent TGT declares for that enum type. It is a one-way converter: ConvertBack
 * does nothing.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class EnumValuesConverterTGT : Singleton<EnumValuesConverterTGT>, IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var prop = value as IHmiPropertyItemDescriptor;
            // Non-enum or unrecognised values leave the binding target unchanged.
            if (prop == null || !prop.Type.IsEnum)
                return Binding.DoNothing;

            var tgt = prop.Editor.EditorControl.TGTFilter.ParentTGT;
            if (tgt != null)
            {
                var enumTypeName = prop.Type.FullName;
                // The descriptor is found by exact ordinal match on the enum's full type name.
                // Without one, every value is returned.
                var enumDesc = tgt.Enums.FirstOrDefault(en => string.CompareOrdinal(en.EnumTypeName, enumTypeName) == 0);
                if (enumDesc != null)
                {
                    var values = Enum.GetValues(prop.Type);
                    // Compacts kept values in place. The counter i is the write index, i + skipped
                    // is the read index, and length counts the survivors. For example, with
                    // [A,B,C] and allowed {A,C}: A is kept, B is skipped, and C is copied to slot
                    // 1, giving [A,C,C] with length 2.
                    var skipped = 0;
                    var length = values.Length;
                    for (var i = 0; i < length; )
                    {
                        var value1 = values.GetValue(i + skipped);
                        if (!enumDesc.EnumValueNames.Contains(value1.ToString()))
                        {
                            skipped++;
                            length--;
                        }
                        else
                        {
                            if (skipped != 0)
                                values.SetValue(value1, i);
                            i++;
                        }
                    }
                    // If all values are allowed, the original array is returned. If none are
                    // allowed, the result is null rather than an empty array.
                    if (length == values.Length)
                        return values;
                    if (length == 0)
                        return null;

                    Array result = Array.CreateInstance(prop.Type, length);
                    Array.Copy(values, result, length);
                    return result;
                }
            }

            return Enum.GetValues(prop.Type);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
