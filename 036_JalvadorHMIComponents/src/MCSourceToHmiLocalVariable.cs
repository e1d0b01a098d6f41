using System;
using System.Text.RegularExpressions;

using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// An HMI local variable by index, bound as "HMI:n" and written as "HMI(n)" or "HMI(n).b".
    /// </summary>
    public class MCSourceToHmiLocalVariable : MCSourceToIndexedValueFixedName
    {

        const string SrcName = "HMI";

        public MCSourceToHmiLocalVariable() : base(SrcName)
        {
        }

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            HasValidIndex = validator.MC.IsHmiLocalVarIndexValid(Index);
            if (!HasValidIndex)
            {
                AddError(string.Format(Properties.Localizable.StrInvalidHmiLocalVarIndexX, Index));
            }
            return HasValidIndex;
        }

        public static new MCSourceBase CreateFromTGDBinding(string mcSource)
        {
            return CreateFromTGDBinding<MCSourceToHmiLocalVariable>(mcSource, _regexMCSourceParser);
        }

        public static new MCSourceBase CreateFromExpression(string s, int start)
        {
            return CreateFromExpression<MCSourceToHmiLocalVariable>(s, start, _regexBASICSourceParser);
        }

        public static Regex _regexMCSourceParser = GetMCSourceParserRegex(SrcName);
        public static Regex _regexBASICSourceParser = GetBASICSourceParserRegex(SrcName);
    }
}
