/*
 * Pairs a WPF Color with a readable display name and builds two static arrays by reflecting over
 * the public static Color properties of Colors and System.Windows.SystemColors. Properties of
 * other types, such as brushes, are filtered out.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    public class ColorWithName
    {
        public string Name { get; private set; }
        public Color Color { get; private set; }
        public ColorWithName(string name, Color color)
        {
            if (!string.IsNullOrEmpty(name))
            {
                if (name.EndsWith("Color"))
                {
                    name = name.Substring(0, name.Length - 5);
                }
                // A trailing "Color" has already been cut, and a space goes at each
                // lowercase-to-uppercase boundary, so "ControlDarkColor" becomes "Control Dark".
                // Name stays null for a null or empty input.
                this.Name = _splitWordsByUppercase.Replace(name, "$1 $2");
            }
            this.Color = color;
        }
        private static Regex _splitWordsByUppercase = new Regex(@"([\p{Ll}])(\p{Lu})", RegexOptions.Compiled);
        public static ColorWithName[] NamedColors => _namedColors;
        public static ColorWithName[] SystemColors => _systemColors;
        private static ColorWithName[] GetPredefinedColors(Type type)
        {
            return type.GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                .Where(prop => prop.PropertyType == typeof(Color))
                    .Select(prop => new ColorWithName(prop.Name, (Color)prop.GetValue(null, null))).ToArray();
        }
        /// <summary>
        /// Static initializers run in textual order, so the regex above must stay declared before
        /// these two fields, which call the constructor.
        /// </summary>
        private static ColorWithName[] _namedColors = GetPredefinedColors(typeof(Colors));
        private static ColorWithName[] _systemColors = GetPredefinedColors(typeof(System.Windows.SystemColors));
    }
}
