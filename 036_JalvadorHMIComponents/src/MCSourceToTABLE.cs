/*
 * Binds to TABLE entries by index with the name fixed to TABLE. Validation asks the controller
 * whether the index is valid, and writes and toggles are built as the two-argument call
 * TABLE(index,value) rather than through the inherited expression builder.
 */
using System;
using System.Text.RegularExpressions;

namespace Jalvador.HMIComponents
{
    public class MCSourceToTABLE : MCSourceToIndexedValueFixedName
    {
        const string SrcName = "TABLE";

        public MCSourceToTABLE() : base(SrcName)
        {
        }

        public override bool ValidateNodeData(Jalvador.TGDLib.IValidatorContext validator, string contextControlName, Jalvador.TGDLib.SearchPath location)
        {
            // Only the index is checked here; the base validation is not called.
            HasValidIndex = validator.MC.IsTABLEIndexValid(Index);
            if (!HasValidIndex)
            {
                AddError(string.Format(Properties.Localizable.StrInvalidTABLEIndexX, Index));
            }
            return HasValidIndex;
        }

        public override string ToExecWrite(string value)
        {
            // For example, index 5 with value 7 gives TABLE(5,7); with a bit number the value is
            // first combined with the current TABLE(5) through
            // ConstructWriteExpressionForPerBitSet.
            string setBitParam = HasBitNumber ? ConstructWriteExpressionForPerBitSet(string.Format("TABLE({0})", Index), value) : value;
            return string.Format("TABLE({0},{1})", Index, setBitParam);
        }

        public override string ToToggleExpression()
        {
            // For example, index 5 with bit 2 gives TABLE(5,(TABLE(5) XOR (1<<2))); without a bit,
            // the written value is (TABLE(5)=0).
            return HasBitNumber ? string.Format("TABLE({0},(TABLE({0}) XOR (1<<{1})))", Index, BitNumber) : string.Format("TABLE({0},(TABLE({0})=0))", Index);
        }

        public static new MCSourceBase CreateFromTGDBinding(string mcSource)
        {
            return CreateFromTGDBinding<MCSourceToTABLE>(mcSource, _regexMCSourceParser);
        }

        public static new MCSourceBase CreateFromExpression(string s, int start)
        {
            return CreateFromExpression<MCSourceToTABLE>(s, start, _regexBASICSourceParser);
        }

        public static Regex _regexMCSourceParser = GetMCSourceParserRegex(SrcName);
        public static Regex _regexBASICSourceParser = GetBASICSourceParserRegex(SrcName);
    }
}
