/*
 * Turns a stored "Exec;" action into an object that toggles one value, and turns that object back
 * into an expression string. Parsing tries a general pattern first and then a fixed sequence of
 * special regexes, and the first success decides the kind of source created. The Target property
 * links this action's validation to its source's events, so they must be kept in sync when the
 * source is replaced or cloned. A reentrancy flag lets the target's Validated callback validate
 * this action without that validation running the target's validation again.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Xml.Serialization;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    public class EventActionToggleValue : EventActionBase, INameChangeDependant
    {
        #region Private Members
        /// <summary>
        /// General form "X = X = 0" with an optional bracket around the right side. The
        /// back-reference \1 requires the same text on both sides, so "A = (A = 0)" matches with
        /// group 1 "A", but "A = B = 0" does not. When group 2 captured "(", the conditional then
        /// requires ")". \G anchors the match at the start offset passed to Match.
        /// </summary>
        static Regex s_pattern = new Regex(
            @"\G\s*([^=]+?)\s*=(\s*\()?\s*\1\s*=\s*0(?(2)\s*\)|)\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant
            );

        /// <summary>
        /// Whole-entry form such as "TABLE(3, TABLE(3) = 0)": group 1 is the index, and \1 forces
        /// both indices to be equal.
        /// </summary>
        static Regex s_special_TABLE_Parser =
           new Regex(
               @"\G\s*TABLE\s*\(\s*(\d+)\s*,(\s*\()?\s*TABLE\s*\(\s*\1\s*\)\s*=\s*0(?(2)\s*\)|)\s*\)\s*$",
               RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Single-bit form such as "TABLE(3, TABLE(3) XOR (1 &lt;&lt; 5))": group 1 is the index
        /// (3) and group 3 is the bit (5). Group 2 is the optional bracket.
        /// </summary>
        static Regex s_special_TABLE_Bit_Parser =
            new Regex(
                @"\G\s*TABLE\s*\(\s*(\d+)\s*,(\s*\()?\s*TABLE\s*\(\s*\1\s*\)\s*XOR\s*\(\s*1\s*<<\s*(\d+)\s*\)(?(2)\s*\)|)\s*\)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// The New and Old variants differ only in the first argument, null versus "4". The
        /// template's {0} is filled in by the constructor, and "3" is the back-reference group
        /// number.
        /// </summary>
        static Regex s_special_LOOKUP_New_Parser =
            MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex(null,
                @"(?'opt_br'\s*\()?\s*{0}\s*=\s*0(?(opt_br)\s*\)|)\s*",
                "3" // As it's a back-ref expression, we need to know the back ref part number... which is 3 if the proc matches
            );

        /// <summary>
        /// Bit variant of the LOOKUP pattern; the bit number is read from the named group
        /// bit_to_toggle.
        /// </summary>
        static Regex s_special_LOOKUP_New_Bit_Parser =
            MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex(null,
                @"(?'opt_br'\s*\()?\s*{0}\s*XOR\s*\(\s*1\s*<<\s*(?'bit_to_toggle'\d+)\s*\)(?(opt_br)\s*\)|)\s*",
                "3"
            );

        static Regex s_special_LOOKUP_Old_Parser =
            MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex("4",
                @"(?'opt_br'\s*\()?\s*{0}\s*=\s*0(?(opt_br)\s*\)|)\s*",
                "3" // As it's a back-ref expression, we need to know the back ref part number... which is 3 if the proc matches
            );

        static Regex s_special_LOOKUP_Old_Bit_Parser =
            MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex("4",
                @"(?'opt_br'\s*\()?\s*{0}\s*XOR\s*\(\s*1\s*<<\s*(?'bit_to_toggle'\d+)\s*\)(?(opt_br)\s*\)|)\s*",
                "3"
            );

        /// <summary>
        /// Form "OP(2, READ_OP(2) = 0)"; the index in group 1 must match the READ_OP index.
        /// </summary>
        static Regex s_special_OP_Parser =
           new Regex(
               @"\G\s*OP\s*\(\s*(\d+)\s*,\s*(\()?\s*READ_OP\s*\(\s*\1\s*\)\s*=\s*0\s*(?(2)\)|)\s*\)\s*$",
               RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Form "OP(2, READ_OP(2) XOR (1 &lt;&lt; 4))": group 1 is the index and group 3 is the
        /// bit.
        /// </summary>
        static Regex s_special_OP_Bit_Parser =
            new Regex(
                @"\G\s*OP\s*\(\s*(\d+)\s*,\s*(\()?\s*READ_OP\s*\(\s*\1\s*\)\s*XOR\s*\(\s*1\s*<<\s*(\d+)\s*\)s*(?(2)\)|)\s*\)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Only a bit toggle is recognised here, for example "DV_X(4) = DV_X(4) XOR (1 &lt;&lt;
        /// 2)", which gives name "DV_X", index 4 and bit 2. \k&lt;name&gt; and \k&lt;index&gt;
        /// require the right side to repeat the left side exactly.
        /// </summary>
        static Regex s_special_DV_Bit_Parser =
            new Regex(
                @"\G\s*(?<name>DV_\w+)\s*\(\s*(?<index>\d+)\s*\)\s*=\s*\k<name>\s*\(\s*\k<index>\s*\)\s*XOR\s*\(\s*1\s*<<\s*(?<bit_to_toggle>\d+)\s*\)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Same bit-toggle shape as the DV pattern but fixed to AOUT, for example "AOUT(1) =
        /// AOUT(1) XOR (1 &lt;&lt; 0)".
        /// </summary>
        static Regex s_special_AOUT_Bit_Parser =
             new Regex(
                 @"\G\s*AOUT\s*\(\s*(?<index>\d+)\s*\)\s*=\s*AOUT\s*\(\s*\k<index>\s*\)\s*XOR\s*\(\s*1\s*<<\s*(?<bit_to_toggle>\d+)\s*\)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        #endregion

        /// <summary>
        /// Returns null unless the text starts with "Exec;" in any letter case. The offset 5 skips
        /// exactly that prefix, and TryCreateFromExpressionWithComment is given
        /// CreateFromExpression to parse the rest.
        /// </summary>
        public static EventActionBase CreateFromTGDAction(string s)
        {
            if (string.IsNullOrEmpty(s) || !s.StartsWith("Exec;", StringComparison.InvariantCultureIgnoreCase)) return null;
            return TryCreateFromExpressionWithComment(s, 5, CreateFromExpression);
        }

        /// <summary>
        /// Parses the range [start, start+count) of s. Any exception, such as int.Parse overflowing
        /// on a very long digit run, is caught, so bad input gives null rather than throwing.
        /// </summary>
        public static EventActionBase CreateFromExpression(string s, int start, int count)
        {
            try
            {
                EventActionToggleValue toReturn = null;

                Match match = s_pattern.Match(s, start, count);
                if (match.Success)
                {
                    // Group 1 is the repeated left-hand text. If MCSourceBase cannot build a
                    // source from it, the code still falls through to the special cases.
                    MCSourceBase source = MCSourceBase.FromExpression(match.Groups[1].Value, 0, false);
                    if (source != null)
                    {
                        toReturn = new EventActionToggleValue() { Target = source };
                    }
                }

                if (toReturn == null)
                {
                    toReturn = ParseExpressionSpecialCase(s, start, count);
                }

                return toReturn;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region Private Methods

        /// <summary>
        /// Tries the patterns in a fixed order, and the first one that matches (and passes its
        /// extra checks) decides the result. A LOOKUP match whose source cannot be built returns
        /// null at once, without trying the later patterns.
        /// </summary>
        private static EventActionToggleValue ParseExpressionSpecialCase(string s, int start, int count)
        {
            if (string.IsNullOrEmpty(s)) return null;

            Match match = s_special_TABLE_Parser.Match(s, start, count);
            if (match.Success)
            {
                return new EventActionToggleValue()
                {
                    Target = new MCSourceToTABLE()
                    {
                        Index = int.Parse(match.Groups[1].Value),
                    }
                };
            }



            // Because || short-circuits, the Old parser runs only when New fails, so match holds
            // whichever one succeeded. If New matches but its proc suffix check fails, Old is
            // never tried, and the code moves on to the bit variants.
            if (((match = s_special_LOOKUP_New_Parser.Match(s, start, count)).Success) ||
                ((match = s_special_LOOKUP_Old_Parser.Match(s, start, count)).Success))
            {
                // Analyse remaining bits of match that are generic and not specific to this class
                if (MCSourceToProgramVariable.CheckIfProcSuffixMatches(match))
                {
                    MCSourceBase source = MCSourceToProgramVariable.CreateFromExpression(match);
                    if (source == null) return null;

                    return new EventActionToggleValue() { Target = source };
                }
            }

            if (((match = s_special_LOOKUP_New_Bit_Parser.Match(s, start, count)).Success) ||
                ((match = s_special_LOOKUP_Old_Bit_Parser.Match(s, start, count)).Success))
            {
                // Analyse remaining bits of match that are generic and not specific to this class
                if (MCSourceToProgramVariable.CheckIfProcSuffixMatches(match))
                {
                    MCSourceBase source = MCSourceToProgramVariable.CreateFromExpression(match);
                    if (source == null) return null;

                    // The bit is stored on the source itself, so ToToggleExpression can later
                    // write the XOR form instead of "= 0".
                    int bitToToggle = int.Parse(match.Groups["bit_to_toggle"].Value);
                    source.BitNumber = bitToToggle;

                    return new EventActionToggleValue() { Target = source };
                }
            }

            match = s_special_OP_Parser.Match(s, start, count);
            if (match.Success)
            {
                // The OP form always maps to a single digital OUT, never a range.
                MCSourceToIN_OUT source = new MCSourceToIN_OUT()
                {
                    IOType = MCSourceToIN_OUT.DigitalIOType.OUT,
                    Index = int.Parse(match.Groups[1].Value),
                    IsRange = false,
                };

                return new EventActionToggleValue() { Target = source };
            }

            match = s_special_TABLE_Bit_Parser.Match(s, start, count);
            if (match.Success)
            {
                int bitToToggle;
                // Unlike the other branches, this one uses TryParse, so an out-of-range bit number
                // returns null instead of throwing.
                if (!int.TryParse(match.Groups[3].Value, out bitToToggle)) return null;

                return new EventActionToggleValue()
                {
                    Target = new MCSourceToTABLE()
                    {
                        Index = int.Parse(match.Groups[1].Value),
                        BitNumber = bitToToggle,
                    }
                };
            }

            match = s_special_OP_Bit_Parser.Match(s, start, count);
            if (match.Success)
            {
                MCSourceToIN_OUT source = new MCSourceToIN_OUT();
                source.IOType = MCSourceToIN_OUT.DigitalIOType.OUT;
                source.Index = int.Parse(match.Groups[1].Value);
                source.IsRange = false;
                source.BitNumber = int.Parse(match.Groups[3].Value);

                return new EventActionToggleValue() { Target = source };
            }

            if ((match = s_special_DV_Bit_Parser.Match(s, start, count)).Success)
            {
                string name = match.Groups["name"].Value;
                int index = int.Parse(match.Groups["index"].Value);
                int bitToToggle = int.Parse(match.Groups["bit_to_toggle"].Value);

                MCSourceToDV_XXX source = new MCSourceToDV_XXX()
                {
                    Name = name,
                    Index = index,
                    BitNumber = bitToToggle,
                };
                return new EventActionToggleValue() { Target = source };
            }


            if ((match = s_special_AOUT_Bit_Parser.Match(s, start, count)).Success)
            {
                int index = int.Parse(match.Groups["index"].Value);
                int bitToToggle = int.Parse(match.Groups["bit_to_toggle"].Value);

                MCSourceToAIN source = new MCSourceToAIN()
                {
                    IOType = MCSourceToAIN.AnalogIOType.OUT,
                    Index = index,
                    BitNumber = bitToToggle,
                };
                return new EventActionToggleValue() { Target = source };
            }

            return null;
        }
        #endregion

        #region TGDString
        public override string TGDString
        {
            // Mirrors CreateFromTGDAction. When there is no target, ExpressionString is null and
            // the concatenation treats it as empty, giving "Exec;" plus the comment suffix.
            get { return "Exec;" + ExpressionString + CommentSuffix; }
        }
        #endregion

        #region UIString
        public override string UIString
        {
            get
            {
                if (_target != null)
                {
                    return string.Format(Localizable.StrToggle0, _target.UIStringWrite);
                }
                return string.Empty;
            }
        }
        #endregion

        #region ExpressionString
        public override string ExpressionString
        {
            get
            {
                // Delegates to the source, which chooses the whole-value or bit form from its own
                // state.
                if (_target == null) return null;

                return _target.ToToggleExpression();
            }
        }
        #endregion

        #region ValidationErrors
        public override System.Collections.Generic.IEnumerable<string> PrivateValidationErrors
        {
            get
            {
                // The base class errors come first and the target's errors after them.
                foreach (var err in base.PrivateValidationErrors) yield return err;
                if (_target != null)
                {
                    foreach (var err in _target.ValidationErrors()) yield return err;
                }
            }
        }
        #endregion

        #region MCSourceRefs
        public override System.Collections.Generic.IEnumerable<MCSourceBase> MCSourceRefs
        {
            get
            {
                // Always yields exactly one element, the current Target, even when it is null.
                yield return Target;
            }
        }
        #endregion

        #region Target

        MCSourceBase _target;
        public MCSourceBase Target
        {
            get { return _target; }
            // Reassigning the same reference does nothing. Otherwise the handlers are moved from
            // the old source to the new one, so only the current target raises this action's
            // validation events.
            set
            {
                if (_target != value)
                {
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

                    this.NotifyPropertyChanged("Target");
                    this.FireValidationEvent();
                }
            }
        }

        private void OnTargetValidationEvent(object sender, EventArgs e)
        {
            this.FireValidationEvent();
        }

        /// <summary>
        /// Stays false while OnTargetValidated runs ValidateAgainst. ValidateNodeData checks it to
        /// avoid validating the target again from inside the target's own Validated event.
        /// </summary>
        bool _isNotInOnTargetValidated = true;
        private void OnTargetValidated(object sender, ValidatedEventArgs e)
        {
            // Workaround to  DV array index special : index is an exec part
            if (this._isNotInOnTargetValidated)
            {
                try
                {
                    this._isNotInOnTargetValidated = false;
                    // Discarty error returned and event thrown it's not the appropiate strategy. See ValidateNodeData for that.
                    ValidateAgainst(e.Validator, e.ContextControlName, null);
                }
                finally
                {
                    this._isNotInOnTargetValidated = true;
                }
            }
        }
        #endregion

        #region ValidateNodeData
        /// <summary>
        /// Returns false when there is no target (after adding a no-target error) or when the
        /// target reports invalid. During the reentrant call from OnTargetValidated, the target is
        /// not validated again, and its existing IsValid is read instead.
        /// </summary>
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            if (_target != null)
            {
                if (_isNotInOnTargetValidated)
                {
                    _target.ValidateAgainst(validator, contextControlName, location);
                }
            }
            else
            {
                AddError(Localizable.StrNoTarget);
            }
            return _target != null && _target.IsValid;
        }
        #endregion

        #region Clone
        public override EventActionBase Clone()
        {
            EventActionToggleValue cloned = base.Clone() as EventActionToggleValue;
            if (_target != null)
            {
                MCSourceBase tclone = _target.Clone();
                // Removes any subscription of this instance's handlers from the copied source. The
                // setter below then attaches the clone's own handlers, so the copied source
                // reports only to the clone.
                tclone.Validated -= OnTargetValidated;
                tclone.ValidationEvent -= OnTargetValidationEvent;

                cloned.Target = tclone;
            }
            return cloned;
        }
        #endregion

        #region ApplyControlNameChange
        /// <summary>
        /// Forwards the rename only when the target implements INameChangeDependant; otherwise it
        /// returns false, meaning nothing changed.
        /// </summary>
        public virtual bool ApplyControlNameChange(string oldName, string newName)
        {
            bool result = false;
            INameChangeDependant nameChangeDependant = this.Target as INameChangeDependant;
            if (nameChangeDependant != null)
            {
                result |= nameChangeDependant.ApplyControlNameChange(oldName, newName);
            }
            return result;
        }
        #endregion
    }
}
