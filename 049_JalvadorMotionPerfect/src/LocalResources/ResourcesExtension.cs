using System;
using System.Windows.Markup;

namespace Jalvador.MotionPerfect.LocalResources
{
    /// <summary>
    /// XAML access to a string of the string table by its key: {l:Resources StrKey}. A key the
    /// table lacks shows as itself.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class ResourcesExtension : MarkupExtension
    {
        public ResourcesExtension()
        {
        }

        public ResourcesExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return StringTable.ResourceManager.GetString(Key) ?? Key;
        }
    }
}
