using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Names the resource that holds the display text of an enum or of one of its values: on the
    /// enum the resource class, on a value the key (and optionally the class).
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
    public class EnumLocalizationAttribute : Attribute
    {
        public EnumLocalizationAttribute(Type resourceType)
        {
            ResourceType = resourceType;
        }

        public EnumLocalizationAttribute(string key)
        {
            Key = key;
        }

        public EnumLocalizationAttribute(Type resourceType, string key)
        {
            ResourceType = resourceType;
            Key = key;
        }

        public Type ResourceType { get; private set; }
        public string Key { get; private set; }
    }
}
