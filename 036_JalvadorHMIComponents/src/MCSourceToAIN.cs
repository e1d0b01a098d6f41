/*
 * Models a binding to one analog channel, AIN for inputs and AOUT for outputs, with an optional
 * bit number, and turns it into read, write and toggle expressions. Both factory methods run the
 * same pattern, so a binding string and an expression share one syntax. The parsed keyword decides
 * editability: only outputs produce write and toggle expressions. ValidateNodeData records
 * separate validity flags and errors for the IO type and the index, and both parsing and
 * validation set the value type to Boolean.
 */
namespace Jalvador.HMIComponents
{
    using System.Text.RegularExpressions;

    using static Jalvador.CommunicationsLibrary.EDPROG;
    using Jalvador.TGDLib;

    using _String = System.String;

    using Localizable = Jalvador.HMIComponents.Properties.Localizable;

    public class MCSourceToAIN : MCSourceBase
    {
        public const string AIN = nameof(AIN);
        public const string AOUT = nameof(AOUT);

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            // When the node demands an editable source, only AOUT passes; e.g. EditableOnly with
            // AIN(3) records an invalid IO type error. Without that demand, either type passes.
            this.HasValidIOType = !this.EditableOnly || this.IOType == AnalogIOType.OUT;
            if (!this.HasValidIOType)
            {
                this.AddError(string.Format(Localizable.StrInvalidIOTypeX, this.IOType));
            }

            // The index is checked with the analog channel index rule.
            this.HasValidIndex = validator.MC.IsAINIndexValid(this.Index);
            if (!this.HasValidIndex)
            {
                this.AddError(string.Format(Localizable.StrInvalidIOIndexX, this.Index));
            }

            // The value type is fixed here rather than derived from the channel, so it never
            // contributes a validation error.
            this.HasValidValueType = true;
            this.ValueType = VariableType.Boolean;

            // A failing check does not stop the next one, so every error is collected before the
            // combined result is returned.
            return this.HasValidIOType && this.HasValidIndex;
        }

        private int _index;
        private bool _hasValidIndex;
        private AnalogIOType _ioType;
        private bool _hasValidIOType;

        #region Properties

        public override bool IsEditable => this._ioType == AnalogIOType.OUT;

        public int Index
        {
            get => this._index;
            set
            {
                if (this._index != value)
                {
                    this._index = value;
                    this.NotifyPropertyChanged(nameof(this.Index));
                    this.NotifyPropertyChanged(nameof(this.IsEditable));
                    this.FireValidationEvent();
                }
            }
        }

        public bool HasValidIndex
        {
            get => this._hasValidIndex;
            set
            {
                if (this._hasValidIndex != value)
                {
                    this._hasValidIndex = value;
                    this.NotifyPropertyChanged(nameof(this.HasValidIndex));
                }
            }
        }

        /// <summary>
        /// Bit-level setting is not offered for analog channels, although a parsed bit number is
        /// still used in the read, write and toggle expressions.
        /// </summary>
        public override bool CanSetBit => false;

        public AnalogIOType IOType
        {
            get => this._ioType;
            set
            {
                if (this._ioType != value)
                {
                    this._ioType = value;
                    this.NotifyPropertyChanged(nameof(this.IOType));
                    this.NotifyPropertyChanged(nameof(this.IsEditable));
                    this.FireValidationEvent();
                }
            }
        }

        public bool HasValidIOType
        {
            get => this._hasValidIOType;
            set
            {
                if (this._hasValidIOType != value)
                {
                    this._hasValidIOType = value;
                    this.NotifyPropertyChanged(nameof(this.HasValidIOType));
                }
            }
        }

        public override string TGDString => this.ToExecRead();

        public override string UIString => this.ToExecRead();

        /// <summary>
        /// The write label names the output and its index only, without a bit and whatever the IO
        /// type.
        /// </summary>
        public override string UIStringWrite => $"AOUT({this._index})";

        #endregion

        /// <summary>
        /// Anchored with \G, so CreateFromExpression matches starting exactly at start; e.g.
        /// AOUT(2).3 yields bit 3.
        /// </summary>
        private static System.Text.RegularExpressions.Regex _regexSourceParser = new System.Text.RegularExpressions.Regex(
            @"\G(AIN|AOUT)\s*\(\s*(\d+)\s*\)\s*(?:\.\s*(\d+)\s*)?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public enum AnalogIOType
        {
            IN,
            OUT,
        }

        public override string ToExecRead()
        {
            // IN maps to the AIN keyword and anything else to AOUT, and the stored bit number is
            // handed to the base helper to render.
            return ConstructIndexedValueExpression(this._ioType == AnalogIOType.IN ? AIN : AOUT, this._index, this._bitNumber);
        }

        public override string ToExecWrite(string value)
        {
            if (this._ioType == AnalogIOType.OUT)
            {
                // For a bit write, the whole channel expression without a bit goes to the per-bit
                // helper together with the new value, and the result becomes the value written to
                // the whole channel. Without a bit, the value is written directly.
                var expr = ConstructIndexedValueExpression(AOUT, this._index, -1);
                var combined = this.HasBitNumber ? ConstructWriteExpressionForPerBitSet(expr, value) : value;
                return ConstructIndexedValueExpression(AOUT, this._index, -1, combined);
            }
            else
            {
                // Inputs cannot be written, so an empty expression is returned.
                return _String.Empty;
            }
        }

        public override string ToToggleExpression()
        {
            // Only outputs get a toggle expression; inputs yield an empty string.
            return this._ioType == AnalogIOType.OUT ? ConstructIndexedValueToggleExpression(AOUT, this._index, this._bitNumber) : string.Empty;
        }

        /// <summary>
        /// Binding strings are parsed with the same anchored pattern, starting at position 0.
        /// </summary>
        public static MCSourceBase CreateFromTGDBinding(string mcSource) => CreateFromExpressionOfPattern(mcSource, 0, _regexSourceParser);

        public static MCSourceBase CreateFromExpression(string s, int start) => CreateFromExpressionOfPattern(s, start, _regexSourceParser);

        private static MCSourceToAIN CreateFromExpressionOfPattern(string source, int start, Regex pattern)
        {
            // Group 1 holds the keyword, group 2 the index digits and group 3 the optional bit. A
            // non-match returns null.
            var match = pattern.Match(source, start);
            if (!match.Success)
            {
                return null;
            }

            // Any keyword other than AIN, compared ignoring case, becomes OUT; e.g. aout( 2 ).3
            // gives OUT, index 2, bit 3.
            var mcSourceToIOAnalog = new MCSourceToAIN
                                         {
                                             Index = int.Parse(match.Groups[2].Value),
                                             IOType = AIN.Equals(match.Groups[1].Value, System.StringComparison.OrdinalIgnoreCase) ? AnalogIOType.IN : AnalogIOType.OUT,
                                         };
            // The bit number is set only when the optional group matched, and is left at its
            // default otherwise.
            if (match.Groups[3].Success)
            {
                mcSourceToIOAnalog.BitNumber = int.Parse(match.Groups[3].Value);
            }

            // The value type is set here as well, so a freshly parsed source is typed before any
            // validation runs.
            mcSourceToIOAnalog.HasValidValueType = true;
            mcSourceToIOAnalog.ValueType = VariableType.Boolean;

            return mcSourceToIOAnalog;
        }
    }
}
