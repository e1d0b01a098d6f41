/*
 * Binds to an indexed device variable whose name must be one of the known device variables,
 * optionally with a bit number. The name list drives parsing, validation and editability alike.
 * The parser pattern is built from all the names, validation checks membership, and a source is
 * writable only when its named variable is flagged writable. Writes and toggles yield empty
 * strings for read-only variables.
 */
namespace Jalvador.HMIComponents
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;

    using static Jalvador.CommunicationsLibrary.EDPROG;
    using Jalvador.TGDLib;

    using static Jalvador.SharedLibrary.Known;

    using Localizable = Jalvador.HMIComponents.Properties.Localizable;

    public class MCSourceToDV_XXX : MCSourceToIndexedValue
    {
        /// <summary>
        /// An alternation of every known device variable name, built once when the type is first
        /// used.
        /// </summary>
        public static Regex _regexBASICSourceParser = GetBASICSourceParserRegex(string.Join("|", DeviceVars.Select(dv => dv.Name)));

        public override string Name
        {
            get => base.Name;
            set
            {
                // IsEditable depends on Name, so a real change also raises its notification.
                var oldValue = this.Name;
                base.Name = value;
                if (oldValue != value)
                {
                    this.NotifyPropertyChanged(nameof(this.IsEditable));
                }
            }
        }

        public override bool CanSetBit => true;

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            // Name membership is checked ignoring case.
            this.HasValidName = DeviceVars.Any(dv => string.Equals(dv.Name, this.Name, StringComparison.OrdinalIgnoreCase));

            this.HasValidIndex = validator.MC.IsDV_IndexValue(this.Index);
            if (!this.HasValidIndex)
            {
                this.AddError(string.Format(Localizable.StrInvalidVRIndexX, this.Index));
            }

            return this.HasValidIndex;
        }

        /// <summary>
        /// Binding strings use the same syntax as expressions and are parsed from position 0.
        /// </summary>
        public static MCSourceBase CreateFromTGDBinding(string mcSource) => CreateFromExpression(mcSource, 0);

        public static MCSourceBase CreateFromExpression(string s, int start) => CreateFromExpression<MCSourceToDV_XXX>(s, start, _regexBASICSourceParser);

        public override string TGDString => this.ToExecRead();

        public override string ToExecWrite(string value)
        {
            // Read-only or unknown variables yield an empty write expression.
            if (!this.IsEditable)
            {
                return string.Empty;
            }

            // Same per-bit scheme as the analog outputs: when a bit is set, the expression without
            // a bit is combined with the value, then the whole variable is written back.
            var expr = ConstructIndexedValueExpression(this.Name, this.Index, -1);
            var combined = this.HasBitNumber ? ConstructWriteExpressionForPerBitSet(expr, value) : value;
            return ConstructIndexedValueExpression(this.Name, this.Index, -1, combined);
        }

        public override string ToToggleExpression()
        {
            return !this.IsEditable ? string.Empty : ConstructIndexedValueToggleExpression(this.Name, this.Index, this._bitNumber);
        }

        public override bool IsEditable
        {
            get
            {
                // The lookup uses exact, case-sensitive name equality; an unknown name gives
                // false.
                var dv = DeviceVars.FirstOrDefault(m => m.Name == this.Name);
                return dv?.IsWritable ?? false;
            }
        }
    }
}
