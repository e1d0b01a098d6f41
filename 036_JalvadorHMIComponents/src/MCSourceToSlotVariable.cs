namespace Jalvador.HMIComponents
{
    using System.Text.RegularExpressions;

    using Jalvador.TGDLib;

    using Localizable = Jalvador.HMIComponents.Properties.Localizable;

    /// <summary>
    /// Slot (module) parameter, bound as SYSTEM:name SLOT(index) or written as name SLOT(index) in expressions.
    /// </summary>
    public class MCSourceToSlotVariable : MCSourceToSystemVariableWithModifier
    {
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            var result = base.ValidateNodeData(validator, contextControlName, location);

            this.HasValidIndex = validator.MC.IsSlotValid(this.Index);
            if (!this.HasValidIndex)
            {
                this.AddError(string.Format(Localizable.StrInvalidSlotX, this.Index));
            }

            return result && this.HasValidIndex;
        }

        public MCSourceToSlotVariable()
            : base("SLOT")
        {
        }

        private static Regex _regexMCSourceParser = CreateRegexMCSourceParser("SLOT");

        private static Regex _regexBASICSourceParser = CreateRegexMinoLinSourceParser("SLOT");

        public static MCSourceBase CreateFromTGDBinding(string mcSource) => CreateFromTGDBinding<MCSourceToSlotVariable>(mcSource, _regexMCSourceParser);

        public static MCSourceBase CreateFromExpression(string s, int start) => CreateFromExpressionOfPattern<MCSourceToSlotVariable>(s, start, _regexBASICSourceParser);
    }
}
