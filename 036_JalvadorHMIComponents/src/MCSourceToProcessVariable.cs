namespace Jalvador.HMIComponents
{
    using System.Text.RegularExpressions;

    using Jalvador.TGDLib;

    using Localizable = Jalvador.HMIComponents.Properties.Localizable;

    /// <summary>
    /// Process parameter, bound as SYSTEM:name PROC(index) or written as name PROC(index) in expressions.
    /// </summary>
    public class MCSourceToProcessVariable : MCSourceToSystemVariableWithModifier
    {
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            var result = base.ValidateNodeData(validator, contextControlName, location);

            this.HasValidIndex = validator.MC.IsProcessIDValid(this.Index);
            if (!this.HasValidIndex)
            {
                this.AddError(string.Format(Localizable.StrInvalidProcessNumberX, this.Index));
            }

            return result && this.HasValidIndex;
        }

        public MCSourceToProcessVariable()
            : base("PROC")
        {
        }

        private static Regex _regexMCSourceParser = CreateRegexMCSourceParser("PROC");

        private static Regex _regexBASICSourceParser = CreateRegexMinoLinSourceParser("PROC");

        public static MCSourceBase CreateFromTGDBinding(string mcSource) => CreateFromTGDBinding<MCSourceToProcessVariable>(mcSource, _regexMCSourceParser);

        public static MCSourceBase CreateFromExpression(string s, int start) => CreateFromExpressionOfPattern<MCSourceToProcessVariable>(s, start, _regexBASICSourceParser);
    }
}
