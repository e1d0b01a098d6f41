using System.Globalization;
using System.Resources;

namespace Jalvador.SharedLibrary.Extensions
{
    public static class ResourceManagerExtensions
    {
        /// <summary>
        /// Looks up the resource named prefix + name (for example "_operandType_" + "EQ"); when there
        /// is no such resource the name itself is returned, and a null name gives null.
        /// </summary>
        public static string GetString(this ResourceManager resourceManager, string prefix, string name, CultureInfo culture)
        {
            if (name == null)
                return null;
            return resourceManager.GetString(prefix + name, culture) ?? name;
        }
    }
}
