namespace Jalvador.HMIComponents
{
    using System.Text.RegularExpressions;

    using Jalvador.TGDLib;

    using Localizable = Jalvador.HMIComponents.Properties.Localizable;

    /// <summary>
    /// Communication port parameter, bound as SYSTEM:name PORT(index) or written as name PORT(index) in expressions.
    /// </summary>
    public class MCSourceToPortVariable : MCSourceToSystemVariableWithModifier
    {
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            var result = base.ValidateNodeData(validator, contextControlName, location);

            this.HasValidIndex = validator.MC.IsPortValid(this.Index);
            if (!this.HasValidIndex)
            {
                this.AddError(string.Format(Localizable.StrInvalidPortX, this.Index));
            }

            return result && this.HasValidIndex;
        }

        public MCSourceToPortVariable()
            : base("PORT")
        {
        }

        private static Regex _regexMCSourceParser = CreateRegexMCSourceParser("PORT");

        private static Regex _regexBASICSourceParser = CreateRegexMinoLinSourceParser("PORT");

        public static MCSourceBase CreateFromTGDBinding(string mcSource) => CreateFromTGDBinding<MCSourceToPortVariable>(mcSource, _regexMCSourceParser);

        public static MCSourceBase CreateFromExpression(string s, int start) => CreateFromExpressionOfPattern<MCSourceToPortVariable>(s, start, _regexBASICSourceParser);
    }
}
