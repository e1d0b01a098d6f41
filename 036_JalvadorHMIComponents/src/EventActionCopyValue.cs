/*
 * Models an action that copies a value from one MCSourceBase (Source) into another (Target), and
 * converts it to and from an "Exec;" text command. Parsing goes through CreateFromTGDAction, then
 * CreateFromExpression, which first tries a series of special-case regexes for TABLE, OP, LOOKUP,
 * DV_ and AOUT writes, including bit-set forms. If none of those match, it splits the text on the
 * first '='. TGDString and ExpressionString rebuild the text by having the target wrap the
 * source's read expression. The setters keep the source's AllowControlReference in step with the
 * target's ValueType, and the Target setter also tracks the target's PropertyChanged events for
 * that purpose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    public class EventActionCopyValue : EventActionBase, INameChangeDependant
    {
        /// <summary>
        /// General "target = source" form: \G anchors at the start offset given to Match, and the
        /// lazy first group stops at the first '='. For example, "A = B = C" gives target "A" and
        /// source "B = C". With Singleline the source may span lines, and any trailing whitespace
        /// stays in group 2 because (.*) is greedy.
        /// </summary>
        static Regex s_pattern = new Regex(@"\G\s*(.*?)\s*=\s*(.*)\s*$", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        MCSourceBase _target;
        public MCSourceBase Target
        {
            get { return _target; }
            set
            {
                // Assigning the same instance does nothing, so no events fire and no handlers
                // change.
                if (_target != value)
                {
                    if (_target != null)
                        _target.PropertyChanged -= OnTarget_PropertyChanged;

                    _target = value;

                    if (_target != null)
                    {
                        // Removing the handler before adding it keeps one subscription even if
                        // this handler was already attached to the same object.
                        _target.PropertyChanged -= OnTarget_PropertyChanged;
                        _target.PropertyChanged += OnTarget_PropertyChanged;
                    }

                    // Runs before the notifications so listeners see the source's
                    // AllowControlReference already matching the new target.
                    UpdateSourceControlOnly();

                    NotifyPropertyChanged("Target");
                    FireValidationEvent();
                }
            }
        }
        MCSourceBase _source;
        public MCSourceBase Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;

                    // A new source may be an MCSourceToFixedControlProperty whose flag has not yet
                    // been set for the current target.
                    UpdateSourceControlOnly();

                    NotifyPropertyChanged("Source");
                    FireValidationEvent();
                }
            }
        }

        #region [Private Method]
        private void OnTarget_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // force update again, in case the Value Type changed when it was child of another source
            if (e.PropertyName == "ValueType")
                UpdateSourceControlOnly();
        }

        /// <summary>
        /// Sets AllowControlReference to true only when the target's ValueType is String. A null
        /// target gives null from ?. and therefore false. Other kinds of source are left untouched.
        /// </summary>
        private void UpdateSourceControlOnly()
        {
            if (_source is MCSourceToFixedControlProperty)
            {
                (_source as MCSourceToFixedControlProperty).AllowControlReference = _target?.ValueType == Jalvador.CommunicationsLibrary.EDPROG.VariableType.String;
            }
        }
        #endregion [Private Method]

        /// <summary>
        /// Both parts are validated even when the first is missing or invalid, so the validator
        /// receives every problem in one pass. The result is true only when both parts exist and
        /// report IsValid.
        /// </summary>
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            if (_target != null)
                _target.ValidateAgainst(validator, contextControlName, location);

            if (_source != null)
                _source.ValidateAgainst(validator, contextControlName, location);

            return _target != null && _target.IsValid && _source != null && _source.IsValid;
        }

        /// <summary>
        /// A lazy sequence that lists the base errors first, then the target's errors, then the
        /// source's errors. A missing part adds nothing here; its absence only shows in
        /// ValidateNodeData's result.
        /// </summary>
        public override IEnumerable<string> PrivateValidationErrors
        {
            get
            {
                foreach (string err in base.PrivateValidationErrors)
                    yield return err;

                if (_target != null)
                    foreach (string err in _target.ValidationErrors())
                        yield return err;

                if (_source != null)
                    foreach (string err in _source.ValidationErrors())
                        yield return err;
            }
        }

        #region [Convert Between String and Action]
        /// <summary>
        /// Matches "TABLE(index, src)" as a whole-table write. src is lazy but must be followed by
        /// the final ')' and the end of the text.
        /// </summary>
        private static Regex s_special_TABLE_Parser = new Regex(@"\G\s*TABLE\s*\(\s*(?'index'\d+)\s*,\s*(?'src'.+?)\s*\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// Matches a single-bit TABLE write such as "TABLE(3, TABLE(3) AND NOT (1 &lt;&lt; 5) OR
        /// (((src) AND 1) &lt;&lt; 5))". Back-references \1 and \3 require the same index and bit
        /// number in both places. The conditional (?(2)...) requires a closing ')' only when the
        /// optional opening bracket after the comma was present.
        /// </summary>
        private static Regex s_special_TABLEBit_Parser = new Regex(@"\G\s*TABLE\s*\(\s*(\d+)\s*,(\s*\()?\s*TABLE\s*\(\s*\1\s*\)\s*AND\s+NOT\s*\(\s*1\s*<<\s*(\d+)\s*\)\s*OR\s*\(\s*\(\s*\(\s*(?'src'.+?)\)\s*AND\s*1\s*\)\s*<<\s*\3\s*\)(?(2)\s*\)|)\s*\)\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        private static Regex s_special_OP_Parser = new Regex(@"\G\s*OP\s*\(\s*(?'index'\d+)\s*,\s*(?'src'.+?)\s*\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        private static Regex s_special_LOOKUP_NewCopy_Parser = MCSourceToProgramVariable.ConstructWriteLOOKUPParserRegex(null, @"(?'src'.+?)");
        private static Regex s_special_LOOKUP_OldCopy_Parser = MCSourceToProgramVariable.ConstructWriteLOOKUPParserRegex(@"[46]", @"(?'src'.+?)");
        private static Regex s_special_LOOKUP_NewBit_Parser = MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex(null, @"(?'op_bra'\s*\()?\s*{0}\s*AND\s+NOT\s*\(\s*1\s*<<\s*(?'bit_to_set'\d+)\s*\)\s*OR\s*\(\s*\(\s*\(\s*(?'src'.+?)\)\s*AND\s*1\s*\)\s*<<\s*\k'bit_to_set'\s*\)(?(op_bra)\s*\)|)", "3");
        private static Regex s_special_LOOKUP_OldBit_Parser = MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex(@"4", @"(?'op_bra'\s*\()?\s*{0}\s*AND\s+NOT\s*\(\s*1\s*<<\s*(?'bit_to_set'\d+)\s*\)\s*OR\s*\(\s*\(\s*\(\s*(?'src'.+?)\)\s*AND\s*1\s*\)\s*<<\s*\k'bit_to_set'\s*\)(?(op_bra)\s*\)|)", "3");

        /// <summary>
        /// Matches "AOUT(i) = AOUT(i) AND NOT (1 &lt;&lt; b) OR (((src) AND 1) &lt;&lt; b)". The
        /// balancing group br1 lets an optional '(' be closed after the AND NOT term, and
        /// (?(br1)(?!)) fails the match if that '(' is left unclosed.
        /// </summary>
        private static Regex s_special_AOUT_Bit_Parser = new Regex(@"\G\s*AOUT\s*\(\s*(?<index>\d+)\s*\)\s*=\s*(?<br1>\()?\s*AOUT\s*\(\s*\k<index>\s*\)\s*AND\s+NOT\s*\(\s*1\s*<<\s*(?<bit_to_set>\d+)\s*\)\s*(?<-br1>\))?\s*OR\s*\(\s*\(\s*\(\s*(?'src'.+?)\)\s*AND\s*1\s*\)\s*<<\s*\k<bit_to_set>\s*\)\s*(?(br1)(?!))$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
        /// <summary>
        /// Same bit-set shape as the AOUT pattern, but for any DV_ name; \k&lt;name&gt; requires
        /// the same name and index on both sides of '='.
        /// </summary>
        private static Regex s_special_DV_Bit_Parser = new Regex(@"\G\s*(?<name>DV_\w+)\s*\(\s*(?<index>\d+)\s*\)\s*=\s*(?<br1>\()?\s*\k<name>\s*\(\s*\k<index>\s*\)\s*AND\s+NOT\s*\(\s*1\s*<<\s*(?<bit_to_set>\d+)\s*\)\s*(?<-br1>\))?\s*OR\s*\(\s*\(\s*\(\s*(?'src'.+?)\)\s*AND\s*1\s*\)\s*<<\s*\k<bit_to_set>\s*\)\s*(?(br1)(?!))$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// Returns null when no special pattern matches or when the captured source text cannot be
        /// parsed. The bit-set patterns are tried before the plain TABLE and LOOKUP copy patterns.
        /// That order matters: the plain TABLE pattern would also accept a bit-set text, taking
        /// everything after the first comma as src.
        /// </summary>
        private static EventActionCopyValue ParseExpressionSpecialCase(string s, int start, int count)
        {
            if (string.IsNullOrEmpty(s))
                return null;

            Match m;
            if ((m = s_special_TABLEBit_Parser.Match(s, start, count)).Success)
            {
                var src = MCSourceBase.FromExpression(m.Groups["src"].Value, 0, true);
                if (src == null)
                    return null;

                // \d+ can exceed int range; the resulting exception is caught in
                // CreateFromExpression, which then returns null.
                int index = int.Parse(m.Groups[1].Value);
                int bit_to_set = int.Parse(m.Groups[3].Value);
                return new EventActionCopyValue()
                {
                    _target = new MCSourceToTABLE()
                    {
                        Index = index,
                        BitNumber = bit_to_set
                    },
                    _source = src
                };
            }
            else if ((m = s_special_TABLE_Parser.Match(s, start, count)).Success)
            {
                var src = MCSourceBase.FromExpression(m.Groups["src"].Value, 0, true);
                if (src == null)
                    return null;

                int index = int.Parse(m.Groups["index"].Value);
                return new EventActionCopyValue()
                {
                    _target = new MCSourceToTABLE()
                    {
                        Index = index,
                    },
                    _source = src
                };
            }

            else if ((m = s_special_OP_Parser.Match(s, start, count)).Success)
            {
                var src = MCSourceBase.FromExpression(m.Groups["src"].Value, 0, true);
                if (src == null)
                    return null;

                int index;
                // Unlike the other branches, an index that overflows int is rejected here with
                // null instead of an exception.
                if (!int.TryParse(m.Groups["index"].Value, out index))
                    return null;

                return new EventActionCopyValue()
                {
                    _target = new MCSourceToIN_OUT()
                    {
                        IOType = MCSourceToIN_OUT.DigitalIOType.OUT,
                        Index = index,
                        IsRange = false
                    },
                    _source = src
                };
            }

            else if ((m = s_special_LOOKUP_NewBit_Parser.Match(s, start, count)).Success ||
                (m = s_special_LOOKUP_OldBit_Parser.Match(s, start, count)).Success)
            {
                var src = MCSourceBase.FromExpression(m.Groups["src"].Value, 0, true);
                if (src == null)
                    return null;

                // The variable is built from the same match, so its name and index groups come
                // from the LOOKUP part of the pattern.
                var variable = MCSourceToProgramVariable.CreateFromExpression(m);
                if (variable == null)
                    return null;
                // The bit number is set after creation because CreateFromExpression(m) builds a
                // whole-variable target.
                variable.BitNumber = int.Parse(m.Groups["bit_to_set"].Value);

                return new EventActionCopyValue()
                {
                    _target = variable,
                    _source = src
                };
            }

            else if ((m = s_special_LOOKUP_NewCopy_Parser.Match(s, start, count)).Success ||
                (m = s_special_LOOKUP_OldCopy_Parser.Match(s, start, count)).Success)
            {
                var src = MCSourceBase.FromExpression(m.Groups["src"].Value, 0, true);
                if (src == null)
                    return null;

                var variable = MCSourceToProgramVariable.CreateFromExpression(m);
                if (variable == null)
                    return null;

                return new EventActionCopyValue()
                {
                    _target = variable,
                    _source = src
                };
            }

            else if ((m = s_special_DV_Bit_Parser.Match(s, start, count)).Success)
            {
                var src = MCSourceBase.FromExpression(m.Groups["src"].Value, 0, true);
                if (src == null)
                    return null;

                var name = m.Groups["name"].Value;
                int index = int.Parse(m.Groups["index"].Value);
                int bit_to_set = int.Parse(m.Groups["bit_to_set"].Value);

                return new EventActionCopyValue()
                {
                    _target = new MCSourceToDV_XXX()
                    {
                        Name = name,
                        Index = index,
                        BitNumber = bit_to_set
                    },
                    _source = src
                };
            }
            else if ((m = s_special_AOUT_Bit_Parser.Match(s, start, count)).Success)
            {
                var src = MCSourceBase.FromExpression(m.Groups["src"].Value, 0, true);
                if (src == null)
                    return null;

                int index = int.Parse(m.Groups["index"].Value);
                int bit_to_set = int.Parse(m.Groups["bit_to_set"].Value);

                return new EventActionCopyValue()
                {
                    _target = new MCSourceToAIN()
                    {
                        IOType = MCSourceToAIN.AnalogIOType.OUT,
                        Index = index,
                        BitNumber = bit_to_set
                    },
                    _source = src
                };
            }
            return null;
        }
        /// <summary>
        /// Returns null on empty input, on no match, or when either side fails to parse. Any
        /// exception thrown while parsing is swallowed, so callers see null rather than an error.
        /// </summary>
        public static EventActionBase CreateFromExpression(string s, int start, int count)
        {
            if (string.IsNullOrEmpty(s))
                return null;

            try
            {
                EventActionCopyValue special = ParseExpressionSpecialCase(s, start, count);
                if (special != null)
                    return special;

                // Uses the same start and count as the special cases, so both parse the same slice
                // of s.
                var m = s_pattern.Match(s, start, count);
                if (!m.Success) return null;

                var target = MCSourceBase.FromExpression(m.Groups[1].Value, 0, false);
                if (target == null) return null;
                var source = MCSourceBase.FromExpression(m.Groups[2].Value, 0, true);
                if (source == null) return null;

                // Assigns through the setters, unlike the special cases, so the target
                // subscription and AllowControlReference update run here.
                return new EventActionCopyValue()
                {
                    Target = target,
                    Source = source
                };
            }
            catch (Exception)
            {
            }
            return null;
        }
        public static EventActionBase CreateFromTGDAction(string s)
        {
            const string kCmdPrefix = "Exec;";
            // The "Exec;" prefix is matched case-insensitively. Parsing starts just past it, and
            // TryCreateFromExpressionWithComment calls CreateFromExpression for the expression
            // part.
            if (!string.IsNullOrEmpty(s) && s.StartsWith(kCmdPrefix, StringComparison.InvariantCultureIgnoreCase))
                return TryCreateFromExpressionWithComment(s, kCmdPrefix.Length, CreateFromExpression);
            else
                return null;
        }

        public override string TGDString
        {
            get
            {
                if (_target == null || _source == null)
                    return null;

                // Builds the text CreateFromTGDAction accepts: the target turns the source's read
                // expression into a write. For example, a source reading "X" and a table target
                // produce text such as "Exec;TABLE(3, X)", followed by any comment suffix.
                return "Exec;" + _target.ToExecWrite(_source.ToExecRead()) + CommentSuffix;
            }
        }
        public override string UIString
        {
            get
            {
                return string.Format(Properties.Localizable.StrCopy_0_To_1_,
                    _source == null ? "<null>" : _source.UIString,
                    _target == null ? "<null>" : _target.UIStringWrite);
            }
        }
        public override string ExpressionString
        {
            get
            {
                // With no source, the target still formats a write, using an empty read
                // expression; with no target the result is null.
                if (_target != null)
                    return _target.ToExecWrite(_source == null ? string.Empty : _source.ToExecRead());
                return null;
            }
        }
        #endregion [Convert Between String and Action]

        public override IEnumerable<MCSourceBase> MCSourceRefs
        {
            get
            {
                // Always yields exactly two items, Target then Source, and either may be null.
                for (int i = 0; i < 2; i++)
                    yield return i == 0 ? Target : Source;
            }
        }

        /// <summary>
        /// The child sources are replaced with their own clones so the copy does not share them
        /// with this action. Assigning through the setters runs the subscription and
        /// AllowControlReference logic for the new instances.
        /// </summary>
        public override EventActionBase Clone()
        {
            // need to clone the child item...
            var obj = base.Clone() as EventActionCopyValue;
            if (_source != null)
                obj.Source = _source.Clone();
            if (_target != null)
                obj.Target = _target.Clone();

            return obj;
        }

        public virtual bool ApplyControlNameChange(string oldName, string newName)
        {
            bool changed = false;

            INameChangeDependant dependant;
            // |= does not short-circuit, so the source is updated even when the target already
            // reported a change.
            if ((dependant = Target as INameChangeDependant) != null)
                changed |= dependant.ApplyControlNameChange(oldName, newName);

            if ((dependant = Source as INameChangeDependant) != null)
                changed |= dependant.ApplyControlNameChange(oldName, newName);

            return changed;
        }
    }
}
