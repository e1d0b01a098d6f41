/*
 * Base for system variables qualified by a modifier and an index, written NAME MOD(index) with an
 * optional .bit, where the modifier string also serves as the validation filter. It supplies regex
 * builders and generic factories for its subclasses. One factory reads the binding form, which may
 * carry a SYSTEM: prefix, and the other reads the expression form, which also takes a bit.
 * Subclasses set HasValidIndex during validation, and IsValid requires it along with a valid name.
 */
namespace Jalvador.HMIComponents
{
    using System.Text.RegularExpressions;

    using Jalvador.TGDLib;

    public class MCSourceToSystemVariableWithModifier : MCSourceToSystemVariableBase
    {
        /// <summary>
        /// Inserted literally into every expression and binding, and passed to the base as the
        /// filter.
        /// </summary>
        private readonly string _modifier;

        private int _index;
        private bool _hasValidIndex;

        public int Index
        {
            get => this._index;
            set
            {
                if (this._index != value)
                {
                    this._index = value;
                    this.NotifyPropertyChanged(nameof(this.Index));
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
        /// Without a bit the result is SYSTEM:NAME MOD(i); with a bit it is the generic text
        /// without the prefix.
        /// </summary>
        public override string TGDString => this.HasBitNumber ? this.ToGenericString() : $"SYSTEM:{this.SysVariableName} {this._modifier}({this.Index})";

        private string ToGenericString()
        {
            // E.g. SPEED, AXIS, index 2 and bit 5 give SPEED AXIS(2).5. Unlike the base, this
            // method does not upper-case the name.
            return this.HasBitNumber ? $"{this.SysVariableName} {this._modifier}({this.Index}).{this.BitNumber}" : $"{this.SysVariableName} {this._modifier}({this.Index})";
        }

        public override string UIString => this.ToGenericString();

        public override string ToExecRead() => this.ToGenericString();

        public override string ToExecWrite(string value)
        {
            var expr = this.ToGenericString();
            return string.Format(FmtEqual, expr, value);
        }

        public override string ToToggleExpression()
        {
            var expr = this.ToGenericString();
            // Same toggle scheme as the base, applied to the qualified text.
            return $"{expr}=({expr} = 0)";
        }

        /// <summary>
        /// Adds the index and name flags to the base validity.
        /// </summary>
        public override bool IsValid => base.IsValid && this.HasValidIndex && this.HasValidSysVariableName;

        protected MCSourceToSystemVariableWithModifier(string modifier)
            : base(modifier)
        {
            this._modifier = modifier;
        }

        protected static Regex CreateRegexMCSourceParser(string modifier)
        {
            // The modifier is interpolated unescaped into the pattern, so it must contain no regex
            // syntax. Name and modifier are separated by exactly one space.
            return new Regex(
                $@"^(?:SYSTEM:)?(?'name'[a-z]\w*) {modifier}\((?'index'\d+)\)$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        }

        protected static MCSourceBase CreateFromTGDBinding<T>(string mcSource, Regex pattern)
            where T : MCSourceToSystemVariableWithModifier, new()
        {
            var match = pattern.Match(mcSource);
            if (!match.Success)
            {
                return null;
            }

            int index;
            // TryParse rejects digit strings beyond the int range, giving null instead of
            // throwing.
            if (!int.TryParse(match.Groups["index"].Captures[0].Value, out index))
            {
                return null;
            }

            // The name is upper-cased, and no bit number is read from a binding.
            return new T { Index = index, SysVariableName = match.Groups["name"].Captures[0].Value.ToUpper() };
        }

        protected static Regex CreateRegexMinoLinSourceParser(string modifier)
        {
            // Leading and trailing whitespace is allowed, with one or more spaces before the
            // modifier and an optional .bit; e.g. speed AXIS( 2 ).5 gives name speed, index 2 and
            // bit 5.
            return new Regex(
                $@"\G\s*(?'name'[a-z]\w*)\s+{modifier}\s*\(\s*(?'index'\d+)\s*\)(?:\s*\.\s*(?'bit'\d+))?\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        }

        protected static MCSourceBase CreateFromExpressionOfPattern<T>(string source, int start, Regex pattern)
            where T : MCSourceToSystemVariableWithModifier, new()
        {
            var match = pattern.Match(source, start);
            if (!match.Success)
            {
                return null;
            }

            // A pattern whose index group did not match yields null.
            if (!match.Groups["index"].Success)
            {
                return null;
            }

            int index;
            if (!int.TryParse(match.Groups["index"].Captures[0].Value, out index))
            {
                return null;
            }

            int bit;
            // A missing bit, or one beyond the int range, becomes -1 instead of failing the parse.
            if (!match.Groups["bit"].Success || !int.TryParse(match.Groups["bit"].Captures[0].Value, out bit))
            {
                bit = -1;
            }

            // E.g. speed AXIS(2).5 becomes SPEED, index 2, bit 5.
            return new T { SysVariableName = match.Groups["name"].Captures[0].Value.ToUpper(), Index = index, BitNumber = bit };
        }
    }
}
