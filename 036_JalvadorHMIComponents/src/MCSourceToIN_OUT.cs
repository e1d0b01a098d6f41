/*
 * Models a digital IO source: either a single input or output bit, or a contiguous range read as
 * one number. Inputs are read with IN and outputs with READ_OP, both in the expression syntax
 * IN(a[,b]) and in the binding syntax IN:a[:b]. Writes go through OP for outputs and through
 * FmtEqual for inputs, and toggles apply to outputs only. The Index setter keeps EndIndex from
 * falling below Index, and the factory assigns Index before EndIndex. ValidateNodeData sets
 * validity flags for the type, the index and the range, and picks a Boolean or Numeric value type
 * from IsRange.
 */
namespace Jalvador.HMIComponents
{
    using System;
    using System.Text.RegularExpressions;

    using static Jalvador.CommunicationsLibrary.EDPROG;
    using Jalvador.TGDLib;

    using Localizable = Jalvador.HMIComponents.Properties.Localizable;

    public class MCSourceToIN_OUT : MCSourceBase
    {
        /// <summary>
        /// Expression form: optional leading whitespace, IN or READ_OP, an index and an optional
        /// end index, with the closing parenthesis ending the string; e.g. READ_OP( 4 , 7 ) gives
        /// groups READ_OP, 4 and 7.
        /// </summary>
        public static System.Text.RegularExpressions.Regex _regexBASICSourceParser = new System.Text.RegularExpressions.Regex(
            @"\G\s*(IN|READ_OP)\s*\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            // Under an editable-only demand, an input source is rejected.
            this.HasValidIOType = !this.EditableOnly || this.IOType == DigitalIOType.OUT;
            if (!this.HasValidIOType)
            {
                this.AddError(string.Format(Localizable.StrInvalidIOTypeX, this.IOType));
            }

            // Input and output indices are both checked with the IN index rule.
            this.HasValidIndex = validator.MC.IsINIndexValid(this.Index);
            if (!this.HasValidIndex)
            {
                this.AddError(string.Format(Localizable.StrInvalidIOIndexX, this.Index));
            }

            // The range check runs only for ranges; a single bit passes it.
            this.HasValidCount = !this._isRange || validator.MC.IsINRangeValid(this.Index, this.EndIndex);
            if (!this.HasValidCount)
            {
                this.AddError(string.Format(Localizable.StrInvalidIORangeXY, this.Index, this.EndIndex));
            }

            this.HasValidValueType = true;
            // A single bit reads as Boolean; a range reads as the number its bits make.
            this.ValueType = this._isRange ? VariableType.Numeric : VariableType.Boolean;

            // All three checks run before the results are combined, so every failing part adds its
            // own error.
            return this.HasValidIOType && this.HasValidIndex && this.HasValidCount;
        }

        private int _index;
        private bool _hasValidIndex;

        private int _endIndex;
        private bool _hasValidCount;

        private DigitalIOType _ioType;
        private bool _hasValidIOType;
        private bool _isRange;

        #region Properties

        public override bool IsEditable => this._ioType == DigitalIOType.OUT;

        public int Index
        {
            get => this._index;

            set
            {
                if (this._index != value)
                {
                    this._index = value;

                    this.NotifyPropertyChanged(nameof(this.Index));

                    // Raising EndIndex here keeps it at or above Index, and the EndIndex setter
                    // raises the Count notification itself. That is why Count is notified directly
                    // only in the other branch. E.g. moving Index from 3 to 9 with EndIndex 5
                    // moves EndIndex to 9.
                    if (this._endIndex < this._index)
                    {
                        this.EndIndex = this._index;
                    }
                    else
                    {
                        this.NotifyPropertyChanged(nameof(this.Count));
                    }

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
        /// This setter accepts any value, including one below Index.
        /// </summary>
        public int EndIndex
        {
            get => this._endIndex;
            set
            {
                if (this._endIndex != value)
                {
                    this._endIndex = value;
                    this.NotifyPropertyChanged(nameof(this.EndIndex));
                    this.NotifyPropertyChanged(nameof(this.Count));
                    this.FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// Index 3 and EndIndex 7 give 4, EndIndex equal to Index gives 0, and any EndIndex below
        /// Index is clamped to 0.
        /// </summary>
        public int Count => this._endIndex < this.Index ? 0 : this._endIndex - this.Index;

        public bool HasValidCount
        {
            get => this._hasValidCount;
            set
            {
                if (this._hasValidCount != value)
                {
                    this._hasValidCount = value;
                    this.NotifyPropertyChanged(nameof(this.HasValidCount));
                }
            }
        }

        public DigitalIOType IOType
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

        public bool IsRange
        {
            get => this._isRange;
            set
            {
                if (this._isRange != value)
                {
                    this._isRange = value;
                    this.NotifyPropertyChanged(nameof(this.IsRange));
                    this.FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// Per-bit setting is not offered for digital IO.
        /// </summary>
        public override bool CanSetBit => false;

        public override string TGDString
        {
            get
            {
                // In the binding, outputs are written with READ_OP, the keyword their state is
                // read with. The end index appears only for ranges, e.g. IN:2:5.
                switch (this._ioType)
                {
                    case DigitalIOType.IN:
                        if (this._isRange)
                        {
                            return $"IN:{this._index}:{this._endIndex}";
                        }

                        return $"IN:{this._index}";
                    default:
                        if (this._isRange)
                        {
                            return $"READ_OP:{this._index}:{this._endIndex}";
                        }

                        return $"READ_OP:{this._index}";
                }
            }
        }

        public override string UIString => this.ToExecRead();

        /// <summary>
        /// The write label shows only the start index, even for a range.
        /// </summary>
        public override string UIStringWrite => $"OP({this._index})";

        #endregion

        /// <summary>
        /// Binding form with colons. Its groups are numbered like the expression pattern's, so one
        /// factory method reads both forms.
        /// </summary>
        private static System.Text.RegularExpressions.Regex _regexMCSourceParser = new System.Text.RegularExpressions.Regex(
            @"^(IN|READ_OP):(\d+)(?::(\d+))?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public enum DigitalIOType
        {
            IN,
            OUT,
        }

        public override string ToExecRead()
        {
            switch (this._ioType)
            {
                case DigitalIOType.IN:
                    if (this._isRange)
                    {
                        return $"IN({this._index},{this._endIndex})";
                    }

                    return $"IN({this._index})";

                default:
                    if (this._isRange)
                    {
                        return $"READ_OP({this._index},{this._endIndex})";
                    }

                    return $"READ_OP({this._index})";
            }
        }

        public override string ToExecWrite(string value)
        {
            if (this._ioType == DigitalIOType.OUT)
            {
                // Outputs are written with OP, index first and value second; e.g. index 4 and
                // value 1 give OP(4,1). The end index is not used.
                return $"OP({this._index},{value})";
            }
            else
            {
                // For inputs, the read expression and the value are combined through the FmtEqual
                // format.
                var expr = this.ToExecRead();
                return string.Format(FmtEqual, expr, value);
            }
        }

        public override string ToToggleExpression()
        {
            // Toggling writes the result of comparing the current output to 0; e.g. index 4 gives
            // OP(4,READ_OP(4)=0). Inputs get an empty string.
            return this._ioType == DigitalIOType.OUT ? $"OP({this._index},READ_OP({this._index})=0)" : string.Empty;
        }

        public static MCSourceBase CreateFromTGDBinding(string mcSource) => CreateFromExpressionOfPattern(mcSource, 0, _regexMCSourceParser);

        public static MCSourceBase CreateFromExpression(string s, int start) => CreateFromExpressionOfPattern(s, start, _regexBASICSourceParser);

        private static MCSourceToIN_OUT CreateFromExpressionOfPattern(string source, int start, Regex pattern)
        {
            var match = pattern.Match(source, start);
            if (!match.Success)
            {
                return null;
            }

            // Index is assigned first. Its setter may lift EndIndex, and the assignment below then
            // sets either the parsed end or the matching end.
            var mcSourceToIOIn = new MCSourceToIN_OUT { Index = int.Parse(match.Groups[2].Captures[0].Value) };

            // A second number makes a range; otherwise EndIndex equals Index and the source is a
            // single bit.
            if (match.Groups[3].Success)
            {
                mcSourceToIOIn.EndIndex = int.Parse(match.Groups[3].Captures[0].Value);
                mcSourceToIOIn.IsRange = true;
            }
            else
            {
                mcSourceToIOIn.EndIndex = mcSourceToIOIn.Index;
                mcSourceToIOIn.IsRange = false;
            }

            // Only the IN keyword, compared ignoring case, gives an input; READ_OP gives an
            // output.
            mcSourceToIOIn.IOType = "IN".Equals(match.Groups[1].Captures[0].Value, StringComparison.OrdinalIgnoreCase) ? DigitalIOType.IN : DigitalIOType.OUT;
            mcSourceToIOIn.HasValidValueType = true;
            // Mirrors the choice made in validation, so the type is known straight after parsing.
            mcSourceToIOIn.ValueType = mcSourceToIOIn.IsRange ? VariableType.Numeric : VariableType.Boolean;

            return mcSourceToIOIn;
        }
    }
}
