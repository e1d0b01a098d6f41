/*
 * Models an action that adds a value to a target data source or subtracts it, or appends text when
 * the target holds strings. Parsing starts in CreateFromTGDAction, which strips an "exec;" prefix
 * and passes the expression to CreateFromExpression. That method tries a general "target = target
 * op value" regex first and falls back to ParseExpressionSpecialCase for program-variable and
 * TABLE forms. The Target setter wires the target's validation events to this action, so
 * ValidateNodeData runs again when the target changes and sets HasValidValue and
 * HasValidOperation. TGDString, ExpressionString and UIString rebuild text from Target, Operation
 * and Value.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Text;
using System.Text.RegularExpressions;
using Group = System.Text.RegularExpressions.Group;
using Jalvador.TGDLib;
using Jalvador.HMIComponents.Properties;
using Jalvador.BaseLib;

namespace Jalvador.HMIComponents
{    
    /// <summary>
    /// Corresponds to Inc and Dec TGD &amp; expression style actions.
    /// It contains a target <c>MCSourceBase</c>-derived object, an operation (+/-) and
    /// a value for which to *increment or *decrement the <c>Target</c>.
    /// </summary>
    public class EventActionIncDec : EventActionBase, INameChangeDependant
    {
        #region Fields/Properties
        private MCSourceBase _target;

        /// <summary>
        /// Get/set target object.
        /// </summary>
        public MCSourceBase Target
        {
            get { return _target; }
            set
            {
                if (_target != value)
                {
                    // Detaching from the previous target first means a replaced target can no
                    // longer trigger validation of this action.
                    if (_target != null)
                    {
                        _target.Validated -= OnTargetValidated;
                        _target.ValidationEvent -= OnTargetValidationEvent;
                    }
                    _target = value;
                    if (_target != null)
                    {
                        _target.Validated += OnTargetValidated;
                        _target.ValidationEvent += OnTargetValidationEvent;
                    }
                    NotifyPropertyChanged("Target");
                    // Raising the validation event after the swap lets listeners revalidate
                    // against the new target, or report the missing one when it is null.
                    FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// Defaults to '+', so an action built without an explicit operation increments;
        /// ValidateNodeData accepts only '+' or '-' for non-string targets.
        /// </summary>
        private char _operation = '+';
        private string _value;
        /// <summary>
        /// These are result flags written by ValidateNodeData. Unlike the Value and Operation
        /// setters, their setters only notify and raise no validation event, so setting them during
        /// validation does not start another pass.
        /// </summary>
        private bool _hasValidValue;
        private bool _hasValidOperation = false;
        /// <summary>
        /// Get/set the value.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                    FireValidationEvent();
                }
            }
        }
        public bool HasValidValue
        {
            get { return _hasValidValue; }
            set
            {
                if (_hasValidValue != value)
                {
                    _hasValidValue = value;
                    NotifyPropertyChanged("HasValidValue");
                }
            }
        }

        /// <summary>
        /// Get/set the operation.
        /// </summary>
        public char Operation
        {
            get { return _operation; }
            set
            {
                if (_operation != value)
                {
                    _operation = value;
                    NotifyPropertyChanged("Operation");
                    FireValidationEvent();
                }
            }
        }

        public bool HasValidOperation
        {
            get { return _hasValidOperation; }
            set
            {
                if (_hasValidOperation != value)
                {
                    _hasValidOperation = value;
                    NotifyPropertyChanged("HasValidOperation");
                }
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Detects changes due to target's validation event.
        /// </summary>
        /// <param name="sender">Target object.</param>
        /// <param name="e"></param>
        private void OnTargetValidationEvent(object sender, EventArgs e)
        {
            // Any validation change on the target is forwarded, so this action's own validity is
            // recomputed.
            FireValidationEvent();
        }

        /// <summary>
        /// Reentrancy guard that is false while OnTargetValidated is revalidating this action. It
        /// tells ValidateNodeData not to validate the target again, which stops the target and this
        /// action from calling each other without end.
        /// </summary>
        private bool _isNotInOnTargetValidated = true;

        /// <summary>
        /// Responds to target's validated event
        /// </summary>
        /// <param name="sender">Target object</param>
        /// <param name="e"></param>
        private void OnTargetValidated(object sender, ValidatedEventArgs e)
        {
            if (_isNotInOnTargetValidated)
            {
                try
                {
                    _isNotInOnTargetValidated = false;
                    this.ValidateAgainst(e.Validator, e.ContextControlName, null, null);
                }
                finally
                {
                    // Reset in finally, so an exception during validation cannot leave the guard
                    // false and suppress all later target-driven validation.
                    _isNotInOnTargetValidated = true;
                }
            }
        }

        /// <summary>
        /// Validates the target first, unless that validation is what started this call, then
        /// checks Value against the target's value rules and the operation against the target's
        /// type. An invalid target clears both flags and adds no error here, while a missing one
        /// also adds StrNoTarget. Returns true only when the target exists, is valid, and both
        /// flags are set.
        /// </summary>
        public override bool ValidateNodeData(IValidatorContext validator, String contextControlName, SearchPath location)
        {
            if (_target != null)
            {
                if (_isNotInOnTargetValidated)
                    _target.ValidateAgainst(validator, contextControlName, location, null);

                if (_target.IsValid)
                {
                    HasValidValue = _target.IsValueValid(validator, contextControlName, Value);
                    if (!HasValidValue)
                    {
                        // An empty or null Value is reported with the localized unspecified
                        // placeholder instead of a blank.
                        AddError(string.Format(Localizable.StrInvalidValueX, string.IsNullOrEmpty(Value) ? Localizable.Str_Unspecified_ : Value));
                    }

                    if (_target.IsStringValueType)
                    {
                        // String targets can only be appended to, so the operation is forced to
                        // '+'. If it was '-', the setter raises a validation event; on the next
                        // pass '+' is already set and nothing fires.
                        Operation = '+';
                        HasValidOperation = true;
                    }
                    else
                    {
                        switch (Operation)
                        {
                            case '+':
                            case '-':
                                HasValidOperation = true;
                                break;
                            default:
                                HasValidOperation = false;
                                break;
                        }
                    }
                    if (!HasValidOperation)
                    {
                        AddError(Localizable.StrInvalidArithmeticOperation);
                    }
                }
                else
                {
                    HasValidValue = HasValidOperation = false;
                }
            }
            else
            {
                HasValidValue = HasValidOperation = false;
                AddError(Localizable.StrNoTarget);
            }
            return _target != null && _target.IsValid && HasValidValue && HasValidOperation;
        }

        /// <summary>
        /// Surfaces the target's private errors as this action's own; yields nothing when there is
        /// no target or the target reports null.
        /// </summary>
        public override IEnumerable<string> PrivateValidationErrors
        {
            get
            {
                if (_target != null && _target.PrivateValidationErrors != null)
                    foreach (string error in _target.PrivateValidationErrors)
                        yield return error;
            }
        }
        #endregion

        #region Load/Save
        /// <summary>
        /// Matches "target = target op value" from the given start (\G), with the target repeated
        /// via back-reference and optional parentheses around the right side; the conditional
        /// requires ')' only when op_bra matched. Example: "X = (X - 2)" gives target "X", op "-",
        /// value "2", while "X = Y + 2" fails because Y is not X.
        /// </summary>
        private static Regex _pattern = new Regex(@"\G\s*(?'target'[^=]*?)\s*=(?'op_bra'\s*\()?\s*\k'target'\s*(?'op'[+-])\s*(?'value'.+?)(?(op_bra)\s*\)|)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Program-variable parsers: the numeric pair accepts '+' or '-' and any value text,
        /// checked later as a constant. The string pair accepts only '+' followed by a
        /// double-quoted value whose inner text is captured. Each pair has a new and an old
        /// variant, tried in that order.
        /// </summary>
        private static Regex s_patternNumericNewProgramVariable = MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex(null, string.Join(@"\s*", @"(?'opt_br'\s*\()?", "{0}", @"(?'op'[+-])", @"(?'value'.+?)(?(opt_br)\s*\)|)", ""), "3");
        private static Regex s_patternNumericOldProgramVariable = MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex("4", string.Join(@"\s*", @"(?'opt_br'\s*\()?", "{0}", @"(?'op'[+-])", @"(?'value'.+?)(?(opt_br)\s*\)|)", ""), "3");
        private static Regex s_patternStringNewProgramVariable = MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex(null, string.Join(@"\s*", @"(?'opt_br'\s*\()?", "{0}", @"\+", "\"(?'value'.*)\"" + @"(?(opt_br)\s*\)|)", ""), "5");
        private static Regex s_patternStringOldProgramVariable = MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex("6", string.Join(@"\s*", @"(?'opt_br'\s*\()?", "{0}", @"\+", "\"(?'value'.*)\"" + @"(?(opt_br)\s*\)|)", ""), "5");
        /// <summary>
        /// Matches "TABLE(n, TABLE(n) op value)", where \1 forces both indices to be the same
        /// digits and the inner sum may sit in parentheses. Example: "TABLE(3, (TABLE(3) + 1))"
        /// gives index 3, op "+", value "1".
        /// </summary>
        private static Regex s_special_TABLE_Parser = new Regex(@"\G\s*TABLE\s*\(\s*(\d+)\s*,(\s*\()?\s*TABLE\s*\(\s*\1\s*\)\s*(?'op'[+-])\s*(?'value'\S+?)(?(2)\s*\)|)\s*\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static EventActionBase CreateFromTGDAction(string s)
        {
            const string execCmd = "exec;";

            // The prefix is compared ignoring case; null, empty or other text yields null.
            if (!string.IsNullOrEmpty(s) && s.StartsWith(execCmd, StringComparison.InvariantCultureIgnoreCase))
            {
                return TryCreateFromExpressionWithComment(s, execCmd.Length, CreateFromExpression);
            }
            return null;
        }

        public static EventActionBase CreateFromExpression(string s, int start, int count)
        {
            try
            {
                // The match is limited to count characters from start, so a slice of a longer line
                // is parsed in place.
                Match m = _pattern.Match(s, start, count);
                if (m.Success)
                {
                    MCSourceBase mcTargetSource = MCSourceBase.FromExpression(m.Groups["target"].Value, 0);
                    if (mcTargetSource != null)
                    {
                        int valueStart = m.Groups["value"].Index;
                        int valueLength = m.Groups["value"].Length;
                        string value = null;

                        // Quoted values are stored without their quotes and with escapes resolved;
                        // unquoted ones are kept verbatim only if they read as a numeric constant.
                        // Any other value leaves value null and drops through to the special-case
                        // parsers.
                        if (Utilities.IsQuotedStr(s, valueStart, valueLength))
                        {
                            value = Utilities.UnescapeSpecialChars(s, valueStart + 1, valueLength - 2);
                        }
                        else if (Serializers.IsNumeric(Serializers.DetectConst(s, valueStart, valueLength)))
                        {
                            value = s.Substring(valueStart, valueLength);
                        }

                        if (value != null)
                        {
                            return new EventActionIncDec()
                            {
                                Target = mcTargetSource,
                                Operation = m.Groups["op"].Value[0],
                                Value = value,
                            };
                        }
                    }
                }

                // Reached when the general pattern fails, the target cannot be built, or the value
                // is neither quoted nor numeric.
                return ParseExpressionSpecialCase(s, start, count);
            }
            catch (Exception)  // to handle potential exception from the parsers when the expression is modified by the editor
            { }

            // Reached only after an exception from one of the parsers, which is treated as an
            // unparsable expression.
            return null;
        }

        /// <summary>
        /// Handles cases where the <c>Target</c> part of the expression is a program variable, 
        /// current menu/page attribute, TABLE, or a simple menu/page reference.
        /// </summary>
        /// <param name="s">Expression string</param>
        /// <param name="start">Starting index</param>
        /// <param name="count">Number of chars to test</param>
        /// <returns>Constructed event action object from parsed data. If the expression is not
        /// is of a supported structure, return null.</returns>
        private static EventActionIncDec ParseExpressionSpecialCase(string s, int start, int count)
        {
            Match m;

            if (!string.IsNullOrEmpty(s))
            {
                // Numeric program-variable form. If the regex matches but the procedure-suffix
                // check fails, the condition is false and control moves on to the string patterns.
                if (((m = s_patternNumericNewProgramVariable.Match(s, start, count)).Success 
                 || (m = s_patternNumericOldProgramVariable.Match(s, start, count)).Success)
                 && MCSourceToProgramVariable.CheckIfProcSuffixMatches(m))
                {
                    Group g_value = m.Groups["value"];
                    // The value must resolve to a constant; otherwise the whole expression is
                    // rejected.
                    string valConst = Serializers.GetConstValue(s, g_value.Index, g_value.Length);
                    if (valConst == null)
                        return null;

                    MCSourceToProgramVariable mcTargetSource = MCSourceToProgramVariable.CreateFromExpression(m) as MCSourceToProgramVariable;
                    if (mcTargetSource != null)
                    {
                        return new EventActionIncDec()
                        {
                            Operation = m.Groups["op"].Value[0],
                            Value = Utilities.UnescapeSpecialChars(valConst, 0, -1),
                            Target = mcTargetSource,
                        };
                    }
                }
                else if ((m = s_patternStringNewProgramVariable.Match(s, start, count)).Success
                 || (m = s_patternStringOldProgramVariable.Match(s, start, count)).Success)
                {
                    // When the suffix check fails here, control falls through to the TABLE parser
                    // instead of returning.
                    if (MCSourceToProgramVariable.CheckIfProcSuffixMatches(m))
                    {
                        MCSourceToProgramVariable mcTargetSource = MCSourceToProgramVariable.CreateFromExpression(m) as MCSourceToProgramVariable;
                        if (mcTargetSource != null)
                        {
                            EventActionIncDec res = new EventActionIncDec();

                            res.Operation = '+';

                            string value = m.Groups["value"].Value;
                            res.Value = Utilities.UnescapeSpecialChars(value, 0, value.Length);
                            res.Target = mcTargetSource;
                            return res;
                        }
                        else
                            return null;
                    }
                }

                if ((m = s_special_TABLE_Parser.Match(s, start, count)).Success)
                {
                    Group g_value = m.Groups["value"];
                    string valConst = Serializers.GetConstValue(s, g_value.Index, g_value.Length);
                    if (valConst == null)
                        return null;

                    // int.Parse throws when the index digits exceed int range;
                    // CreateFromExpression catches that and returns null.
                    int index = int.Parse(m.Groups[1].Value);

                    // Operation and Value go straight to their backing fields, so only the Target
                    // assignment raises property-change and validation events.
                    return new EventActionIncDec()
                    {
                        Target = new MCSourceToTABLE() {Index = index },
                        _operation = m.Groups["op"].Value[0],
                        _value = Utilities.UnescapeSpecialChars(valConst, 0, -1),
                    };
                }
            }
            return null;
        }

        public override string TGDString
        {
            get
            {
                // Without a target, null is returned instead of a partial "Exec;" command.
                if (_target == null) return null;
                StringBuilder sb = new StringBuilder();
                sb.Append("Exec;").Append(ExpressionString).Append(CommentSuffix);
                return sb.ToString();
            }
        }

        public override string UIString
        {
            get
            {
                // String-valued targets are described as an append; HasValidValueType keeps a
                // target of unknown type on the increment/decrement wording.
                if (_target != null && _target.HasValidValueType && _target.IsStringValueType)
                    return (string.Format(Localizable.StrAppend_0_With_1_, _target.UIStringWrite, Value));

                string strTarget = _target == null ? string.Empty : _target.UIStringWrite;
                // Any operation other than '-' is worded as an increment.
                return Operation == '-' ?
                    (string.Format(Localizable.StrDecrement_0_By_1_, strTarget, Value))
                    :
                    (string.Format(Localizable.StrIncrement_0_By_1_, strTarget, Value));
            }
        }

        public override string ExpressionString
        {
            get
            {
                if (_target == null) return null;

                // Numeric targets get read expression, operation and value. A Value that is empty
                // or detects as a string constant is quoted with special characters escaped.
                // Example: Value "5" with '-' gives ToExecWrite(ToExecRead() + "-5"), and a null
                // Value becomes "".
                if (_target.IsNumericValueType)
                {
                    string val;
                    string value = Value ?? string.Empty;
                    TypeCode tc = Serializers.DetectConst(value, 0, value.Length);
                    if (tc == TypeCode.Empty || tc == TypeCode.String)
                    {
                        const int start = 0;
                        int count = value.Length;
                        val = string.Format("\"{0}\"", Utilities.EscapeSpecialChars(value, false, start, count));
                    }
                    else
                    {
                        val = Value;
                    }

                    return _target.ToExecWrite(_target.ToExecRead() + _operation + val);
                }
                else
                {
                    // Non-numeric targets always get '+' and a quoted, escaped value, whatever
                    // Operation holds.
                    return _target.ToExecWrite(_target.ToExecRead() + '+' + '"' + Utilities.EscapeSpecialChars(Value, false) + '"');
                }
            }
        }

        public override IEnumerable<MCSourceBase> MCSourceRefs
        {
            // Yields exactly one element, Target, including when it is null.
            get { yield return Target; }
        }

        #endregion

        public override EventActionBase Clone()
        {
            EventActionIncDec res = base.Clone() as EventActionIncDec;
            if (_target != null)
            {
                // This instance's handlers are removed from the cloned target so it cannot notify
                // the original action; assigning it through res.Target then subscribes the clone's
                // own handlers.
                MCSourceBase target = _target.Clone();
                target.Validated -= OnTargetValidated;
                target.ValidationEvent -= OnTargetValidationEvent;
                res.Target = target;
            }
            return res;
        }

        public virtual bool ApplyControlNameChange(string oldName, string newName)
        {
            bool result = false;

            // Renaming is delegated to the target when it implements INameChangeDependant;
            // otherwise nothing changes and false is returned.
            if (this.Target is INameChangeDependant)
            {
                result |= ((INameChangeDependant)(this.Target)).ApplyControlNameChange(oldName, newName);
            }

            return result;
        }
    }
}
