/*
 * Models a single control-flow statement of an event action script and converts it between text
 * and an editable object. The statement can be IF, ELSEIF, ELSE, ENDIF, WHILE, WEND, REPEAT,
 * UNTIL, SELECT_CASE, CASE, CASE ELSE, END_CASE, FOR, NEXT, EXIT_LOOP or RETURN. For parsing,
 * CreateFromTGDAction strips an "Exec;" or "Statement;" prefix and hands the rest to
 * CreateFromExpression. That method matches the range against one compiled regex and cuts the
 * operands out of the matched group, using MatchSubString to find THEN and to reject stray colons.
 * For output, ExpressionString rebuilds parseable text, TGDString puts "Exec;" in front, and
 * UIString renders the same shape with a localized placeholder for empty operands. Each operand
 * setter raises change notifications and the validation event, and ValidateNodeData later
 * recomputes the HasValid flags.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Group = System.Text.RegularExpressions.Group;
using GroupCollection = System.Text.RegularExpressions.GroupCollection;
using Jalvador.TGDLib;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Keeps the statement kind in _type and up to five text operands. Which operands matter
    /// depends on the kind: IF uses the condition and the THEN action, FOR uses the condition as
    /// its loop variable plus start, end and an optional step, and NEXT uses the condition as an
    /// optional loop variable.
    /// </summary>
    public class EventActionStatement : EventActionBase, INameChangeDependant
    {
        /// <summary>
        /// One alternative per keyword, each with its own named group, tested in order by
        /// CreateFromExpression. The \G at the front and \s*$ at the back mean a match must cover
        /// the whole searched range, apart from surrounding whitespace. IgnoreCase lets "if a then
        /// b" parse like "IF a THEN b". FOR and NEXT both capture a group named gVar, which is safe
        /// because only one alternative matches at a time.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_exprParser = new System.Text.RegularExpressions.Regex(
              @"\G\s*(?:(?<gIF>IF\b\s*.*?\s*\bTHEN\b\s*(.*)?)|(?<gELSEIF>ELSEIF\b\s*.*?\s*\bTHEN)|(?<gELSE>ELSE)|(?<gENDIF>ENDIF)|(?<gWHILE>WHILE\b\s*.*)|(?<gWEND>WEND)|(?<gREPEAT>REPEAT)|(?<gUNTIL>UNTIL\b\s*.*)|(?<gSELECT_CASE>SELECT_CASE\b\s*.*)|(?<gCASE>CASE\b(?:\s+(?:(?<gELSE2>ELSE)|.*?))?)|(?<gEND_CASE>END_CASE)|(?<gFOR>FOR\s+(?<gVar>.*?)\s*=\s*(?<gStartEx>.*?)\s*\bTO\b\s*(?<gEndEx>.*?)(?<gSTEP>\s*\bSTEP\b\s*(?<gStepEx>.*?))?)|(?<gNEXT>NEXT(\s+(?<gVar>.+))?)|(?<gEXIT_LOOP>EXIT_LOOP)|(?<gRETURN>RETURN))\s*$",
              System.Text.RegularExpressions.RegexOptions.Compiled |
              System.Text.RegularExpressions.RegexOptions.CultureInvariant |
              System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>
        /// Kinds outside the open range between None and Last are treated as invalid by HasType and
        /// ValidateNodeData.
        /// </summary>
        private StatementType    _type;
        /// <summary>
        /// Also holds the loop variable for FOR and the optional variable after NEXT, so
        /// ApplyControlNameChange and validation treat it as the same slot for those kinds.
        /// </summary>
        private string           _conditionExpression;
        private bool             _hasValidConditionalExpression;
        private string           _thenAction;
        private bool             _hasValidThenAction = true;
        private string           _startExpression;
        private bool             _hasValidStartExpression = true;
        private string           _endExpression;
        private bool             _hasValidEndExpression = true;
        /// <summary>
        /// Null when a parsed FOR had no STEP clause; whitespace here makes ExpressionString and
        /// UIString drop the STEP part.
        /// </summary>
        private string           _stepExpression;
        private bool             _hasValidStepExpression = true;

        /// <summary>
        /// The expression cache is used only for the condition. The THEN-action cache also
        /// validates FOR start, end and step.
        /// </summary>
        private CommandValidationCache _commandValidationCacheExpresion;
        private CommandValidationCache _commandValidationCacheThenAction;

        public StatementType Type
        {
            get { return _type; }
            set
            {
                // The equality guard stops a repeated assignment of the same kind from raising
                // notifications or requesting another validation.
                if (_type != value)
                {
                    _type = value;
                    NotifyPropertyChanged();
                    // HasType and NeedsConditionExpression are computed from _type, so they are
                    // announced by name whenever the kind changes.
                    NotifyPropertyChanged("HasType");
                    NotifyPropertyChanged("NeedsConditionExpression");
                    FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// true, if this property has a valid value as defined in <see cref="StatementType"/>
        /// </summary>
        public bool HasType
        {
            // Both sentinel values fail this test, so an out-of-range kind cast from an integer
            // also reports false.
            get { return _type > StatementType.None && _type < StatementType.Last; }
        }

        /// <summary>
        /// The condition expression (if applicable).
        /// </summary>
        public string ConditionExpression
        {
            get { return _conditionExpression; }
            set
            {
                if (_conditionExpression != value)
                {
                    _conditionExpression = value;
                    NotifyPropertyChanged();
                    // Only requests validation; HasValidConditionalExpression keeps its old value
                    // until ValidateNodeData runs.
                    FireValidationEvent();
                }
            }
        }
        
        /// <summary>
        /// True, iff this property's conditional expression can be successfully parsed by the MinoLin language
        /// definition AND is not empty (if it should not be empty). Validation needs to be done first. The
        /// value is <c>false</c> by default!
        /// </summary>
        public bool HasValidConditionalExpression
        {
            get { return _hasValidConditionalExpression; }
            set
            {
                // Written by ValidateNodeData; it raises only a change notification and never the
                // validation event, so storing a result does not request another validation.
                if (_hasValidConditionalExpression != value)
                {
                    _hasValidConditionalExpression = value;
                    NotifyPropertyChanged("HasValidConditionalExpression");
                }
            }
        }
        
        /// <summary>
        /// true, if <see cref="Type"/> needs an additional <see cref="ConditionExpression"/> is need (e.g. false for '<c>ELSE</c>' and '<c>EXIT_LOOP</c>')
        /// </summary>
        public bool NeedsConditionExpression
        {
            get
            {
                // CASE needs a value but CASE_ELSE does not; NEXT is left out because its variable
                // is optional.
                return _type == StatementType.IF      || _type == StatementType.ELSEIF ||
                       _type == StatementType.WHILE   || _type == StatementType.UNTIL  ||
                       _type == StatementType.SELECT_CASE || _type == StatementType.CASE ||
                       _type == StatementType.FOR;
            }
        }

        /// <summary>
        /// The THEN action (if applicable).
        /// </summary>
        public string ThenAction
        {
            get { return _thenAction; }
            set
            {
                if (_thenAction != value)
                {
                    _thenAction = value;
                    NotifyPropertyChanged();
                    FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// True, iff this property's THEN action (<see cref="ThenAction"/>) can be successfully parsed by the Performance Designers command validator
        /// definition AND is not empty (if it should not be empty). Validation needs to be done first. The
        /// value is <c>true</c> by default!
        /// </summary>
        public bool HasValidThenAction
        {
            get { return _hasValidThenAction; }
            set
            {
                if (_hasValidThenAction != value)
                {
                    _hasValidThenAction = value;
                    NotifyPropertyChanged("HasValidThenAction");
                }
            }
        }
        
        /// <summary>
        /// This property is only needed for the <see cref="StatementType.FOR"/> type.
        /// It defines the start expression of the FOR loop.
        /// </summary>
        public string StartExpression
        {
            get { return _startExpression; }
            set
            {
                if (_startExpression != value)
                {
                    _startExpression = value;
                    NotifyPropertyChanged();
                    FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// True, iff this property's start expression (<see cref="StartExpression"/>) can be successfully parsed by the Performance Designers command validator
        /// definition AND is not empty (if it should not be empty). Validation needs to be done first. The
        /// value is <c>true</c> by default!
        /// </summary>
        public bool HasValidStartExpression
        {
            get { return _hasValidStartExpression; }
            set
            {
                if (_hasValidStartExpression != value)
                {
                    _hasValidStartExpression = value;
                    NotifyPropertyChanged("HasValidStartExpression");
                }
            }
        }
        
        /// <summary>
        /// This property is only needed for the <see cref="StatementType.FOR"/> type.
        /// It defines the end expression of the FOR loop.
        /// </summary>
        public string EndExpression
        {
            get { return _endExpression; }
            set
            {
                if (_endExpression != value)
                {
                    _endExpression = value;
                    NotifyPropertyChanged();
                    FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// True, iff this property's end expression (<see cref="EndExpression"/>) can be successfully parsed by the Performance Designers command validator
        /// definition AND is not empty (if it should not be empty). Validation needs to be done first. The
        /// value is <c>true</c> by default!
        /// </summary>
        public bool HasValidEndExpression
        {
            get { return _hasValidEndExpression; }
            set
            {
                if (_hasValidEndExpression != value)
                {
                    _hasValidEndExpression = value;
                    NotifyPropertyChanged("HasValidEndExpression");
                }
            }
        }
        
        /// <summary>
        /// This property is only needed for the <see cref="StatementType.FOR"/> type.
        /// It defines the step expression of the FOR loop.
        /// </summary>
        public string StepExpression
        {
            get { return _stepExpression; }
            set
            {
                if (_stepExpression != value)
                {
                    _stepExpression = value;
                    NotifyPropertyChanged();
                    FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// True, iff this property's step expression (<see cref="StepExpression"/>) can be successfully parsed by the Performance Designers command validator
        /// definition AND is not empty (if it should not be empty). Validation needs to be done first. The
        /// value is <c>true</c> by default!
        /// </summary>
        public bool HasValidStepExpression
        {
            get { return _hasValidStepExpression; }
            set
            {
                if (_hasValidStepExpression != value)
                {
                    _hasValidStepExpression = value;
                    NotifyPropertyChanged("HasValidStepExpression");
                }
            }
        }

        /// <summary>
        /// The "Exec;" prefix is one that CreateFromTGDAction accepts, so this text can be parsed
        /// back into an equivalent statement.
        /// </summary>
        public override string TGDString { get { return "Exec;" + ExpressionString + CommentSuffix; } }
        public override string UIString
        {
            get 
            { 
                // Empty operands show the localized placeholder instead of disappearing. The STEP
                // operand is the exception: it is printed as stored, because a whitespace step has
                // already switched to the format without STEP.
                switch (_type)
                {
                    // A whitespace-only THEN action counts as absent here, so the display reads
                    // "IF a THEN" with nothing after it.
                    case StatementType.IF:          if (string.IsNullOrWhiteSpace(_thenAction))
                                                    {
                                                        return string.Format("IF {0} THEN", string.IsNullOrEmpty(_conditionExpression) ? Properties.Localizable.Str_Unspecified_ : _conditionExpression);
                                                    }
                                                    else
                                                    {
                                                        return string.Format("IF {0} THEN {1}", string.IsNullOrEmpty(_conditionExpression) ? Properties.Localizable.Str_Unspecified_ : _conditionExpression, _thenAction);
                                                    }
                    case StatementType.ELSEIF:      return string.Format("ELSEIF {0} THEN", string.IsNullOrEmpty(_conditionExpression) ? Properties.Localizable.Str_Unspecified_ : _conditionExpression);
                    case StatementType.ELSE:        return "ELSE";
                    case StatementType.ENDIF:       return "ENDIF";
                    case StatementType.WHILE:       return string.Format("WHILE {0}", string.IsNullOrEmpty(_conditionExpression) ? Properties.Localizable.Str_Unspecified_ : _conditionExpression);
                    case StatementType.WEND:        return "WEND";
                    case StatementType.REPEAT:      return "REPEAT";
                    case StatementType.UNTIL:       return string.Format("UNTIL {0}", string.IsNullOrEmpty(_conditionExpression) ? Properties.Localizable.Str_Unspecified_ : _conditionExpression);
                    case StatementType.SELECT_CASE: return string.Format("SELECT_CASE {0}", string.IsNullOrEmpty(_conditionExpression) ? Properties.Localizable.Str_Unspecified_ : _conditionExpression);
                    case StatementType.CASE:        return string.Format("CASE {0}", string.IsNullOrEmpty(_conditionExpression) ? Properties.Localizable.Str_Unspecified_ : _conditionExpression);
                    case StatementType.CASE_ELSE:   return "CASE ELSE";
                    case StatementType.END_CASE:    return "END_CASE";
                    // The step decides which format string is used; with no step, string.Format
                    // simply ignores the extra fourth argument. Example: condition i, start 1, end
                    // 10 and a null step give "FOR i = 1 TO 10".
                    case StatementType.FOR:         return string.Format(string.IsNullOrWhiteSpace(_stepExpression) ? "FOR {0} = {1} TO {2}" : "FOR {0} = {1} TO {2} STEP {3}"
                                                                        , string.IsNullOrEmpty(_conditionExpression) ? Properties.Localizable.Str_Unspecified_ : _conditionExpression
                                                                        , string.IsNullOrEmpty(_startExpression)     ? Properties.Localizable.Str_Unspecified_ : _startExpression
                                                                        , string.IsNullOrEmpty(_endExpression)       ? Properties.Localizable.Str_Unspecified_ : _endExpression
                                                                        , _stepExpression);
                    case StatementType.NEXT:        return !string.IsNullOrEmpty(_conditionExpression) ? string.Format("NEXT {0}", _conditionExpression) : "NEXT";
                    case StatementType.EXIT_LOOP:   return "EXIT_LOOP";
                    case StatementType.RETURN:      return "RETURN";
                    // Invalid kinds show only the placeholder, while ExpressionString returns null
                    // for them.
                    default:                        return Properties.Localizable.Str_Unspecified_;
                }
            }
        }

        public override string ExpressionString
        {
            get 
            { 
                // Same shapes as UIString, but empty operands become empty strings so the text
                // stays parseable. For example, a WHILE with no condition gives "WHILE ", which
                // parses back to a WHILE with an empty condition.
                switch (_type)
                {
                    // Here only null drops the THEN part. An empty string still takes the "IF {0}
                    // THEN {1}" format, which leaves a trailing space.
                    case StatementType.IF:          if (_thenAction == null)
                                                    {
                                                        return string.Format("IF {0} THEN", string.IsNullOrEmpty(_conditionExpression) ? string.Empty : _conditionExpression);
                                                    }
                                                    else
                                                    {
                                                        return string.Format("IF {0} THEN {1}", string.IsNullOrEmpty(_conditionExpression) ? string.Empty : _conditionExpression, _thenAction);
                                                    }
                    case StatementType.ELSEIF:      return string.Format("ELSEIF {0} THEN", string.IsNullOrEmpty(_conditionExpression) ? string.Empty : _conditionExpression);
                    case StatementType.ELSE:        return "ELSE";
                    case StatementType.ENDIF:       return "ENDIF";
                    case StatementType.WHILE:       return string.Format("WHILE {0}", string.IsNullOrEmpty(_conditionExpression) ? string.Empty : _conditionExpression);
                    case StatementType.WEND:        return "WEND";
                    case StatementType.REPEAT:      return "REPEAT";
                    case StatementType.UNTIL:       return string.Format("UNTIL {0}", string.IsNullOrEmpty(_conditionExpression) ? string.Empty : _conditionExpression);
                    case StatementType.SELECT_CASE: return string.Format("SELECT_CASE {0}", string.IsNullOrEmpty(_conditionExpression) ? string.Empty : _conditionExpression);
                    case StatementType.CASE:        return string.Format("CASE {0}", string.IsNullOrEmpty(_conditionExpression) ? string.Empty : _conditionExpression);
                    case StatementType.CASE_ELSE:   return "CASE ELSE";
                    case StatementType.END_CASE:    return "END_CASE";
                    case StatementType.FOR:         return string.Format(string.IsNullOrWhiteSpace(_stepExpression) ? "FOR {0} = {1} TO {2}" : "FOR {0} = {1} TO {2} STEP {3}"
                                                                        , string.IsNullOrEmpty(_conditionExpression) ? string.Empty : _conditionExpression
                                                                        , string.IsNullOrEmpty(_startExpression)     ? string.Empty : _startExpression
                                                                        , string.IsNullOrEmpty(_endExpression)       ? string.Empty : _endExpression
                                                                        , _stepExpression);
                    case StatementType.NEXT:        return !string.IsNullOrEmpty(_conditionExpression) ? string.Format("NEXT {0}", _conditionExpression) : "NEXT";
                    case StatementType.EXIT_LOOP:   return "EXIT_LOOP";
                    case StatementType.RETURN:      return "RETURN";
                    // A null here turns TGDString into just "Exec;" followed by the comment
                    // suffix, because string concatenation treats null as empty.
                    default:                        return null;
                }
            }
        }

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            // Errors from the previous run are dropped first. If the kind is invalid, the method
            // returns early and the HasValid flags keep whatever values they had before.
            _error.Clear();

            bool bRes = true;

            if (_type <= StatementType.None || _type >= StatementType.Last)
            {
                AddError(String.Format(Localizable.StrInvalidStatementType_0_, _type));
                bRes = false;
            }
            else
            {
                // An empty condition is an error only for kinds in NeedsConditionExpression. For
                // ELSE or NEXT, for example, it counts as valid.
                if (String.IsNullOrWhiteSpace(_conditionExpression))
                {
                    if (NeedsConditionExpression)
                    {
                        HasValidConditionalExpression = false;
                        AddError(Localizable.StrNoConditionExpression);
                    }
                    else
                    {
                        HasValidConditionalExpression = true;
                    }
                }
                else
                {
                    // A non-empty condition goes through the validator even for kinds that do not
                    // need one, such as the NEXT variable. The cache call adds its own messages to
                    // _error.
                    HasValidConditionalExpression = _commandValidationCacheExpresion.ValidateCommand(validator, _conditionExpression, contextControlName, true, _error);
                }

                if (_type == StatementType.IF)
                {
                    // "EXIT_LOOP" in any letter case is accepted as a THEN action without calling
                    // the command validator, so "IF x THEN exit_loop" leaves HasValidThenAction
                    // true.
                    if (!String.IsNullOrWhiteSpace(_thenAction) && !String.Equals(_thenAction, "EXIT_LOOP", StringComparison.OrdinalIgnoreCase))
                    {
                        HasValidThenAction = _commandValidationCacheThenAction.ValidateCommand(validator, _thenAction, contextControlName, false, _error);
                    }
                    else
                    {
                        HasValidThenAction = true;
                    }
                }
                else
                {
                    // Resetting the flag for other kinds clears a false left over from when this
                    // statement had another kind; otherwise the final AND would keep failing.
                    HasValidThenAction = true;
                }

                // FOR requires both start and end, and each missing one adds its own error. The
                // step is optional, so an empty step counts as valid.
                if (_type == StatementType.FOR)
                {
                    if (String.IsNullOrWhiteSpace(_startExpression))
                    {
                        HasValidStartExpression = false;
                        AddError(Localizable.StrFORStatementHasNoStartValueExpression);
                    }
                    else
                    {
                        HasValidStartExpression = _commandValidationCacheThenAction.ValidateCommand(validator, _startExpression, contextControlName, true, _error);
                    }
                    
                    if (String.IsNullOrWhiteSpace(_endExpression))
                    {
                        HasValidEndExpression = false;
                        AddError(Localizable.StrFORStatementHasNoEndValueExpression);
                    }
                    else
                    {
                        HasValidEndExpression = _commandValidationCacheThenAction.ValidateCommand(validator, _endExpression, contextControlName, true, _error);
                    }
                    
                    if (String.IsNullOrWhiteSpace(_stepExpression))
                    {
                        HasValidStepExpression = true;
                    }
                    else
                    {
                        HasValidStepExpression = _commandValidationCacheThenAction.ValidateCommand(validator, _stepExpression, contextControlName, true, _error);
                    }
                }
                else
                {
                    // The same reset as for the THEN action, so start, end or step flags from an
                    // earlier FOR do not block other kinds.
                    HasValidStartExpression = true;
                    HasValidEndExpression   = true;
                    HasValidStepExpression  = true;
                }

                // The result is the AND of all five flags, and the messages collected in _error
                // say which part failed.
                bRes = (HasValidConditionalExpression && HasValidThenAction && HasValidStartExpression && HasValidEndExpression && HasValidStepExpression);
            }

            return bRes;
        }

        /// <summary>
        /// Parse the given string to extract the expression string from it.
        /// </summary>
        public static EventActionBase CreateFromTGDAction(string s)
        {
            // Null, empty or unprefixed input returns null. The prefix test ignores case, and the
            // prefix length tells the helper where the expression begins.
            if (!string.IsNullOrEmpty(s))
            {
                if (s.StartsWith("Exec;", StringComparison.OrdinalIgnoreCase))
                {
                    return EventActionBase.TryCreateFromExpressionWithComment(s, "Exec;".Length, CreateFromExpression);
                }
                else if (s.StartsWith("Statement;", StringComparison.OrdinalIgnoreCase))
                {
                    return EventActionBase.TryCreateFromExpressionWithComment(s, "Statement;".Length, CreateFromExpression);
                }
            }
            return null;
        }

        /// Matches the substring at: str, startIndex - (startIndex+length)  (<0 = toEnd) for a match of quoted-expressions (e.g. "").
        /// Only "legal" matches are detected, that means within a quoted expression (e.g. within ""), there can be NO other match (yet).
        /// If there is a match, then the index is not a negative value but the the index of the substring searched for.
        public static int MatchSubString(string str, string match, int start, int length)
        {
            // allow case insensitive match on script commands (e.g. set block = 10 to block = 15) which require a matching case of one subexpression to another
            // it is NOT case-insenstive in matching the quotations ("")

            // There MUST be an even count of quotes (") in the searched range
            // There MUST be an even count of percent signs (%) in the searched range
            // There MUST be an equal amount of opended "{" markers to closing "}" markers

            int  z = start;
            // A negative length searches to the end of the string; otherwise the window runs from
            // start up to, but not including, start + length.
            int  end = length < 0 ? str.Length : start + length;
            while (z < end)
            {
                // Each pass finds the next candidate with a case-insensitive search. It then
                // recounts quotes, percent signs and braces from start, not from the previous
                // candidate, up to that position.
                z = str.IndexOf(match, z, end - z, System.StringComparison.OrdinalIgnoreCase);
                if (z < 0)
                {
                    return -1;   // no legal quotes, no match!
                }

                // We have a match, do we also match the rules?
                int     quotes = 0, percents = 0,

                        brkts = 0;  //  a {} array across multiple lines

                // Example: in a "x:y" : (a, space, quote, x, colon, y, quote, space, colon), the
                // colon at index 4 has one quote before it and is rejected; the colon at index 8
                // has two quotes before it and is returned.
                for (int i = start; i < z; i++)
                {
                    char curr = str[i];
                    if (curr == '\"')
                    {
                        ++quotes;       // count legal quotes (")
                    }
                    if ('%' == curr)
                    {
                        ++percents;     // count legal percent signs (e.g. "%DATA[0]" to "%DATA[1]")
                    } 
                    if ('{' == curr)
                    {
                        ++brkts;        // count opening brackets
                    }
                    if ('}' == curr)
                    {
                        --brkts;        // count closing brackets
                    }
                }

                // A candidate is accepted only when the quote and percent counts are both even and
                // the braces balance to zero. A closing brace that comes before its opening brace
                // drives the count negative, which also rejects the candidate.
                if (((quotes & 1) == 0) && ((percents & 1) == 0) && (0 == brkts))
                {
                    return z;   // found a legal quote that must match
                }

                // Moves one character past a rejected candidate so the next IndexOf finds a later
                // occurrence.
                ++z;
            }

            return -1;   // no match found for
        }

        public static EventActionBase CreateFromExpression(string s, int start, int count)
        {
            Match m;
            // The regex sees only the range from start of length count, and a failed match returns
            // null so other parsers can be tried.
            if (string.IsNullOrEmpty(s) || !(m = s_exprParser.Match(s, start, count)).Success)
            {
                return null;
            }

            // A colon that is not inside quotes, an odd percent span or braces rejects the whole
            // range, even when the regex matched.
            if (MatchSubString(s, ":", start, count) >= 0)
            {
                return null;
            }

            GroupCollection groups = m.Groups;

            Group gIF = groups["gIF"];
            if (gIF.Success)
            {
                // The search starts after the two letters of IF and stays inside the IF group, so
                // a THEN inside quotes is skipped.
                int thenIndex = MatchSubString(s, "THEN", gIF.Index + 2, gIF.Length - 2);
                if (thenIndex < 0)
                {
                    return null;
                }

                // Example with s = "IF a THEN b" at start 0: THEN is found at index 5, so the
                // condition is s.Substring(2, 3), which trims to "a".
                string condEx = s.Substring(gIF.Index + 2, thenIndex - gIF.Index - 2).Trim();

                string thenEx = null;
                // When THEN ends the string there is no THEN action and _thenAction stays null,
                // which makes ExpressionString print the statement without a trailing action.
                if (thenIndex + 4 < s.Length)
                {
                    // Continuing the example: thenIndex + 4 = 9, and the length is 0 + 11 - 5 - 4
                    // = 2, giving " b", which trims to "b".
                    thenEx = s.Substring(thenIndex + 4, start + count - thenIndex - 4).Trim();
                }

                return new EventActionStatement
                           {
                               _type = StatementType.IF,
                               _conditionExpression = condEx,
                               _thenAction = thenEx
                           };
            }

            Group gELSEIF = groups["gELSEIF"];
            if (gELSEIF.Success)
            {
                // "ELSEIF" + "THEN"
                int thenIndex = MatchSubString(s, "THEN", gELSEIF.Index + 6, gELSEIF.Length - 6);
                if (thenIndex < 0)
                {
                    return null;
                }

                // Six is the length of ELSEIF. For "ELSEIF x > 1 THEN", THEN is at index 13, so
                // Substring(6, 7) trims to "x > 1".
                string condEx = s.Substring(gELSEIF.Index + 6, thenIndex - gELSEIF.Index - 6).Trim();

                return new EventActionStatement
                           {
                               _type = StatementType.ELSEIF,
                               _conditionExpression = condEx
                           };
            }

            // Tested only after gELSEIF. "CASE ELSE" sets gELSE2 rather than this group, so it
            // never lands here.
            Group gELSE = groups["gELSE"];
            if (gELSE.Success)
            {
                return new EventActionStatement { _type = StatementType.ELSE };
            }

            Group gENDIF = groups["gENDIF"];
            if (gENDIF.Success)
            {
                return new EventActionStatement { _type = StatementType.ENDIF };
            }

            Group gWHILE = groups["gWHILE"];
            // Five skips the WHILE keyword. The pattern allows a bare "WHILE", in which case the
            // condition is an empty string and validation reports it missing.
            if (gWHILE.Success)
            {
                // "WHILE"
                string condEx = s.Substring(gWHILE.Index + 5, gWHILE.Length - 5).Trim();

                return new EventActionStatement
                           {
                               _type = StatementType.WHILE,
                               _conditionExpression = condEx
                           };
            }

            Group gWEND = groups["gWEND"];
            if (gWEND.Success)
            {
                return new EventActionStatement { _type = StatementType.WEND };
            }

            Group gREPEAT = groups["gREPEAT"];
            if (gREPEAT.Success)
            {
                return new EventActionStatement { _type = StatementType.REPEAT };
            }

            Group gUNTIL = groups["gUNTIL"];
            if (gUNTIL.Success)
            {
                // "UNTIL"
                string condEx = s.Substring(gUNTIL.Index + 5, gUNTIL.Length - 5).Trim();

                return new EventActionStatement
                       {
                           _type = StatementType.UNTIL,
                           _conditionExpression = condEx
                       };
            }

            Group gSELECT_CASE = groups["gSELECT_CASE"];
            // Eleven is the length of SELECT_CASE; the remainder, trimmed, is the selector
            // expression.
            if (gSELECT_CASE.Success)
            {
                // "SELECT_CASE"
                string condEx = s.Substring(gSELECT_CASE.Index + 11, gSELECT_CASE.Length - 11).Trim();

                return new EventActionStatement
                {
                    _type = StatementType.SELECT_CASE,
                    _conditionExpression = condEx
                };
            }

            Group gCASE = groups["gCASE"];
            // A bare "CASE" also matches and yields an empty condition, which ValidateNodeData
            // flags because CASE needs one.
            if (gCASE.Success)
            {
                // "CASE" [ "ELSE" ]
                if (groups["gELSE2"].Success)
                {
                    return new EventActionStatement { _type = StatementType.CASE_ELSE };
                }

                string condEx = s.Substring(gCASE.Index + 4, gCASE.Length - 4).Trim();

                return new EventActionStatement
                           {
                               _type = StatementType.CASE,
                               _conditionExpression = condEx
                           };
            }

            Group gEND_CASE = groups["gEND_CASE"];
            if (gEND_CASE.Success)
            {
                return new EventActionStatement { _type = StatementType.END_CASE };
            }

            Group gFOR = groups["gFOR"];
            // The lazy groups and the surrounding \s* already strip the spaces around each part.
            // For "FOR i = 1 TO 10 STEP 2" the captures are i, 1, 10 and 2; without the STEP
            // clause the step stays null.
            if (gFOR.Success)
            {
                return new EventActionStatement
                           {
                               _type                = StatementType.FOR,
                               _conditionExpression = groups["gVar"].Value,
                               _startExpression     = groups["gStartEx"].Value,
                               _endExpression       = groups["gEndEx"].Value,
                               _stepExpression      = groups["gSTEP"].Success ? groups["gStepEx"].Value : null
                           };
            }

            Group gNEXT = groups["gNEXT"];
            if (gNEXT.Success)
            {
                // Trim is needed because the greedy .+ in gVar also takes any trailing spaces
                // before the closing \s*$. A bare NEXT leaves the variable null.
                string condition = groups["gVar"].Success ? groups["gVar"].Value.Trim() : null;
                return new EventActionStatement
                       {
                           _type = StatementType.NEXT,
                           _conditionExpression = condition
                       };
            }
            
            if (groups["gEXIT_LOOP"].Success)
            {
                return new EventActionStatement { _type = StatementType.EXIT_LOOP };
            }

            if (groups["gRETURN"].Success)
            {
                return new EventActionStatement { _type = StatementType.RETURN };
            }
            return null;
        }

        public virtual bool ApplyControlNameChange(string oldName, string newName)
        {
            // Only the condition slot is rewritten, which covers IF, WHILE and CASE conditions and
            // the FOR or NEXT variable. The THEN action and the FOR start, end and step are left
            // unchanged.
            return TGDLib.Utilities.ApplyControlNameChange(ref _conditionExpression, oldName, newName);
        }
    }
}
