/*
 * Binds to a named system variable qualified by an axis number, written NAME AXIS(n), reusing the
 * modifier base with AXIS as both filter and modifier. Validation adds an axis index check on top
 * of the base name check, and bindings round-trip through the compact AXIS:name:index form.
 */
namespace Jalvador.HMIComponents
{
    using System.Text.RegularExpressions;

    using Jalvador.TGDLib;

    using Localizable = Jalvador.HMIComponents.Properties.Localizable;

    public class MCSourceToAxis : MCSourceToSystemVariableWithModifier
    {
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            // The base check runs first, so its name errors are recorded even when the index also
            // fails.
            var result = base.ValidateNodeData(validator, contextControlName, location);

            this.HasValidIndex = validator.MC.IsAxisIndexValid(this.Index);
            if (!this.HasValidIndex)
            {
                this.AddError(string.Format(Localizable.StrInvalidAxisIndexX, this.Index));
            }

            return result && this.HasValidIndex;
        }

        /// <summary>
        /// A bit number switches to the base generic text, e.g. SPEED AXIS(2).5. Otherwise SPEED on
        /// axis 2 gives AXIS:SPEED:2, the form the binding pattern below reads back.
        /// </summary>
        public override string TGDString => this.HasBitNumber ? base.TGDString : $"AXIS:{this.SysVariableName}:{this.Index}";

        public MCSourceToAxis()
            : base("AXIS")
        {
        }

        /// <summary>
        /// Reads AXIS:name:index, the compact form that TGDString writes.
        /// </summary>
        private static Regex _regexMCSourceParser = new Regex(@"^AXIS:(?'name'\w+):(?'index'\d+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Expression form NAME AXIS(n), with an optional bit.
        /// </summary>
        private static Regex _regexBASICSourceParser = CreateRegexMinoLinSourceParser("AXIS");

        public static MCSourceBase CreateFromTGDBinding(string mcSource) => CreateFromTGDBinding<MCSourceToAxis>(mcSource, _regexMCSourceParser);

        public static MCSourceBase CreateFromExpression(string s, int start) => CreateFromExpressionOfPattern<MCSourceToAxis>(s, start, _regexBASICSourceParser);
    }
}
