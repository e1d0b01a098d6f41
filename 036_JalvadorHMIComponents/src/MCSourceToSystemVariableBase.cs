/*
 * Shared base for sources bound to a system variable name, checked against a filter string
 * supplied by the subclass. Validation asks the controller whether the name is valid for that
 * filter, then classifies it. A small table of special tokens fixes their value type and
 * editability, and any other name is Boolean and is editable when the validator accepts it under
 * the editable-only rule. Read, write and toggle expressions all come from one upper-cased generic
 * text, NAME or NAME.bit. The binding text falls back to that generic form when a bit or a special
 * token is involved.
 */
namespace Jalvador.HMIComponents
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Jalvador.TGDLib;

    using Localizable = Jalvador.HMIComponents.Properties.Localizable;
    using VariableType = Jalvador.CommunicationsLibrary.EDPROG.VariableType;

    public class MCSourceToSystemVariableBase : MCSourceBase
    {
        /// <summary>
        /// The names of the special tokens, in table order.
        /// </summary>
        public static IEnumerable<string> SpecialTokens => _specialTokens.Select(st => st.Item1);

        /// <summary>
        /// The source counts as editable until validation says otherwise.
        /// </summary>
        private bool _isEditable = true;

        /// <summary>
        /// Each entry holds the token name, the value type it reads as, and whether it can be
        /// written; e.g. DATE is Boolean and writable, while DATE$ is a read-only String.
        /// </summary>
        private static Tuple<string, VariableType, bool>[] _specialTokens = new[]
                                                                                {
                                                                                    Tuple.Create("DATE", VariableType.Boolean, true),
                                                                                    Tuple.Create("DATE$", VariableType.String, false),
                                                                                    Tuple.Create("DAY", VariableType.Boolean, false),
                                                                                    Tuple.Create("DAY$", VariableType.String, false),
                                                                                    Tuple.Create("TIME", VariableType.Boolean, true),
                                                                                    Tuple.Create("TIME$", VariableType.String, false),
                                                                                    Tuple.Create("MPE", VariableType.Boolean, false),
                                                                                };

        /// <summary>
        /// Special tokens whose writes skip the base value check.
        /// </summary>
        private static string[] _specialTokensAcceptingStringValue = new[]
                                                                      {
                                                                          "DATE", "TIME",
                                                                      };

        /// <summary>
        /// Passed to the validator with every name check; it is fixed at construction.
        /// </summary>
        private readonly string _filter;
        private string _sysVariableName;
        private bool _hasValidSysVariableName;
        /// <summary>
        /// ValidateNodeData updates this flag, so TGDString follows the classification made by the
        /// last validation.
        /// </summary>
        private bool _isSpecialToken;

        public string SysVariableName
        {
            get => this._sysVariableName;
            set
            {
                if (this._sysVariableName != value)
                {
                    this._sysVariableName = value;
                    this.NotifyPropertyChanged(nameof(this.SysVariableName));
                    this.FireValidationEvent();
                }
            }
        }

        public bool HasValidSysVariableName
        {
            get => this._hasValidSysVariableName;
            set
            {
                if (this._hasValidSysVariableName != value)
                {
                    this._hasValidSysVariableName = value;
                    this.NotifyPropertyChanged(nameof(this.HasValidSysVariableName));
                }
            }
        }

        public bool IsSpecialToken
        {
            get => this._isSpecialToken;
            set
            {
                if (this._isSpecialToken != value)
                {
                    this._isSpecialToken = value;
                    this.NotifyPropertyChanged(nameof(this.IsSpecialToken));
                }
            }
        }

        public override bool CanSetBit => true;
        /// <summary>
        /// Plain names bind as SYSTEM:name. A bit number or a special token switches to the generic
        /// text; e.g. TIME gives TIME, and MPE with bit 2 gives MPE.2.
        /// </summary>
        public override string TGDString =>
            this.HasBitNumber || this.IsSpecialToken ? this.ToGenericString() : string.Format($"SYSTEM:{this.SysVariableName}");
        private string ToGenericString()
        {
            // An unset name yields an empty expression rather than a bare bit suffix.
            if (string.IsNullOrEmpty(this.SysVariableName))
            {
                return string.Empty;
            }

            return this.HasBitNumber ? $"{this.SysVariableName.ToUpper()}.{this.BitNumber}" : this.SysVariableName.ToUpper();
        }

        public override string UIString => this.ToGenericString();

        public override string ToExecRead() => this.ToGenericString();

        public override string ToExecWrite(string value)
        {
            var expr = this.ToGenericString();
            // The generic text and the value are combined through FmtEqual.
            return string.Format(FmtEqual, expr, value);
        }

        /// <summary>
        /// Assigns the variable the result of comparing it to 0; e.g. MPE.2 gives MPE.2=(MPE.2 =
        /// 0).
        /// </summary>
        public override string ToToggleExpression() => $"{this.ToGenericString()}=({this.ToGenericString()} = 0)";

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            this.HasValidSysVariableName = validator.MC.IsSystemVariableNameValid(this.SysVariableName, this._filter, this.EditableOnly);
            if (!this.HasValidSysVariableName)
            {
                // A null or empty name is reported with the unspecified placeholder text.
                this.AddError(string.Format(Localizable.StrInvalidSysVariableX, string.IsNullOrEmpty(this.SysVariableName) ? Localizable.Str_Unspecified_ : this.SysVariableName));
            }

            this.HasValidValueType = true;

            // Special tokens are matched ignoring case and override the default value type and
            // editability.
            var specialToken = _specialTokens.FirstOrDefault(st => string.Equals(st.Item1, this.SysVariableName, StringComparison.OrdinalIgnoreCase));
            if (specialToken != null)
            {
                this.ValueType = specialToken.Item2;
                this.SetEditable(specialToken.Item3);
                this.IsSpecialToken = true;
            }
            else
            {
                this.ValueType = VariableType.Boolean;
                // Editability comes from asking the validator again with the editable-only flag
                // forced on.
                this.SetEditable(validator.MC.IsSystemVariableNameValid(this.SysVariableName, this._filter, true));
                this.IsSpecialToken = false;
            }

            // HasValidValueType has just been set true, so the result follows the name check.
            return this.HasValidSysVariableName && this.HasValidValueType;
        }

        public override bool IsValueValid(IValidatorContext validator, string contextControlName, string value)
        {
            // DATE and TIME, when classified as special tokens, accept any value; every other case
            // uses the base check.
            return this.IsSpecialToken && _specialTokensAcceptingStringValue.Contains(this.SysVariableName, StringComparer.OrdinalIgnoreCase) ? true : base.IsValueValid(validator, contextControlName, value);
        }

        public override bool IsEditable => this._isEditable;

        /// <summary>
        /// The notification is raised only on an actual change.
        /// </summary>
        private void SetEditable(bool value)
        {
            if (this._isEditable != value)
            {
                this._isEditable = value;

                this.NotifyPropertyChanged(nameof(this.IsEditable));
            }
        }

        protected MCSourceToSystemVariableBase(string filter)
        {
            this._filter = filter;
        }
    }
}
