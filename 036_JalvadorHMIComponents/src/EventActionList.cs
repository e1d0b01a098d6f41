/*
 * Holds an ordered list of HMI event actions, checks that its block statements (IF, WHILE, REPEAT,
 * SELECT_CASE, FOR and their closers) nest properly, and builds actions by parsing text.
 * EventActionList owns an observable collection of EventActionBase items. Validation and indent
 * calculation both walk that collection in order, tracking open blocks on a stack or a counter.
 * EventActionBase keeps a static table of factories, one per concrete action type, bound by
 * reflection to each type's static CreateFromTGDAction and CreateFromExpression; parsing tries
 * them in table order and the first non-null result wins. A trailing comment is split off before
 * parsing and stored in CommentSuffix, and EventActionComment is the action made of nothing but
 * such a comment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.TGDLib;
using System.Collections.ObjectModel;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// List of event actions to evaluate for an event
    /// </summary>
    public class EventActionList : ValidatableNode
    {
        /// <summary>
        /// Backing store for ExtraExecTimeout, in milliseconds; it starts at zero additional time.
        /// </summary>
        private uint _extraTimeout = 0;
        /// <summary>
        /// Plain public field: unlike the properties below, setting it raises no change
        /// notification. Clone copies it explicitly.
        /// </summary>
        public bool ContinueOnExecuteError = false;

        /// <summary>
        /// Exposes the live collection, so callers add, remove and reorder actions directly;
        /// validation and indenting read it in order each time they run.
        /// </summary>
        public ObservableCollection<EventActionBase> Actions { get { return _actions; } }
        private ObservableCollection<EventActionBase> _actions = new ObservableCollection<EventActionBase>();
        /// <summary>
        /// -1 means no item is selected, matching the SelectedItem documentation.
        /// </summary>
        private int _selectedItem = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        public EventActionList()
        {
        }

        /// <summary>
        /// Checks block structure in one pass over Actions, using a stack of open block statements
        /// whose top is the innermost open block. At the first misplaced statement it adds one
        /// error and returns false. Otherwise it reports one missing-closer error for each block
        /// still open at the end.
        /// </summary>
        private bool ValidateStatements()
        {
            // Clearing first means repeated validation does not pile up messages from earlier
            // runs.
            _error.Clear(); // only keep our own errors

            Stack<EventActionStatement> stack = new Stack<EventActionStatement>();

            foreach (EventActionBase act in Actions)
            {
                // Only statement actions affect nesting; every other action type, including
                // comments, is skipped.
                EventActionStatement stmt = act as EventActionStatement;
                if (stmt == null)
                {
                    continue;
                }

                switch(stmt.Type)
                {
                    case StatementType.IF:
                        // An IF with an empty ThenAction opens a multi-line block that needs
                        // ENDIF. An IF with a ThenAction is a single-line statement and leaves the
                        // stack alone.
                        if (string.IsNullOrWhiteSpace(stmt.ThenAction))
                        {
                            stack.Push(stmt);
                        }
                        else if (string.Equals(stmt.ThenAction, "EXIT_LOOP", StringComparison.OrdinalIgnoreCase))
                        {
                            // A single-line IF whose action is EXIT_LOOP must sit inside a loop,
                            // so it gets the same enclosing-loop check as a bare EXIT_LOOP.
                            goto case StatementType.EXIT_LOOP;
                        }
                        break;
                    case StatementType.ELSEIF:
                        {
                            // An empty stack yields StatementType.None, which fails both checks
                            // below and produces the "without previous IF" error.
                            StatementType prevType = stack.Count == 0 ? StatementType.None : stack.Peek().Type;
                            if (prevType != StatementType.IF && prevType != StatementType.ELSEIF)
                            {
                                if (prevType == StatementType.ELSE)
                                {
                                    AddError(Jalvador.HMIComponents.Properties.Localizable.StrELSEIFAfterELSE);
                                }
                                else
                                {
                                    AddError(string.Format(Jalvador.HMIComponents.Properties.Localizable.Str_0_WithoutPrevious_1_, "ELSEIF", "IF"));
                                }
                                return false;
                            }
                            // The top IF is replaced by the ELSEIF. When the top is already an
                            // ELSEIF the stack is left as it is, so any number of ELSEIF branches
                            // can follow one IF.
                            if (prevType == StatementType.IF)
                            {
                                stack.Pop();
                                stack.Push(stmt);
                            }
                        }
                        break;
                    case StatementType.ELSE:
                        {
                            StatementType prevType = stack.Count == 0 ? StatementType.None : stack.Peek().Type;
                            if (prevType != StatementType.IF && prevType != StatementType.ELSEIF)
                            {
                                if (prevType == StatementType.ELSE)
                                {
                                    AddError(Jalvador.HMIComponents.Properties.Localizable.StrELSEAfterPreviousELSE);
                                }
                                else
                                {
                                    AddError(string.Format(Jalvador.HMIComponents.Properties.Localizable.Str_0_WithoutPrevious_1_, "ELSE", "IF"));
                                }
                                return false;
                            }
                            // Replacing the IF or ELSEIF with the ELSE makes a later ELSE or
                            // ELSEIF in the same block fail the check above with its after-ELSE
                            // message.
                            stack.Pop();
                            stack.Push(stmt);
                        }
                        break;

                    case StatementType.ENDIF:
                        {
                            StatementType prevType = stack.Count == 0 ? StatementType.None : stack.Peek().Type;
                            // ENDIF closes the IF whichever branch was reached. Example: IF,
                            // WHILE, ENDIF fails here because the top is WHILE, so an IF cannot be
                            // closed across a loop that is still open.
                            if (prevType != StatementType.IF && prevType != StatementType.ELSEIF && prevType != StatementType.ELSE)
                            {
                                AddError(string.Format(Jalvador.HMIComponents.Properties.Localizable.Str_0_WithoutPrevious_1_, "ENDIF", "IF"));
                                return false;
                            }
                            stack.Pop();
                        }
                        break;

                    case StatementType.WHILE:
                        stack.Push(stmt);
                        break;
                    case StatementType.WEND:
                        {
                            StatementType prevType = stack.Count == 0 ? StatementType.None : stack.Peek().Type;
                            // WEND must close the innermost block; a WHILE further down the stack
                            // does not count.
                            if (prevType != StatementType.WHILE)
                            {
                                AddError(string.Format(Jalvador.HMIComponents.Properties.Localizable.Str_0_WithoutPrevious_1_, "WEND", "WHILE"));
                                return false;
                            }
                            stack.Pop();
                        }
                        break;

                    case StatementType.REPEAT:
                        stack.Push(stmt);
                        break;
                    case StatementType.UNTIL:
                        {
                            StatementType prevType = stack.Count == 0 ? StatementType.None : stack.Peek().Type;
                            if (prevType != StatementType.REPEAT)
                            {
                                AddError(string.Format(Jalvador.HMIComponents.Properties.Localizable.Str_0_WithoutPrevious_1_, "UNTIL", "REPEAT"));
                                return false;
                            }
                            stack.Pop();
                        }
                        break;

                    case StatementType.SELECT_CASE:
                        stack.Push(stmt);
                        break;
                    // CASE and CASE_ELSE leave the stack unchanged and only require the innermost
                    // open block to be SELECT_CASE. An IF or loop opened inside the select
                    // therefore has to be closed before the next CASE. Both report the CASE
                    // message.
                    case StatementType.CASE:
                    case StatementType.CASE_ELSE:
                        {
                            StatementType prevType = stack.Count == 0 ? StatementType.None : stack.Peek().Type;
                            if (prevType != StatementType.SELECT_CASE)
                            {
                                AddError(string.Format(Jalvador.HMIComponents.Properties.Localizable.Str_0_WithoutPrevious_1_, "CASE", "SELECT_CASE"));
                                return false;
                            }
                        }
                        break;
                    case StatementType.END_CASE:
                        {
                            StatementType prevType = stack.Count == 0 ? StatementType.None : stack.Peek().Type;
                            if (prevType != StatementType.SELECT_CASE)
                            {
                                AddError(string.Format(Jalvador.HMIComponents.Properties.Localizable.Str_0_WithoutPrevious_1_, "END_CASE", "SELECT_CASE"));
                                return false;
                            }
                            // END_CASE pops the SELECT_CASE, whatever CASE branches came between.
                            stack.Pop();
                        }
                        break;

                    case StatementType.FOR:
                        stack.Push(stmt);
                        break;
                    case StatementType.NEXT:
                        {
                            EventActionStatement prevStmt = stack.Count == 0 ? null : stack.Peek();
                            if (prevStmt == null || prevStmt.Type != StatementType.FOR)
                            {
                                AddError(string.Format(Jalvador.HMIComponents.Properties.Localizable.Str_0_WithoutPrevious_1_, "NEXT", "FOR"));
                                return false;
                            }
                            // NEXT may omit its variable. If it names one, that name must equal
                            // the FOR's ConditionExpression, ignoring case. Example: FOR with "i"
                            // followed by NEXT "J" fails, while NEXT "I" or an empty NEXT passes.
                            if (!(string.IsNullOrEmpty(stmt.ConditionExpression) || string.Equals(stmt.ConditionExpression, prevStmt.ConditionExpression, StringComparison.OrdinalIgnoreCase)))
                            {
                                AddError(string.Format(Jalvador.HMIComponents.Properties.Localizable.StrNEXTVariable_0_DoesNotMatchFOR_1_, stmt.ConditionExpression, prevStmt.ConditionExpression));
                                return false;
                            }
                            stack.Pop();
                            break;
                        }
                    case StatementType.EXIT_LOOP:
                        {
                            bool found = false;
                            // Enumerating a Stack runs from innermost to outermost, and a loop
                            // anywhere on it counts. Example: WHILE, IF, EXIT_LOOP passes because
                            // the WHILE is still open beneath the IF.
                            foreach (EventActionStatement stackItem in stack)
                            {
                                if (stackItem.Type == StatementType.FOR || stackItem.Type == StatementType.WHILE || stackItem.Type == StatementType.REPEAT)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                AddError("EXIT_LOOP without previous FOR, WHILE or REPEAT");
                                return false;
                            }
                        }
                        break;
                }
            }

            // Any block left open is an error. The stack is drained top first, so for FOR then IF
            // with no closers, the messages name ENDIF first and then NEXT.
            if (stack.Count > 0)
            {
                while (stack.Count > 0)
                {
                    StatementType statementType = stack.Pop().Type;
                    string endStatement = "?";
                    switch (statementType)
                    {
                        case StatementType.IF:
                        case StatementType.ELSEIF:
                        case StatementType.ELSE:
                            endStatement = "ENDIF";
                            break;
                        case StatementType.REPEAT:
                            endStatement = "UNTIL";
                            break;
                        case StatementType.WHILE:
                            endStatement = "WEND";
                            break;
                        case StatementType.SELECT_CASE:
                            endStatement = "END_CASE";
                            break;
                        case StatementType.FOR:
                            endStatement = "NEXT";
                            break;
                    }
                    AddError(string.Format(Jalvador.HMIComponents.Properties.Localizable.StrMissing_0_Statement, endStatement));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the indent level of a particular action for UI display purposes.
        /// Computed by walking through the list and counting opening/closing block statements.
        /// </summary>
        public int GetIndentLevel(EventActionBase action)
        {
            // Counts net open blocks among the actions before the target; ELSEIF and ELSE leave
            // the count unchanged during the walk. Example: WHILE, IF, SetVar, ELSE, ENDIF get
            // levels 0, 1, 2, 1, 1, so the ELSE and ENDIF sit one level out from the body they
            // follow.
            int level = 0;
            foreach (EventActionBase act in Actions)
            {
                // Matches by reference, so the exact instance must be in Actions. If it is not,
                // the loop runs to the end and the net level after all actions is returned.
                if (act == action)
                {
                    // For closing/mid-branch statements, decrement before returning.
                    EventActionStatement stmt = act as EventActionStatement;
                    if (stmt != null && stmt.HasType && (IsClosingStatement(stmt) || stmt.Type == StatementType.ELSEIF || stmt.Type == StatementType.ELSE))
                    {
                        // Closers and mid-branch statements line up with their opener, one level
                        // less than the body. Math.Max keeps an unbalanced list from giving a
                        // negative indent.
                        level = Math.Max(0, level - 1);
                    }
                    break;
                }
                EventActionStatement s = act as EventActionStatement;
                // Statements without a type neither open nor close a block.
                if (s != null && s.HasType)
                {
                    if (IsOpeningStatement(s))
                    {
                        level++;
                    }
                    if (IsClosingStatement(s))
                    {
                        level = Math.Max(0, level - 1);
                    }
                }
            }
            return level;
        }

        private static bool IsOpeningStatement(EventActionStatement s)
        {
            // Mirrors the pushes in ValidateStatements: a single-line IF with a ThenAction opens
            // nothing. ELSEIF and ELSE are not openers because they continue the current block.
            return (s.Type == StatementType.IF && string.IsNullOrWhiteSpace(s.ThenAction)) ||
                   s.Type == StatementType.WHILE ||
                   s.Type == StatementType.REPEAT ||
                   s.Type == StatementType.SELECT_CASE ||
                   s.Type == StatementType.FOR;
        }

        private static bool IsClosingStatement(EventActionStatement s)
        {
            // These are the statements that pop a block in ValidateStatements. CASE entries are
            // neither openers nor closers, so they indent like the body of their SELECT_CASE.
            return s.Type == StatementType.ENDIF ||
                   s.Type == StatementType.WEND ||
                   s.Type == StatementType.UNTIL ||
                   s.Type == StatementType.END_CASE ||
                   s.Type == StatementType.NEXT;
        }

        /// <summary>
        /// Only structure across the whole list is checked here. Any errors come from
        /// ValidateStatements through AddError.
        /// </summary>
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            // No need to validate the individual statements, because IValidatable nodes already do it.
            return ValidateStatements();
        }

        public override IPathNode NextPathNode(SearchPath.Node node)
        {
            int actionIdx;
            // Resolves the path segment written by WalkChildren: name "action", selector "#" and
            // an in-range index. Anything else, including a non-numeric or out-of-range index,
            // yields null.
            if (node.NodeName == "action" && node.Selector == "#" && int.TryParse(node.Selected.ToString(), out actionIdx) && actionIdx >= 0 && actionIdx < Actions.Count)
            {
                return Actions[actionIdx];
            }
            return null;
        }

        public override TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
        {
            TraverseResult result = TraverseResult.Continue;

            SearchPath.Node n = null;
            if (Actions.Count > 0)
            {
                int actionIdx = 0;
                // The "action" segment is added once and its index is updated for each child, so
                // the handler sees location pointing at the current action. The segment is added
                // only when there is at least one action.
                n = location.SafeAdd("action", "#");
                foreach (var s in Actions)
                {
                    n.SafeSetSelected(actionIdx++);
                    result = handler(s, location);
                    // Stop ends the walk early and is returned to the caller. Otherwise the last
                    // handler result is returned, or Continue for an empty list.
                    if (result == TraverseResult.Stop)
                    {
                        break;
                    }
                }
            }
            if (n != null)
            {
                // Removes the segment added above, so location is the same on return as on entry,
                // including after an early Stop.
                location.SafeRemoveLast();
            }
            return result;
        }

        public EventActionList Clone()
        {
            // The copy gets a fresh collection filled with clones of each action, so edits to the
            // copy's list or its actions do not reach this list.
            EventActionList eventList = this.MemberwiseCloneNoEvents() as EventActionList;
            eventList._actions = new ObservableCollection<EventActionBase>();
            eventList.SelectedItem = SelectedItem;
            eventList.ExtraExecTimeout = ExtraExecTimeout;
            eventList.ContinueOnExecuteError = ContinueOnExecuteError;
            foreach (var act in _actions)
            {
                eventList._actions.Add(act.Clone());
            }
            return eventList;
        }

        /// <summary>
        /// If this Event panels shows the Actions inside a List, this is the selected item.
        /// Defaults to -1 (none selected)
        /// </summary>
        public int SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Raises a change notification only when the value actually differs.
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Number of additional milliseconds of time to allow for execution of all the actions
        /// </summary>
        public uint ExtraExecTimeout
        {
            get { return _extraTimeout; }
            set
            {
                if (_extraTimeout != value)
                {
                    _extraTimeout = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }

    /// <summary>
    /// This type represents an abstract event action. It should
    /// be subclassed for each type of action supported.
    ///
    /// All concrete subclasses of EventActionBase must implement
    /// the following properties, one for each of the various
    /// action expression formats:
    ///
    /// string TGDString;
    /// string UIString;
    /// string ExpressionString;
    ///
    /// In addition, they must implement two static functions:
    /// 
    /// EventActionBase CreateFromTGDAction(string str);
    /// EventActionBase CreateFromExpression(string str, int start, int count);
    ///
    /// </summary>
    public abstract class EventActionBase : ValidatableNode
    {
        /// <summary>
        /// Binds a concrete action type's static CreateFromTGDAction and CreateFromExpression by
        /// name through reflection. Each type listed in _eventActionTypes must therefore declare
        /// both with these signatures; the asserts check the binding in debug builds.
        /// </summary>
        private class Factory
        {
            internal delegate EventActionBase CreateFromString(string str);
            internal delegate EventActionBase CreateFromSubstring(string str, int start, int count);

            public Type ResultType { get; private set; }

            internal readonly CreateFromString FromTGDAction;
            internal readonly CreateFromSubstring FromExpression;

            internal Factory(Type t)
            {
                ResultType = t;
                FromTGDAction = Delegate.CreateDelegate(typeof(CreateFromString), t, "CreateFromTGDAction") as CreateFromString;
                System.Diagnostics.Debug.Assert(FromTGDAction != null);
                FromExpression = Delegate.CreateDelegate(typeof(CreateFromSubstring), t, "CreateFromExpression") as CreateFromSubstring;
                System.Diagnostics.Debug.Assert(FromExpression != null);
            }
        }

        /// <summary>
        /// Order matters: parsing tries factories from first to last and keeps the first non-null
        /// result, so a type whose syntax overlaps another's wins if it is listed earlier.
        /// EventActionComment comes before EventActionExecCommand.
        /// </summary>
        private static Factory[] _eventActionTypes = new Factory[] {
            new Factory(typeof(EventActionGotoPage)),
            new Factory(typeof(EventActionSetVariable)),
            new Factory(typeof(EventActionIncDec)),
            new Factory(typeof(EventActionToggleValue)),
            new Factory(typeof(EventActionCopyValue)),
            new Factory(typeof(EventActionOpenKeyPad)),
            new Factory(typeof(EventActionDisplayPanel)),
            new Factory(typeof(EventActionStatement)),
            new Factory(typeof(EventActionComment)),
            new Factory(typeof(EventActionExecCommand))
        };

        // Create an event action from a TGD string.
        public static EventActionBase FromTGDAction(string action)
        {
            return FromTGDActionOfType<EventActionBase>(action);
        }

        // Create an event action of a particular type from a TGD string.
        public static ActionType FromTGDActionOfType<ActionType>(string action) where ActionType : EventActionBase
        {
            ActionType result = default(ActionType);
            // For the base type every factory is tried; for a concrete type only that type's own
            // factory is used.
            Type limitType = typeof(ActionType) == typeof(EventActionBase) ? null : typeof(ActionType);

            foreach (Factory factory in _eventActionTypes)
            {
                if (limitType == null || factory.ResultType == limitType)
                {
                    // When a concrete type is requested, a failed parse returns null instead of
                    // throwing. Only the unrestricted search throws when no factory accepts the
                    // text.
                    result = factory.FromTGDAction(action) as ActionType;
                    if (result != null)
                    {
                        break;
                    }
                    else if (limitType != null)
                    {
                        return default(ActionType);
                    }
                }
            }

            if (result == null)
            {
                // The message is the localized unknown-syntax text followed by the raw action.
                throw new ApplicationException(Jalvador.HMIComponents.Properties.Localizable.StrUnknownActionSyntax + action);
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Try to create a HMI+ event action from an action expression.
        /// </summary>
        /// <param name="expr">Expression string</param>
        /// <returns></returns>
        public static EventActionBase FromExpression(string expr, int start = 0)
        {
            return FromExpressionOfType<EventActionBase>(expr, start);
        }

        /// <summary>
        /// Try to create a HMI+ event action of a particular type from an action expression.
        /// </summary>
        /// <param name="expr">Expression string</param>
        /// <returns></returns>
        public static ActionType FromExpressionOfType<ActionType>(string expr, int start) where ActionType : EventActionBase
        {
            ActionType result = default(ActionType);
            Type limitType = typeof(ActionType) == typeof(EventActionBase) ? null : typeof(ActionType);

            // There may be trailing comments(s). This isn't quite as generic as it could be,
            // in that the whole action must fit within one line.
            int commentStart = Parser.FindCommentSuffix(expr, start, true, '\'');
            // The count covers the text from start up to the comment, or to the end when there is
            // none. Example: if the comment starts at index 10 and start is 2, factories see 8
            // characters.
            int count = commentStart < 0 ? expr.Length - start : commentStart - start;
            foreach (Factory factory in _eventActionTypes)
            {
                if (limitType == null || factory.ResultType == limitType)
                {
                    result = factory.FromExpression(expr, start, count) as ActionType;
                    if (result != null)
                    {
                        if (commentStart >= 0)
                        {
                            // The suffix is kept from commentStart to the end of the string, so it
                            // can be written back after the action text.
                            result.CommentSuffix = expr.Substring(commentStart);
                        }
                        break;
                    }
                    else if (limitType != null)
                    {
                        return default(ActionType);
                    }
                }
            }

            if (result == null)
            {
                throw new ApplicationException(Jalvador.HMIComponents.Properties.Localizable.StrUnknownActionSyntax + expr);
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Clone the EventAction
        /// </summary>
        /// <returns></returns>
        public virtual EventActionBase Clone()
        {
            return this.MemberwiseCloneNoEvents() as EventActionBase;
        }

        /// <summary>
        /// Commented out text after the action.
        /// This is a relatively new feature in mmHMI. Previous
        /// expressions were defined to have the form (' indicates
        /// a comment):
        ///   {expression}'[CommentText]
        /// </summary>
        public string CommentSuffix
        {
            get { return _commentSuffix; }
            set
            {
                if (_commentSuffix != value)
                {
                    _commentSuffix = value;
                    // NoCommentSuffix is derived from the same field, so it is notified too. Each
                    // call also goes through the override below, which adds the three
                    // action-string notifications.
                    NotifyPropertyChanged("CommentSuffix");
                    NotifyPropertyChanged("NoCommentSuffix");
                }
            }
        }
        private string _commentSuffix;
        public bool NoCommentSuffix
        {
            get { return string.IsNullOrEmpty(_commentSuffix); }
        }

        /// <summary>
        /// Any data change can alter the rendered strings, so besides the named property this
        /// raises TGDString, UIString and ExpressionString. Those three and the validity properties
        /// (IsValid, names starting with HasValid) are excluded. This avoids re-raising the strings
        /// for themselves and for validation-state changes.
        /// </summary>
        protected override void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.NotifyPropertyChanged(propertyName);

            if (propertyName != "TGDString" && propertyName != "UIString" && propertyName != "ExpressionString" &&
                propertyName != "IsValid" && !propertyName.StartsWith("HasValid"))
            {
                base.NotifyPropertyChanged("TGDString");
                base.NotifyPropertyChanged("UIString");
                base.NotifyPropertyChanged("ExpressionString");
            }
        }

        public abstract string TGDString { get; }
        public abstract string UIString { get; }
        public abstract string ExpressionString { get; }

        /// <summary>
        /// Gets enumerable objects of types derived from MCSourceBase.
        /// Virtual and empty here
        /// </summary>
        public virtual IEnumerable<MCSourceBase> MCSourceRefs
        {
            // Default for actions that reference no MCSourceBase objects; types that override it
            // return their own references.
            get { return Enumerable.Empty<MCSourceBase>(); }
        }

        // Utility function to parse various forms of an event action.
        protected static EventActionBase TryCreateFromExpressionWithComment(string s, int start, Func<string, int, int, EventActionBase> creatorFromExpression)
        {
            // Look for comments after the statement and save for later
            int commentStart = Parser.FindCommentSuffix(s, start, true, '\'');
            // Same split as FromExpressionOfType: the characters from start up to the comment, or
            // to the end of the string.
            int count = (commentStart < 0 ? s.Length : commentStart) - start;

            // The creator sees only the text before the comment and returns null when it does not
            // recognise it. The suffix is attached only to a successful result.
            EventActionBase result = creatorFromExpression(s, start, count);
            if (result != null && commentStart >= 0)
            {
                result.CommentSuffix = s.Substring(commentStart);
            }

            return result;
        }

        public override IPathNode NextPathNode(SearchPath.Node node)
        {
            // Event actions don't have child nodes
            return null;
        }

        /// <summary>
        /// Leaf node: there is nothing to visit, so the traversal continues.
        /// </summary>
        public override TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
        {
            return TraverseResult.Continue;
        }
    }

    /// <summary>
    /// Comment-only action without any executable content.
    /// </summary>
    public class EventActionComment : EventActionBase
    {
        public override string TGDString
        {
            get
            {
                // Rebuilds the TGD form as the "Exec;" prefix followed by the stored comment; with
                // no comment it is just "Exec;".
                return "Exec;" + CommentSuffix;
            }
        }

        public override string UIString
        {
            get
            {
                // A comment has no UI or expression text of its own; its text lives only in
                // CommentSuffix.
                return string.Empty;
            }
        }

        public override string ExpressionString
        {
            get
            {
                return string.Empty;
            }
        }

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            // Nothing to check: a comment has no references or expressions.
            return true;
        }

        public static EventActionBase CreateFromTGDAction(string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                // 5 is the length of "Exec;", so parsing starts right after the prefix, which is
                // matched ignoring case.
                int start = 5;
                if (s.StartsWith("Exec;", StringComparison.InvariantCultureIgnoreCase))
                {
                    return TryCreateFromExpressionWithComment(s, start, CreateFromExpression);
                }
            }
            return null;
        }

        public static EventActionBase CreateFromExpression(string s, int start, int count)
        {
            // Accepts only an empty span. Any characters before the comment mean a real command,
            // so returning null lets later factories try. Example: "Exec;" followed only by a
            // trailing comment gives count 0 here.
            if (count == 0)
            {
                return new EventActionComment();
            }
            else
            {
                return null;
            }
        }
    }
}
