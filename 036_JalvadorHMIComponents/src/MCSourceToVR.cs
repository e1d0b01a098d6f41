/*
 * Binds to VR entries by index with the name fixed to VR. Validation asks the controller whether
 * the index is valid, and read, write and toggle expressions come from the inherited methods built
 * on ConstructIndexedValueExpression.
 */
using System;
using System.Text.RegularExpressions;

using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    public class MCSourceToVR : MCSourceToIndexedValueFixedName
    {

        const string SrcName = "VR";

        public MCSourceToVR() : base(SrcName)
        {
        }

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            // Only the index is checked, and the result is the flag just set.
            HasValidIndex = validator.MC.IsVRIndexValid(Index);
            if (!HasValidIndex)
            {
                AddError(string.Format(Properties.Localizable.StrInvalidVRIndexX, Index));
            }
            return HasValidIndex;
        }

        public static new MCSourceBase CreateFromTGDBinding(string mcSource)
        {
            return CreateFromTGDBinding<MCSourceToVR>(mcSource, _regexMCSourceParser);
        }

        public static new MCSourceBase CreateFromExpression(string s, int start)
        {
            return CreateFromExpression<MCSourceToVR>(s, start, _regexBASICSourceParser);
        }

        /// <summary>
        /// Both regexes accept VR in any letter case, e.g. vr:12 or vr ( 12 ).3.
        /// </summary>
        public static Regex _regexMCSourceParser = GetMCSourceParserRegex(SrcName);
        public static Regex _regexBASICSourceParser = GetBASICSourceParserRegex(SrcName);
    }
}
