using System;
using System.Reflection;
using System.Resources;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The display text of an enum value from its EnumLocalizationAttribute: the key on the value
    /// (or the value's name) is looked up in the resource class named on the value or on the
    /// enum. Without a resource text the value's name is given.
    /// </summary>
    public static class EnumLocalization
    {
        public static string ToLocalize(this Enum value)
        {
            if (value == null)
                return null;
            Type enumType = value.GetType();
            string name = value.ToString();
            FieldInfo field = enumType.GetField(name, BindingFlags.Public | BindingFlags.Static);
            var fieldAttribute = field?.GetCustomAttribute<EnumLocalizationAttribute>();
            var enumAttribute = enumType.GetCustomAttribute<EnumLocalizationAttribute>();
            Type resourceType = fieldAttribute?.ResourceType ?? enumAttribute?.ResourceType;
            string key = fieldAttribute?.Key ?? name;
            var manager = resourceType?.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as ResourceManager;
            string text = null;
            try
            {
                text = manager?.GetString(key);
            }
            catch (MissingManifestResourceException)
            {
            }
            return string.IsNullOrEmpty(text) ? name : text;
        }
    }
}
