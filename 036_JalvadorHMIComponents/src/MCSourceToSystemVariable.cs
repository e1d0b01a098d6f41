/*
 * Binds to a global system variable by name, with an optional bit number in expression form. Both
 * factories upper-case the name, and the base validates it against the Global filter.
 */
namespace Jalvador.HMIComponents
{
    using System.Text.RegularExpressions;

    public class MCSourceToSystemVariable : MCSourceToSystemVariableBase
    {
        /// <summary>
        /// Binding form SYSTEM:name, where the name starts with a letter; this form takes no bit
        /// number.
        /// </summary>
        private static Regex _regexMCSourceParser = new Regex(@"^SYSTEM:([a-z]\w*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public MCSourceToSystemVariable()
            : base("Global")
        {
        }

        /// <summary>
        /// The expression form allows a trailing $, as in DATE$, and an optional .bit; e.g. mpe . 2
        /// gives MPE with bit 2.
        /// </summary>
        private static Regex _regexBASICSourceParser = new Regex(
            @"\G([A-Z][A-Z_\d]*\$?)(?:\s*\.\s*(\d+))?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static MCSourceBase CreateFromTGDBinding(string mcSource)
        {
            var match = _regexMCSourceParser.Match(mcSource);
            if (!match.Success)
            {
                return null;
            }

            return new MCSourceToSystemVariable { SysVariableName = match.Groups[1].Value.ToUpper() };
        }

        public static MCSourceBase CreateFromExpression(string s, int start)
        {
            var match = _regexBASICSourceParser.Match(s, start);
            if (!match.Success)
            {
                return null;
            }

            // A missing bit group gives -1.
            return new MCSourceToSystemVariable { SysVariableName = match.Groups[1].Value.ToUpper(), BitNumber = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : -1 };
        }
    }
}
