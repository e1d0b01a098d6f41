/*
 * Checks whether a name is acceptable for a project item using one of two regular expressions,
 * chosen by a flag.
 */
using System.Text.RegularExpressions;

namespace Jalvador.SharedLibrary
{
    public static class ProjectItemNameChecker
    {
        /// <summary>
        /// Case-insensitive: the name starts with a letter, underscore or character from U+0080 to
        /// U+FFFF, followed by those or word characters.
        /// </summary>
        static readonly Regex s_regexItemNameValidator = new Regex(@"^[\u0080-\uFFFFa-z_][\u0080-\uFFFFa-z_\w\d]*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// ASCII only: the name starts with a letter or underscore, contains no "__", and is not
        /// made only of underscores.
        /// </summary>
        static readonly Regex s_regexNonASCIINameValidator = new Regex(@"^(?!.*__|_+$)[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.Compiled | RegexOptions.Singleline);

        public static bool IsNameOK(string name, bool allowNonASCIICharacters = true)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            if (allowNonASCIICharacters)
                return s_regexItemNameValidator.IsMatch(name);
            else
                return s_regexNonASCIINameValidator.IsMatch(name);
        }
    }
}
