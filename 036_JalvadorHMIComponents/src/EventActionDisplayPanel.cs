/*
 * Represents a UI event action that opens a menu or message box panel, or closes a message box,
 * and converts it between an editable object and two text forms. CreateFromTGDAction and
 * CreateFromExpression match text against fixed regexes, and FromParsedString turns the match
 * groups into an instance holding control name, action, dock, alignment and offset. TGDString,
 * ExpressionString and UIString rebuild text from those fields, so a parsed action can be written
 * back out. Property setters raise change notifications and a validation event, and
 * ValidateNodeData later checks the control name against the validator's panels or as a command.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Group = System.Text.RegularExpressions.Group;
using System.Windows.Forms;
using Jalvador.HMIComponents.Properties;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using Jalvador.BaseLib;
using Jalvador.TGDLib;

using Localizable = Jalvador.HMIComponents.Properties.Localizable;

using SearchPath = Jalvador.TGDLib.SearchPath;

namespace Jalvador.HMIComponents
{
    public class EventActionDisplayPanel : EventActionBase, INameChangeDependant
    {
        private CommandValidationCache _commandValidationCache;

        /// <summary>
        /// Kinds of panel action. None is the unset state: ValidateNodeData rejects it, and all
        /// three text renderers return an empty string for it.
        /// </summary>
        public enum ActionType
        {
            None,
            ShowMenu,
            ShowMsgBox,
            CloseMsgBox,
        };

        private string _controlName;
        /// <summary>
        /// Result of the last ValidateNodeData run; nothing else in this class recomputes it.
        /// </summary>
        private bool _hasValidControlName;
        private ActionType _action;

        /// <summary>
        /// Mask of the vertical edges. A dock containing either edge takes a horizontal alignment.
        /// </summary>
        private const AnchorStyles VAnchor = AnchorStyles.Top | AnchorStyles.Bottom;

        /// <summary>
        /// Mask of the horizontal edges. A dock on these edges takes a vertical alignment.
        /// </summary>
        private const AnchorStyles HAnchor = AnchorStyles.Left | AnchorStyles.Right;

        private const AnchorStyles DefaultDock = AnchorStyles.Right;
        private const AnchorStyles DefaultHAlignment = AnchorStyles.Left;
        private const AnchorStyles DefaultVAlignment = AnchorStyles.Top;

        /// <summary>
        /// The defaults pair a right dock with a top alignment, which matches the rule that a side
        /// dock is aligned along the vertical axis.
        /// </summary>
        private AnchorStyles _dock = DefaultDock;
        private AnchorStyles _alignment = DefaultVAlignment;
        private Point _offset;        
        private bool _hasOffset;

        /// <summary>
        /// Matches word:word with optional percent signs around it and captures the part without
        /// them.
        /// </summary>
        private const string PanelRef = @"%?(\w*:\w*)%?";
        /// <summary>
        /// Lazily captures any text with surrounding whitespace trimmed off.
        /// </summary>
        private const string PanelRefOrExpr = @"\s*(.*?)\s*";

        /// <summary>
        /// An empty control name is valid only for CloseMsgBox. A plain identifier or a
        /// page-and-control reference must name a panel the validator knows. Any other text is
        /// checked as a command expression through the cache. The node passes only when an action
        /// is set and the name check succeeded.
        /// </summary>
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            string error = null;

            if (string.IsNullOrEmpty(ControlName))
            {
                if (Action == ActionType.CloseMsgBox)
                    HasValidControlName = true;
                else
                    HasValidControlName = false;
            }
            else if (Utilities.IsIdentifier(_controlName) || Parser.IsPageAndCtrlRef(_controlName))
            {
                HasValidControlName =  validator.HasPanel(_controlName, _error);
            }
            else
            {
                HasValidControlName = _commandValidationCache.ValidateCommand(validator, _controlName, contextControlName, true, _error);
            }

            return ((this.Action != ActionType.None) && HasValidControlName);
        }

        #region String properties shown on the screen

        /// <summary>
        /// Holds a bare name, a page-and-control reference or a full expression. The renderers
        /// decorate it through ControlNameToString. A change re-runs validation.
        /// </summary>
        public string ControlName
        {
            get
            {
                return _controlName;
            }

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

        #endregion

        #region Properties shown on the screen

        public bool HasValidControlName
        {
            get
            {
                return _hasValidControlName;
            }

            set
            {
                if (_hasValidControlName != value)
                {
                    _hasValidControlName = value;
                    NotifyPropertyChanged("HasValidControlName");
                }
            }
        }

        public ActionType Action
        {
            get
            {
                return _action;
            }

            set
            {
                if (_action != value)
                {
                    _action = value;
                    NotifyPropertyChanged("Action");
                    FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// When the dock changes, the current alignment is pushed back through the Alignment
        /// setter. That setter masks it to the axis that suits the new dock and falls back to that
        /// axis's default when nothing remains.
        /// </summary>
        public AnchorStyles Dock
        {
            get
            {
                return _dock;
            }

            set
            {
                if (_dock != value)
                {
                    _dock = value;
                    NotifyPropertyChanged("Dock");

                    if ((_dock & VAnchor) != 0)
                    {
                        // if a HAnchor wasn't set, set it now
                        AnchorStyles a = this.Alignment & HAnchor;
                        if (a == AnchorStyles.None)
                            this.Alignment = DefaultHAlignment;
                        this.Alignment = a;
                    }
                    else
                    {
                        // make sure there's a VAignment set                        
                        AnchorStyles a = this.Alignment & VAnchor;
                        if (a == AnchorStyles.None)
                            this.Alignment = DefaultVAlignment;
                        this.Alignment = a;
                    }

                    FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// Keeps only the bits on the axis across the dock. For example, with dock Top a value of
        /// Left|Top is stored as Left, and with dock Right a value of Left becomes None and then
        /// Top. Notifications fire only when the stored value actually changes.
        /// </summary>
        public AnchorStyles Alignment
        {
            get
            {
                return _alignment;
            }

            set
            {
                AnchorStyles alignment = value & ((_dock & VAnchor) != 0 ? HAnchor : VAnchor);
                if (alignment == AnchorStyles.None)
                    alignment = (_dock & VAnchor) != 0 ? DefaultHAlignment : DefaultVAlignment;
                if (alignment != _alignment)
                {
                    _alignment = alignment;
                    NotifyPropertyChanged("Alignment");
                    FireValidationEvent();
                }
            }
        }

        public Point Offset
        {
            get
            {
                return _offset;
            }

            set
            {
                if (_offset != value)
                {
                    _offset = value;
                    NotifyPropertyChanged("Offset");
                    FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// Marks whether Offset was given explicitly. The ShowMsgBox renderers use this flag, while
        /// the ShowMenu renderers test whether the offset is zero.
        /// </summary>
        public bool HasOffset
        {
            get
            {
                return _hasOffset;
            }

            set
            {
                if (_hasOffset != value)
                {
                    _hasOffset = value;
                    NotifyPropertyChanged("HasOffset");
                    FireValidationEvent();
                }
            }
        }
        #endregion

        #region Creation methods

        /// <summary>
        /// Compact form "Action;ref[;x y]". Groups are 1 action, 2 reference, and 3 and 4 the
        /// offset.
        /// </summary>
        private static Regex s_tgdParser1 = new Regex(@"(ShowMsgBox|ShowTopPanel);%?(\w*:\w*)%?(?:;([-+]?\d+)\s+([-+]?\d+))?", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// ShowMenu form "ShowMenu;ref[;DOCK [ALIGN]][;x y]". Groups are 2 reference, 3 dock, 4
        /// alignment, and 5 and 6 the offset.
        /// </summary>
        private static Regex s_tgdParser2 = new Regex(@"(ShowMenu);%?(\w*:\w*)%?(?:;(TOP|BOTTOM|LEFT|RIGHT|NONE)(?:\s+(TOP|BOTTOM|LEFT|RIGHT|NONE))?)?(?:;([-+]?\d+)\s+([-+]?\d+))?", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// CloseMsgBox takes only an optional reference in group 2, so "CloseMsgBox;" alone
        /// matches.
        /// </summary>
        private static Regex s_tgdParser3 = new Regex(@"(CloseMsgBox);(?:%?(\w*:\w*)%?)?", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// The expression forms use the same group numbers as the compact forms. \G pins the match
        /// to the given start, and $ requires the call to end the range, apart from whitespace.
        /// </summary>
        private static Regex s_exprParser1 = new Regex(@"\G\s*(ShowMsgBox|ShowTopPanel)\s*\(\s*(.*?)\s*(?:,\s*([-+]?\d+)\s*,\s*([-+]?\d+)\s*)?\)\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        private static Regex s_exprParser2 = new Regex("\\G\\s*(ShowMenu)\\s*\\(\\s*(.*?)\\s*(?:,\\s*\"(TOP|BOTTOM|LEFT|RIGHT|NONE)\"\\s*(?:,\\s*\"(TOP|BOTTOM|LEFT|RIGHT|NONE)\"\\s*)?)?(?:,\\s*([-+]?\\d+)\\s*,\\s*([-+]?\\d+)?\\s*)?\\)\\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        private static Regex s_exprParser3 = new Regex(@"\G\s*(CloseMsgBox)\s*(?:\(\s*(.*?)\s*\)\s*)?$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// The three patterns are tried in order and the first success is used. The compact
        /// patterns are not anchored, so they can match anywhere in the string. Text starting with
        /// "Exec;" is handed to the expression parser from index 5, just past that prefix. Empty
        /// input or any other text gives null.
        /// </summary>
        public static EventActionBase CreateFromTGDAction(string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                Match m;

                if ((m = s_tgdParser1.Match(s)).Success || (m = s_tgdParser2.Match(s)).Success || (m = s_tgdParser3.Match(s)).Success)
                {
                    return FromParsedString(s, m);
                }
                if (s.StartsWith("Exec;", StringComparison.InvariantCultureIgnoreCase))
                {
                    return TryCreateFromExpressionWithComment(s, 5, CreateFromExpression);
                }
            }
            return null;
        }

        /// <summary>
        /// Parses only the range from start for count characters. Null is returned when none of the
        /// three expression forms covers that range.
        /// </summary>
        public static EventActionBase CreateFromExpression(string s, int start, int count)
        {
            if (!string.IsNullOrEmpty(s))
            {
                Match m;
                if ((m = s_exprParser1.Match(s, start, count)).Success
                    || (m = s_exprParser2.Match(s, start, count)).Success
                    || (m = s_exprParser3.Match(s, start, count)).Success)
                {
                    return FromParsedString(s, m);
                }
            }
            return null;
        }

        /// <summary>
        /// Shared by both text forms because their group numbers agree. Every format error is
        /// thrown and then caught below, so callers only ever see null on bad input.
        /// </summary>
        private static EventActionBase FromParsedString(string s, Match m)
        {
            try
            {
                ActionType t;
                // Group 1 must name an ActionType member, ignoring case. Any other name throws
                // here.
                if (!Enum.TryParse(m.Groups[1].Value, true, out t))
                    throw new ApplicationException(string.Format(Localizable.StrInvalidFormatForOpenPopupAction_0_, m.Groups[0].Value));
                AnchorStyles dock = AnchorStyles.None;
                AnchorStyles alignment = AnchorStyles.None;
                Point offset = Point.Empty;
                string offsetX = null,
                    offsetY = null;

                // Example: "ShowMenu;P:M;LEFT BOTTOM;10 -5" gives dock Left, keeps Bottom because
                // a left dock takes a vertical alignment, and collects the offset text "10" and
                // "-5".
                if (t == ActionType.ShowMenu)
                {
                    // dock defaults to Right of page
                    dock = DefaultDock;
                    // alignment defaults to LEFT
                    alignment = DefaultHAlignment;

                    // An alignment is read only when a dock was given, because group 4 is nested
                    // inside the dock group.
                    if (m.Groups[3].Success) // dock
                    {
                        if (!Enum.TryParse(m.Groups[3].Value, true, out dock))
                            throw new ApplicationException(string.Format(Localizable.StrInvalidFormatForOpenPopupAction_0_, m.Groups[0].Value));

                        if (m.Groups[4].Success) // alignment
                        {
                            if (!Enum.TryParse(m.Groups[4].Value, true, out alignment))
                                throw new ApplicationException(string.Format(Localizable.StrInvalidFormatForOpenPopupAction_0_, m.Groups[0].Value));
                        }
                    }

                    // with left and right docks calculate alignment with vertical
                    // alignments, with top/bottom docks, with horizontal alignments
                    if ((dock & HAnchor) != 0)
                    {
                        // A Left or Right dock keeps only the vertical alignment bits and defaults
                        // to Top when none were given.
                        AnchorStyles a = alignment & VAnchor;
                        if (a == AnchorStyles.None)
                            a = DefaultVAlignment; // top
                        alignment = a;
                    }
                    else
                    {
                        // Any other dock, including Top, Bottom or None, keeps only the horizontal
                        // bits and defaults to Left.
                        AnchorStyles a = alignment & HAnchor;
                        if (a == AnchorStyles.None)
                            a = DefaultHAlignment; // left
                        alignment = a;
                    }

                    // check for offset
                    if (m.Groups[5].Success && m.Groups[6].Success) // offset?
                    {
                        offsetX = m.Groups[5].Value;
                        offsetY = m.Groups[6].Value;
                    }
                }

                // CloseMsgBox has no offset groups, so its offset text stays null.
                if (t == ActionType.ShowMsgBox)
                {
                    // check for offset
                    if (m.Groups[3].Success && m.Groups[4].Success) // offset?
                    {
                        offsetX = m.Groups[3].Value;
                        offsetY = m.Groups[4].Value;
                    }
                }

                bool hasOffset = false;
                // check for offset
                if (!string.IsNullOrEmpty(offsetX) && !string.IsNullOrEmpty(offsetY))
                {
                    int x, y;
                    // The digit groups can still overflow int, and that case also ends in the
                    // catch and returns null.
                    if (!int.TryParse(offsetX, out x) || !int.TryParse(offsetY, out y))
                        throw new ApplicationException(string.Format(Localizable.StrInvalidFormatForOpenPopupAction_0_, m.Groups[0].Value));
                    offset.X = x;
                    offset.Y = y;
                    hasOffset = true;
                }

                EventActionDisplayPanel obj = new EventActionDisplayPanel();
                Group g = m.Groups[2];
                int index = g.Index, count = g.Length;
                RefSpan rs = default;
                string cn;
                // When the reference is detected as a page reference, the first and last
                // characters of the group are dropped. Otherwise surrounding quotes are removed,
                // but the unquoted text is kept only if it is an identifier or a page-and-control
                // reference. Any other text is stored exactly as written, quotes included.
                if (Utilities.DetectUIReferenceAt(s, index, count, false, ref rs) == Utilities.UIRefKind.Page)
                {
                    cn = s.Substring(index + 1, count - 2);
                }
                else
                {
                    if (Utilities.IsQuotedStr(s, index, count))
                    {
                        ++index;
                        count -= 2;
                    }
                    if (Utilities.IsIdentifier(s, index, count) || Parser.IsPageAndCtrlRef(s, index, count))
                        cn = s.Substring(index, count);
                    else
                        cn = g.Value;
                }
                // Name, action and offset are set on the fields directly, so no notifications or
                // validation events fire. Dock and Alignment go through their setters so the
                // alignment is masked against the dock.
                obj._controlName = cn;
                obj._action = t;
                obj.Dock = dock;
                obj.Alignment = alignment;
                obj._offset = offset;
                obj._hasOffset = hasOffset;

                return obj;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Methods to render source formats
        /// <summary>
        /// Falls back to an "Exec;" expression with double-quoted names, plus the comment suffix,
        /// when a comment suffix is present or the name is an expression rather than an identifier
        /// or page-and-control reference. Otherwise it writes the compact form. For example,
        /// ShowMenu on identifier M with dock Right and alignment Top gives "ShowMenu;:M;RIGHT
        /// TOP".
        /// </summary>
        public override string TGDString
        {
            get
            {
                var type = _action;
                var cn = _controlName;
                if (!NoCommentSuffix || (!string.IsNullOrEmpty(cn) && !Utilities.IsIdentifier(cn) && !Parser.IsPageAndCtrlRef(cn)))
                    return "Exec;" + ConstructExprString('"') + CommentSuffix;
                var name = ControlNameToString(null);
                if (type == ActionType.CloseMsgBox)
                {
                    if (string.IsNullOrEmpty(cn))
                        return string.Format("{0};", Action);  // "CloseMsgBox;"
                    else
                        return string.Format("{0};{1}", Action, name); // "CloseMsgBox;MsgBoxReplacedWithConfirmation"
                }
                if (type == ActionType.ShowMenu)
                {
                    // ShowMenu writes the offset part only when it is non-zero. A zero offset
                    // therefore reads back with HasOffset false.
                    if (_offset.X == 0 && _offset.Y == 0)
                        return string.Format("{0};{1};{2} {3}", Action, name, Dock.ToString().ToUpperInvariant(), Alignment.ToString().ToUpperInvariant());
                    else
                        return string.Format("{0};{1};{2} {3};{4} {5}", Action, name, Dock.ToString().ToUpperInvariant(), Alignment.ToString().ToUpperInvariant(), _offset.X, _offset.Y);
                }
                if (type == ActionType.ShowMsgBox)
                {
                    if (!_hasOffset)
                        return string.Format("{0};{1}", Action, name);
                    else
                        return string.Format("{0};{1};{2} {3}", Action, name, _offset.X, _offset.Y);
                }
                if (type == ActionType.None)
                    return string.Empty;
                if (!_hasOffset)
                    return string.Format("{0};{1};{2} {3}", Action, name, Dock.ToString().ToUpperInvariant(), Alignment.ToString().ToUpperInvariant());
                else
                    return string.Format("{0};{1};{2} {3};{4} {5}", Action, name, Dock.ToString().ToUpperInvariant(), Alignment.ToString().ToUpperInvariant(), _offset.X, _offset.Y);
            }
        }

        /// <summary>
        /// Only CloseMsgBox uses the localized format looked up by "StrActionType" plus the action
        /// name plus "_0". When no resource exists, the format is the action name followed by a
        /// placeholder. The other actions use fixed English layouts similar to the compact form,
        /// with spaces instead of semicolons.
        /// </summary>
        public override string UIString
        {
            get
            {
                string formatStr = Localizable.ResourceManager.GetString("StrActionType" + _action.ToString() + "_0") ?? _action.ToString() + " {0}";
                var name = ControlNameToString(null);
                if (Action == ActionType.CloseMsgBox)
                    return string.Format(formatStr, string.IsNullOrEmpty(ControlName) ? string.Empty : name);
                if (Action == ActionType.ShowMenu)
                {
                    if (_offset.X == 0 && _offset.Y == 0)
                        return string.Format("{0} {1} {2} {3}", Action, name, Dock.ToString().ToUpperInvariant(), Alignment.ToString().ToUpperInvariant());
                    else
                        return string.Format("{0} {1} {2} {3}, {4} {5}", Action, name, Dock.ToString().ToUpperInvariant(), Alignment.ToString().ToUpperInvariant(), _offset.X, _offset.Y);
                }
                if (Action == ActionType.ShowMsgBox)
                {
                    if (!_hasOffset)
                        return string.Format("{0} {1}", Action, name);
                    else
                        return string.Format("{0} {1}, {2} {3}", Action, name, _offset.X, _offset.Y);
                }

                if (Action == ActionType.None)
                    return string.Empty;
                if (!_hasOffset)
                    return string.Format("{0} {1} {2} {3}", Action, name, Dock.ToString().ToUpperInvariant(), Alignment.ToString().ToUpperInvariant());
                else
                    return string.Format("{0} {1} {2} {3}, {4} {5}", Action, name, Dock.ToString().ToUpperInvariant(), Alignment.ToString().ToUpperInvariant(), _offset.X, _offset.Y);
            }
        }

        private string ControlNameAsRef() => ControlNameToString('%');
        /// <summary>
        /// Example with name M: no quote char gives ":M", and '%' gives "%:M%". A page-and-control
        /// reference is wrapped in the quote char only when one is given. Any other text is
        /// returned unchanged.
        /// </summary>
        private string ControlNameToString(char? qoutesChar)
        {
            string s = _controlName;
            string fmt = null;
            if (Utilities.IsIdentifier(s))
                fmt = qoutesChar.HasValue ? "{1}:{0}{1}" : ":{0}";
            else if (qoutesChar.HasValue && Parser.IsPageAndCtrlRef(s))
                fmt = "{1}{0}{1}";
            if (fmt != null)
            {
                return qoutesChar.HasValue ? string.Format(fmt, s, qoutesChar.Value) : string.Format(fmt, s);
            }
            return s;
        }
        /// <summary>
        /// Renders the function-call form with %-wrapped references, for example
        /// ShowMenu(%:M%,"Right","Top"). Dock and alignment appear in enum casing here, and the
        /// parsers accept that because they ignore case.
        /// </summary>
        public override string ExpressionString => ConstructExprString('%');
        /// <summary>
        /// The quote char is passed straight to ControlNameToString. TGDString calls this with '"',
        /// and ExpressionString calls it with '%'.
        /// </summary>
        private string ConstructExprString(char? qoutesChar)
        {
            // CloseMsgBox without a name is written without parentheses, which the third
            // expression pattern accepts.
            if (Action == ActionType.CloseMsgBox)
            {
                return string.IsNullOrEmpty(ControlName)
                    ? "CloseMsgBox"
                    : string.Format("CloseMsgBox({0})", ControlNameToString(qoutesChar));
            }
            if (Action == ActionType.ShowMenu)
            {
                string strCN = ControlName; // always not empty
                if (_offset.X == 0 && _offset.Y == 0)
                    return string.Format("ShowMenu({0},\"{1}\",\"{2}\")", ControlNameToString(qoutesChar), Dock, Alignment);
                else
                    return string.Format("ShowMenu({0},\"{1}\",\"{2}\",{3},{4})", ControlNameToString(qoutesChar), Dock, Alignment, _offset.X, _offset.Y);
            }
            if (Action == ActionType.ShowMsgBox)
            {
                if (!_hasOffset)
                    return string.Format("ShowMsgBox({0})", ControlNameToString(qoutesChar));
                else
                    return string.Format("ShowMsgBox({0},{1},{2})", ControlNameToString(qoutesChar), Offset.X, Offset.Y);
            }
            if (Action == ActionType.None)
                return string.Empty;
            return string.Empty;
        }
        #endregion

        #region Methods to find MC source and Control references

        /// <summary>
        /// Panel actions reference no MC sources, so the sequence is always empty.
        /// </summary>
        public override IEnumerable<MCSourceBase> MCSourceRefs
        {
            get
            {
                return Enumerable.Empty<MCSourceBase>();
            }
        }
        #endregion

        /// <summary>
        /// Acts only when the action is an EventActionOpenKeyPad and the owner is a text box. In
        /// that case the action's control name is set to the owner's name, and anything else is
        /// left unchanged.
        /// </summary>
        public static void PatchAction(Control owner, EventActionBase action)
        {
            var a = action as EventActionOpenKeyPad;
            if (a != null && owner is TextBoxBase)
            {
                a.ControlName = owner.Name;
            }
        }

        /// <summary>
        /// Renames inside the stored control name through Utilities.ReplaceControlName. Assigning
        /// through the property raises the change notification and a validation event. Returns
        /// false for an empty name or when nothing was replaced.
        /// </summary>
        public virtual bool ApplyControlNameChange(string oldName, string newName)
        {
            bool updated = false;
            if (!string.IsNullOrEmpty(ControlName))
            {
                string p;
                if (Utilities.ReplaceControlName(ControlName, oldName, newName, out p))
                {
                    ControlName = p;
                    updated = true;
                }
            }
            return updated;
        }
    }
}
