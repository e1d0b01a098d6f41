/*
 * Models an action that opens an on-screen keypad of a given input type for a target control. Text
 * in either the "OpenKeyPad;type;control" form or the "Exec;OpenKeyPad(...)" form is split into
 * argument spans and passed to CreateFromArgs. CreateFromArgs strips quotes or percent signs and
 * checks that any second argument names a control. ValidateNodeData checks the input type against
 * validator.MC and resolves the control name either directly or as a command expression. TGDString
 * picks old or new syntax from the control name's shape and the comment suffix, and renames reach
 * ControlName through ApplyControlNameChange.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Jalvador.BaseLib;
using Jalvador.TGDLib;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Represents an OpenKeyPad action
    /// Syntax
    ///     Exec;OpenKeyPad("input_type", Target control name)
    ///     OpenKeyPad;input_type;Target control name
    /// </summary>
    public class EventActionOpenKeyPad : EventActionBase, INameChangeDependant
    {
        #region Fields and Properties
        /// <summary>
        /// Local member of <c>ControlName</c> property
        /// </summary>
        private string _controlName;

        /// <summary>
        /// This and _hasValidInputType back result flags written by ValidateNodeData; their setters
        /// notify without raising a validation event.
        /// </summary>
        private bool _hasValidControlName;

        /// <summary>
        /// Local member of <c>InputType</c> property
        /// </summary>
        private string _inputType;

        private bool _hasValidInputType;

        /// <summary>
        /// Get/set the name of the targeted control.
        /// </summary>
        public string ControlName
        {
            get { return _controlName; }
            set
            {
                if (_controlName != value)
                {
                    _controlName = value;
                    NotifyPropertyChanged("ControlName");
                    FireValidationEvent();
                }
            }
        }
        public bool HasValidControlName
        {
            get { return _hasValidControlName; }
            set
            {
                if (_hasValidControlName != value)
                {
                    _hasValidControlName = value;
                    NotifyPropertyChanged("HasValidControlName");

                }
            }
        }

        private CommandValidationCache _commandValidationCache;

        /// <summary>
        /// Input type for this action.
        /// </summary>
        public string InputType
        {
            get { return _inputType; }
            set
            {
                if (_inputType != value)
                {
                    _inputType = value;
                    NotifyPropertyChanged("InputType");
                    FireValidationEvent();
                }
            }
        }
        public bool HasValidInputType
        {
            get { return _hasValidInputType; }
            set
            {
                if (_hasValidInputType != value)
                {
                    _hasValidInputType = value;
                    NotifyPropertyChanged("HasValidInputType");
                }
            }
        }
        #endregion

        #region Validation
        public override bool ValidateNodeData(IValidatorContext validator, String contextControlName, SearchPath location)
        {
            // Checked independently of the control name, so both an input-type error and a
            // control-name error can be reported in one pass.
            HasValidInputType = validator.MC.IsKeyPadInputTypeValid(InputType);

            if (!HasValidInputType)
                AddError(string.Format(Localizable.StrInvalidInputTypeX, string.IsNullOrEmpty(InputType) ? Localizable.Str_Unspecified_ : InputType));

            // Plain identifiers and page-and-control references name a control directly and are
            // looked up; any other text is validated as a command expression through the cache.
            if (Utilities.IsIdentifier(_controlName) || Parser.IsPageAndCtrlRef(_controlName))
            {
                HasValidControlName = validator.HasControl(_controlName, _error);
            }
            else
            {
                HasValidControlName = _commandValidationCache.ValidateCommand(validator, _controlName, contextControlName, true, _error);
            }

            return HasValidInputType && HasValidControlName;
        }
        #endregion

        #region NodeMapRecord Implementation

        public static EventActionBase CreateFromTGDAction(string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                const string openKeyPadCmd = "OpenKeyPad;";
                const string execCmd = "exec;";

                // The "OpenKeyPad;" prefix is tested before "exec;", and both comparisons ignore
                // case; null, empty or other text returns null.
                if (s.StartsWith(openKeyPadCmd, StringComparison.InvariantCultureIgnoreCase))
                {
                    # region Parsing Part
                    // Arguments are split on ';' from just after the prefix to the end of the
                    // string.
                    List<RefSpan> args = Utilities.GetArgs(s, openKeyPadCmd.Length, -1, ';');
                    return CreateFromArgs(s, args);
                    #endregion
                }
                else if (s.StartsWith(execCmd, StringComparison.InvariantCultureIgnoreCase))
                {
                    return TryCreateFromExpressionWithComment(s, execCmd.Length, CreateFromTGDExpression);
                }
            }
            return null;
        }

        public static EventActionBase CreateFromTGDExpression(string s, int start, int count)
        {
            # region Parsing Part
            List<RefSpan> args;
            // A negative index means no OpenKeyPad call was found in the slice.
            int oldIndex = Utilities.DetectScriptFunction(s, start, count, "OpenKeyPad", out args);
            if (oldIndex < 0)
                return null;
            # endregion

            return CreateFromArgs(s, args);
        }

        private static EventActionBase CreateFromArgs(string s, List<RefSpan> args)
        {
            // The input type argument is required; the control name is optional and stays null
            // when only one argument is given.
            if (args == null || args.Count < 1) return null;

            #region Validation Part
            string inputType1 = null;
            {
                RefSpan span = args[0];

                // Widening both margins by one makes InnerSubstring drop the surrounding quotes,
                // so "X" becomes X.
                if (Utilities.IsQuotedStr(s, span.InnerStart, span.InnerLength))
                {
                    ++(span.marginStart);
                    ++(span.marginEnd);
                }
                inputType1 = span.InnerSubstring(s);
            }

            #region Deprecated
            string controlName = null;
            {
                if (args.Count > 1)
                {
                    RefSpan span = args[1];

                    // Quotes and %...% delimiters are removed the same way, so "Box1", %Box1% and
                    // Box1 all leave the span covering Box1.
                    if (Utilities.IsQuotedStr(s, span.InnerStart, span.InnerLength))
                    {
                        span.marginStart += 1;
                        span.marginEnd += 1;
                    }
                    else if (s[span.InnerStart] == '%' && s[span.InnerEnd - 1] == '%')
                    {
                        span.marginStart += 1;
                        span.marginEnd += 1;
                    }

                    Utilities.UIRefKind refKind = Utilities.IdentifyUIReferenceKind(s, span, false);

                    // An empty name, or one that is neither a control nor a page-and-control
                    // reference, rejects the whole action.
                    if (span.InnerLength <= 0 || (refKind != Utilities.UIRefKind.Control && refKind != Utilities.UIRefKind.PageAndControl))
                        return null;

                    controlName = span.InnerSubstring(s);
                }
            }
            #endregion
            #endregion

            return new EventActionOpenKeyPad()
            {
                InputType = inputType1,
                ControlName = controlName
            };
        }

        public static EventActionBase CreateFromExpression(string s, int start, int count)
        {
            return CreateFromTGDExpression(s, start, count);
        }
        public override string TGDString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // The format arguments are input type, control name and comment suffix; the old
                // syntax uses only the first two.
                sb.AppendFormat(sourceFormat, InputType, ControlName, CommentSuffix);
                return sb.ToString();
            }
        }

        private string sourceFormat
        {
            get
            {
                string res;

                // The semicolon syntax is used only for a plain identifier with no comment, since
                // its format has no slot for a suffix; type T and control Edit1 give
                // "OpenKeyPad;T;Edit1". Otherwise identifiers get a ':' prefix inside quotes,
                // page-and-control references are quoted as they are, and anything else is written
                // raw as an expression.
                if (Utilities.IsIdentifier(_controlName) && NoCommentSuffix)
                {
                    #region Old Syntax
                    res = "OpenKeyPad;{0};{1}";
                    #endregion
                }
                else
                {
                    #region New Syntax
                    if (Utilities.IsIdentifier(_controlName))
                    {
                        res = "Exec;OpenKeyPad(\"{0}\",\":{1}\"){2}";
                    }
                    else if (Parser.IsPageAndCtrlRef(_controlName))
                    {
                        res = "Exec;OpenKeyPad(\"{0}\",\"{1}\"){2}";
                    }
                    else
                    {
                        res = "Exec;OpenKeyPad(\"{0}\",{1}){2}";
                    }
                    #endregion
                }

                return res;
            }
        }
        public override string UIString
        {
            get
            {
                return string.Format(Localizable.StrOpen_0_KeypadFor_1_, InputType, _controlName);
            }
        }
        public override string ExpressionString
        {
            get
            {
                string res;

                // Unlike TGDString, references here are wrapped in %...% rather than quotes;
                // identifiers still get the ':' prefix, so Edit1 becomes %:Edit1%.
                if (Utilities.IsIdentifier(_controlName))
                {
                    res = "OpenKeyPad(\"{0}\",%:{1}%)";
                }
                else if (Parser.IsPageAndCtrlRef(_controlName))
                {
                    res = "OpenKeyPad(\"{0}\",%{1}%)";
                }
                else
                {
                    res = "OpenKeyPad(\"{0}\",{1})";
                }

                return string.Format(res, InputType, _controlName);
            }
        }
        public override IEnumerable<MCSourceBase> MCSourceRefs
        {
            // The control name is not exposed as an MCSourceBase reference, so none are yielded.
            get { return Enumerable.Empty<MCSourceBase>(); }
        }
        #endregion

        public static void PatchAction(object owner, EventActionBase action)
        {
            // Applies only to keypad actions owned by a TextBoxBase, pointing them at that text
            // box by name; any other owner or action is left unchanged.
            EventActionOpenKeyPad o = action as EventActionOpenKeyPad;
            if (o != null)
            {
                TextBoxBase tb = owner as TextBoxBase;
                if (tb != null)
                    o.ControlName = tb.Name;
            }
        }

        #region INameChangeDependant Members

        public virtual bool ApplyControlNameChange(string oldName, string newName)
        {
            bool res = false;
            // Null or empty names are skipped; on a replacement the setter raises a validation
            // event and true is returned.
            if (!string.IsNullOrEmpty(ControlName))
            {
                string s;
                if (Utilities.ReplaceControlName(ControlName, oldName, newName, out s))
                {
                    ControlName = s;
                    res = true;
                }
            }
            return res;
        }

        #endregion
    }
}
