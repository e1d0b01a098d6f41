/*
 * Builds and runs the handler objects behind TGD event actions: a panel-closing action,
 * control-flow statements (IF/ELSEIF/ELSE/ENDIF, WHILE/WEND, REPEAT/UNTIL,
 * SELECT_CASE/CASE/END_CASE, FOR/NEXT, EXIT_LOOP), a function-call action, and a rewrite of old
 * "VS;" action text. StatementEventHandler.FromString finds a keyword at the start of a trimmed
 * slice, parses its conditions with Operation.ParseExpression, and returns null for text that is
 * not a statement so that another parser can try it. At run time each statement's execute stores a
 * result (Success, a selector value, or loop bounds), and its Following property reads that result
 * to pick the next handler, so execute must run before Following. Statements find their partners
 * through public fields (Next, NextFalse, FOR/NEXT, REPEAT.UNTIL, CASE.SELECT_CASE,
 * EXIT_LOOP.LoopStart), which must be linked before execution; Resolve passes resolution down to
 * the contained expressions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime;
using System.Text;
using System.Windows.Forms;
// ReSharper disable InconsistentNaming

namespace Jalvador.HMI.Support
{
    #region event handler objects

    /// <summary>
    /// Hides a panel by setting Visible to false. The panel is either named by a reference parsed
    /// at build time or, when none was given, found by walking up the control tree from the control
    /// that raised the event.
    /// </summary>
    internal class CloseEventHandler : EventHandlerBase
    {
        // This event handler is a hack, as the syntax used for it in TGD
        // files is totally inconsistent with that for any other function.
        // Worst of all, the naming convention makes conflict with other
        // native functions very likely (seeing as it's not preceded by a 
        // :: prefix, unlike most other functions)
        internal static CloseEventHandler FromString(string expr, int start, ComponentMetadata owner,
                                                   UInt32 extraTimeout)
        {
            // If start is at or past the end of the text, or only spaces follow it, no reference
            // is parsed and m_PanelSource stays null, so execute searches for a panel starting
            // from the sender instead.
            IDataPoint panel = null;
            if (start < expr.Length)
            {
                int rest = expr.Length - start;
                Utilities.TrimSpaces(expr, ref start, ref rest);
                if (rest > 0)
                {
                    // An unknown panel name is reported now, at parse time, with the trimmed name
                    // text, instead of failing later when the event fires.
                    panel = ControlReference.FromString(expr, start, rest, owner, extraTimeout);
                    if (panel == null)
                    {
                        TGDParseException.ThrowReferencedItemNotFound(
                            expr.Substring(start, rest),
                            owner);
                    }
                }
            }
            return new CloseEventHandler {m_PanelSource = panel};
        }

        /// <summary>
        /// Bracket form of the same action. GetBracketContent gives the length of the argument text
        /// from start; zero or less means empty brackets, which produces a handler with no panel
        /// source. The incoming end is replaced by start plus that length.
        /// </summary>
        internal static EventHandlerBase FromExpression(string expr, int start, int end,
                                                 ComponentMetadata owner, UInt32 extraTimeout)
        {
            IDataPoint panel = null;
            int rest = ExprParser.GetBracketContent(expr, start, end - start);
            if (rest > 0)
            {
                end = start + rest;
                // Only one argument is allowed, so a comma found inside the bracket content raises
                // a bad-argument-list error before the reference is parsed.
                int idx = Utilities.MatchCommaInBracket(expr, start, end - start, true);
                if (idx >= 0)
                    TGDParseException.ThrowBadArgumentList(expr, owner);

                panel = ControlReference.FromString(expr, start, rest, owner, extraTimeout);
                if (panel == null)
                {
                    TGDParseException.ThrowReferencedItemNotFound(
                        expr.Substring(start, rest),
                        owner);
                }
                
            }
            return new CloseEventHandler { m_PanelSource = panel };
        }

        // for delegate so we can uses the GUI thread to call an OWNING control's Invoke()
        private delegate Controls.TVBPanel FindParentPanelDelegate(Control c);

        /// <summary>
        /// One shared delegate instance, handed to Control.Invoke so that the parent search runs on
        /// the thread that owns the control.
        /// </summary>
        private static readonly FindParentPanelDelegate s_FindPanelToCloseDelegate = FindPanelToCloseCore;

        private delegate void SetVisibleDelegate(Controls.TVBPanel panel, bool visible);

        /// <summary>
        /// Sets Visible through Invoke, so that the change happens on the panel's own thread.
        /// </summary>
        private static readonly SetVisibleDelegate s_SetVisibleDelegate = delegate(Controls.TVBPanel panel, bool visible) { panel.Visible = visible; };

        private static SetVisibleDelegate my;
        /// <summary>
        /// Panel reference from the script text; null means execute must locate the panel from the
        /// sender.
        /// </summary>
        private IDataPoint m_PanelSource;

        /// <summary>
        /// Walks from c itself up through Parent links and returns the first TVBPanel whose
        /// Behavior is Menu or MessageBox; other panels are passed over. Example: a button inside a
        /// plain panel that sits inside a Menu panel returns the Menu panel. The search gives null
        /// when it reaches the top, or a control whose exact type is Page, without finding such a
        /// panel.
        /// </summary>
        private static Controls.TVBPanel FindPanelToCloseCore(Control c)
        {
            Controls.TVBPanel panel = null;
            // The comparison is on the exact runtime type, so only a Page itself stops the walk,
            // not a subclass of Page.
            while (panel == null && c != null && c.GetType() != typeof (Page))
            {
                panel = c as Controls.TVBPanel;
                if (panel != null)
                {
                    Controls.TVBPanel.PanelBehavior behav = panel.Behavior;
                    if (behav != Controls.TVBPanel.PanelBehavior.Menu &&
                        behav != Controls.TVBPanel.PanelBehavior.MessageBox)
                    {
                        // A panel with any other behavior is cleared so that the loop keeps
                        // climbing instead of stopping on it.
                        panel = null;
                    }
                }
                c = c.Parent;
            }
            return panel;
        }

        /// <summary>
        /// Resolution order: the explicit reference is tried first, and if it yields something that
        /// is not a TVBPanel, execute throws instead of falling back to the sender. Without a
        /// reference, the sender is used if it is a Control; a LocalVariable sender is mapped to
        /// its owner's OwnerControl. Any other sender leaves no panel, and execute throws.
        /// </summary>
        protected override void execute(Object sender, EventArgs e)
        {
            TelteRix.WriteLine("handling CloseEventHandler event");

            Controls.TVBPanel panel = null;
            if (m_PanelSource != null)
            {
                int data;
                // The evaluated reference must produce a TVBPanel instance; the auxiliary out
                // value is not consulted.
                panel = m_PanelSource.GetValue(out data) as Controls.TVBPanel;
                if (panel == null)
                {
                    throw new TGDRuntimeException(null, "Cannot resolve panel name: {0}", m_PanelSource.Description);
                }
            }
            if (panel == null)
            {
                Control c = sender as Control;
                if (c == null)
                {
                    LocalVariable var = sender as LocalVariable;
                    if (var != null)
                    {
                        c = var.m_Owner.OwnerControl;
                    }
                }
                if (c != null)
                {
                    // this is slightly hacky -- we need the GUI thread to ask the OWNING control 
                    // to call us back with a TVBPanel to close (if we need to spin that off to the 
                    // GUI thread, it would mean we would be running on the owner control thread, 
                    // except the owner control has already returned and perhaps been deleted)
                    if (c.InvokeRequired)
                    {
                        // Invoke runs the static search on the control's owning thread and returns
                        // its result as object, hence the cast back to TVBPanel.
                        panel = c.Invoke(s_FindPanelToCloseDelegate, c) as Controls.TVBPanel;
                    }
                    else
                    {
                        panel = FindPanelToCloseCore(c);
                    }
                }
            }
            if (panel == null)
            {
                // Reached when the sender path finds no Menu or MessageBox ancestor, or when the
                // sender is neither a Control nor a LocalVariable.
                throw new TGDRuntimeException(null, "CloseEventHandler did not find suitable panel to close");
            }
            // The panel may belong to a different thread than the caller, so the visibility change
            // is marshalled when InvokeRequired is set.
            if (panel.InvokeRequired)
            {
                panel.Invoke(s_SetVisibleDelegate, panel, false);
            }
            else
            {
                panel.Visible = false;
            }
        }
    }

    /// <summary>
    /// Base for control-flow statements. The default execute does nothing, so statements such as
    /// ELSE, ENDIF and END_CASE act only through their Statement kind and their links.
    /// </summary>
    abstract class StatementEventHandler : EventHandlerBase
    {
        // provide access to data, including the enum that could not fit in this class?
        public abstract Statement Statement { get; }

        /// <summary>
        /// Returns null when the slice is not a statement, so the caller can try other forms such
        /// as assignments or calls. It throws TGDParseException when a keyword is recognised but
        /// its syntax is broken. A start outside 0 to Length gives null; a negative or overrunning
        /// len is clamped to the rest of the string.
        /// </summary>
        internal static EventHandlerBase FromString(string actionString, int start, int len, ComponentMetadata controlData, UInt32 extraTimeout)
        {
            if (start < 0 || start > actionString.Length)
                return null;
            if (len < 0 || start + len > actionString.Length)
                len = actionString.Length - start;

            Utilities.TrimSpaces(actionString, ref start, ref len);
            if (len == 0)
                return null;
            // max is the exclusive end of the trimmed slice and bounds the whole-word checks after
            // keywords such as THEN, TO and STEP.
            int max = start + len;

            // first, make sure this is no sort of assignment or function call -- that would be more efficient
            if (Utilities.MatchSubString(actionString, ":", start, len) >= 0)
                return null;

            // else, must do a keyword match
            switch (actionString[start])
            {
                // Dispatches on the first character, case-insensitively; each branch then compares
                // whole keywords with OrdinalIgnoreCase.
                case 'E':
                case 'e':
                    if (String.Compare(actionString, start, "ELSEIF", 0, 6, StringComparison.OrdinalIgnoreCase) == 0) {
                        // A word character directly after ELSEIF means the text is a longer
                        // identifier, so it is not treated as a statement.
                        if (len > 6 && Utilities.IsWordChar(actionString[start+6]))
                            return null;
                        int then = Utilities.MatchSubString(actionString, "THEN", start + 6, len - 6);
                        // THEN must stand as a whole word: the characters just before and just
                        // after it must not be word characters. Example: "ELSEIF A>1 THEN" finds
                        // THEN at index 11, so the condition slice runs from index 6 with length
                        // 5, which trims to "A>1".
                        if (then < 0 || then > 0 && Utilities.IsWordChar(actionString[then - 1]) ||
                            (then + 4 < max && Utilities.IsWordChar(actionString[then + 4])))
                        {
                            throw new TGDParseException(controlData, "ELSEIF without THEN - " + actionString);
                        }
                        int condBeg = start + 6;
                        int condLen = then - condBeg;
                        Utilities.TrimSpaces(actionString, ref condBeg, ref condLen);
                        if (condLen == 0) {
                            throw new TGDParseException(controlData, "ELSEIF without conditional expression - " + actionString);
                        }
                        IDataPoint parsedCondExpr = Operation.ParseExpression(actionString, condBeg, condLen, controlData, false, extraTimeout);

                        // just eat the THEN construct so that iterpreter is not bothered by it, like in Basic, since the resulting code is unchanged
                        int actionStart = then + 4;
                        int actionLen = max - actionStart;
                        Utilities.TrimSpaces(actionString, ref actionStart, ref actionLen);
                        // ELSEIF must end at THEN; unlike IF, it takes no inline action after
                        // THEN.
                        if (actionLen > 0)
                            throw new TGDParseException(controlData,
                                                        "ELSEIF THEN with single line action is not valid construct - " +
                                                        actionString);
                        return new StatementEventHandler_ELSEIF(parsedCondExpr);
                    }
                    // The exact length checks make these keywords match only when they stand
                    // alone, so "ELSE X" falls through and returns null.
                    if (len == 4 && String.Compare(actionString, start, "ELSE", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                        return new StatementEventHandler_ELSE();
                    if (len == 5 && String.Compare(actionString, start, "ENDIF", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
                        return new StatementEventHandler_ENDIF();
                    if (len == 8 && String.Compare(actionString, start, "END_CASE", 0, 8, StringComparison.OrdinalIgnoreCase) == 0)
                        return new StatementEventHandler_END_CASE();
                    if (len == 9 && String.Compare(actionString, start, "EXIT_LOOP", 0, 9, StringComparison.OrdinalIgnoreCase) == 0)
                        return new StatementEventHandler_EXIT_LOOP();
                    break;
                case 'I':
                case 'i':
                    // Only the two letters are checked here. A following word character, as in
                    // "IFLAG", means an identifier and returns null.
                    if (len > 1 && (actionString[start +1] == 'F' || actionString[start + 1] == 'f')) {
                        if (len > 2 && Utilities.IsWordChar(actionString[start + 2]))
                            return null;
                        int then = Utilities.MatchSubString(actionString, "THEN", start + 2, len - 2);
                        if (then < 0 || then > 0 && Utilities.IsWordChar(actionString[then - 1]) ||
                            (then + 4 < max && Utilities.IsWordChar(actionString[then + 4])))
                        {
                            throw new TGDParseException(controlData, "IF without THEN - " + actionString);
                        }
                        int condBeg = start + 2;
                        int condLen = then - condBeg;
                        Utilities.TrimSpaces(actionString, ref condBeg, ref condLen);
                        if (condLen == 0) {
                            throw new TGDParseException(controlData, "IF without conditional expression - " + actionString);
                        }

                        IDataPoint parsedCondExpr = Operation.ParseExpression(actionString, condBeg, condLen, controlData, false, extraTimeout);
                        int actionStart = then + 4;
                        int actionLen = max - actionStart;
                        Utilities.TrimSpaces(actionString, ref actionStart, ref actionLen);
                        // Text after THEN makes a single-line IF, whose action is built from the
                        // text starting at actionStart. A null ThenAction marks a block IF that
                        // relies on ELSEIF/ELSE/ENDIF linking.
                        EventHandlerBase thenAction = actionLen > 0 ? TGD.EventActionHandlerFromExecString(actionString, actionStart, controlData, extraTimeout) : null;
                        return new StatementEventHandler_IF(parsedCondExpr, thenAction);
                    }
                    break;
                case 'W':
                case 'w':
                    // WHILE takes everything after the keyword as its condition; no closing
                    // keyword is searched for.
                    if (String.Compare(actionString, start, "WHILE", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) {
                        if (len > 5 && Utilities.IsWordChar(actionString[start + 5]))
                            return null;
                        int condBeg = start + 5;
                        int condLen = len - 5;
                        Utilities.TrimSpaces(actionString, ref condBeg, ref condLen);
                        if (condLen == 0) {
                            throw new TGDParseException(controlData, "WHILE without conditional expression - " + actionString);
                        }
                        IDataPoint parsedCondExpr = Operation.ParseExpression(actionString, condBeg, condLen, controlData, false, extraTimeout);
                        return new StatementEventHandler_WHILE(parsedCondExpr);
                    }
                    // WEND is accepted only as the whole slice.
                    if (len == 4 && String.Compare(actionString, start, "WEND", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) {
                        return new StatementEventHandler_WEND();
                    }
                    break;
                case 'U':
                case 'u':
                    // UNTIL, like WHILE, takes the rest of the slice as its condition.
                    if (String.Compare(actionString, start, "UNTIL", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) {
                        if (len > 5 && Utilities.IsWordChar(actionString[start + 5]))
                            return null;
                        int condBeg = start + 5;
                        int condLen = len - 5;
                        Utilities.TrimSpaces(actionString, ref condBeg, ref condLen);
                        if (condLen == 0) {
                            throw new TGDParseException(controlData, "UNTIL without conditional expression - " + actionString);
                        }
                        IDataPoint parsedCondExpr = Operation.ParseExpression(actionString, condBeg, condLen, controlData, false, extraTimeout);
                        return new StatementEventHandler_UNTIL(parsedCondExpr);
                    }
                    break;
                case 'R':
                case 'r':
                    // REPEAT is accepted only as the whole slice.
                    if (len == 6 && String.Compare(actionString, start, "REPEAT", 0, 6, StringComparison.OrdinalIgnoreCase) == 0) {
                        return new StatementEventHandler_REPEAT();
                    }
                    break;
                case 'C':
                case 'c':
                    // CASE must be followed by whitespace, so a bare "CASE" does not match and
                    // ends up returning null. valBeg starts one character past that whitespace and
                    // is trimmed again.
                    if (len > 4 && Char.IsWhiteSpace(actionString[start + 4]) &&
                        String.Compare(actionString, start, "CASE", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        int valBeg = start + 5;
                        int valLen = len - 5;
                        Utilities.TrimSpaces(actionString, ref valBeg, ref valLen);
                        if (valLen == 0)
                        {
                            throw new TGDParseException(controlData, "CASE without value - " + actionString);
                        }
                        if (valLen == 4 &&
                            String.Compare(actionString, valBeg, "ELSE", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) {
                            // "CASE ELSE" is stored with a null value list, which
                            // StatementEventHandler_CASE treats as matching any selector value.
                            return new StatementEventHandler_CASE(null);
                        }
                        // this is still not foolproof - it will parse VAR = 5 as a comparison to VAR, and the operational assignment will never happen
                        // but nobody needs CASE to find an equation it can compare with
                        List<long> list = null;
                        int valEnd = valBeg + valLen;
                        // Each NextParam call yields one constant and the position to continue
                        // from. Collection stops once the returned position is zero or less, so
                        // the list holds every constant read before that.
                        while(valBeg > 0) 
                        {
                            long val;
                            valBeg = ExprParser.NextParam(actionString, valBeg, valEnd, out val);
                            if (valBeg > 0)
                            {
                                if (list == null)
                                    list = new List<long>();
                                list.Add(val);
                            }
                        }
                        // Reached when not even one constant could be read, because CASE values
                        // must be constants rather than expressions.
                        if (list == null)
                            throw new TGDParseException(controlData, "CASE expression is not a constant value - " + actionString);

                        return new StatementEventHandler_CASE(list);
                    }
                    break;
                case 'S':
                case 's':
                    // The character after SELECT_CASE must not be a word character, and len must
                    // exceed 11, so a bare SELECT_CASE does not match here. The rest of the slice
                    // is one expression, later evaluated as a long.
                    if (len > 11 && !Utilities.IsWordChar(actionString[start+11]) && 
                        String.Compare(actionString, start, "SELECT_CASE", 0, 11, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        int valBeg = start + 11;
                        int valLen = len - 11;
                        Utilities.TrimSpaces(actionString, ref valBeg, ref valLen);
                        if (valLen == 0)
                        {
                            throw new TGDParseException(controlData, "SELECT_CASE without conditional expression - " + actionString);
                        }
                        IDataPoint value = Operation.ParseExpression(actionString, valBeg, valLen, controlData, false, extraTimeout);
                        return new StatementEventHandler_SELECT_CASE(value);
                    }
                    break;
                case 'F':
                case 'f':
                    // FOR needs whitespace after the keyword. Example: "FOR I = 1 TO 10 STEP 2"
                    // gives the counter "I", start "1", end "10" and step "2"; STEP is optional.
                    if (len > 3 && Char.IsWhiteSpace(actionString[start + 3]) &&
                        String.Compare(actionString, start, "FOR", 0, 3, StringComparison.OrdinalIgnoreCase) == 0) 
                    {
                        int forEqBeg = start + 3;
                        // len and max are recomputed for the text after FOR, so later bounds
                        // checks use the trimmed remainder.
                        len -= 3;
                        Utilities.TrimSpaces(actionString, ref forEqBeg, ref len);
                        if (len == 0)
                            throw new TGDParseException(controlData, "FOR incomplete - " + actionString);
                        max = forEqBeg + len;

                        int varBeg = forEqBeg;
                        IDataPoint sVar = Operation.CreateWritableDataPoint(actionString, forEqBeg, len, controlData,
                                                                            out forEqBeg, false, extraTimeout);
                        if (sVar == null)
                            throw new TGDParseException(controlData, "FOR cannot parse counter variable - " + actionString);

                        // The counter text is kept trimmed as VariableString, the same form in
                        // which NEXT stores its optional variable.
                        int varLen = forEqBeg - varBeg; // should get rid of trailing spaces
                        Utilities.TrimSpaces(actionString, ref varBeg, ref varLen);

                        ExprParser.TokenParsedData token = new ExprParser.TokenParsedData();
                        // NextToken returns how many characters the token took; the token must be
                        // the "=" operation, so that FOR assigns its counter.
                        int advance = ExprParser.NextToken(actionString, forEqBeg, max, false, ref token);
                        if (advance <= 0 || token.token != ExprParser.Code.Operation || token.op == null || token.op.m_strBAS != "=")
                            throw new TGDParseException(controlData, "FOR expecting assignment to counter variable - " + actionString);

                        forEqBeg += advance;
                        len = max - forEqBeg;
                        Utilities.TrimSpaces(actionString, ref forEqBeg, ref len);
                        if (len == 0)
                            throw new TGDParseException(controlData, "FOR incomplete - " + actionString);

                        int to = Utilities.MatchSubString(actionString, "TO", forEqBeg, len);
                        // TO must be a whole word, tested the same way as THEN.
                        if (to < 0 || to > 0 && Utilities.IsWordChar(actionString[to - 1]) ||
                            (to + 2 < max && Utilities.IsWordChar(actionString[to + 2])))
                        {
                            throw new TGDParseException(controlData, "FOR unable to find TO - " + actionString);
                        }
                        
                        IDataPoint sStart = Operation.ParseExpression(actionString, forEqBeg, to - forEqBeg, controlData, false, extraTimeout);
                        // A result identical to MCExecData.MCExecExpr is treated as a failed parse
                        // of the start expression.
                        if (ReferenceEquals(sStart, MCExecData.MCExecExpr))
                            throw new TGDParseException(controlData, "FOR unable to parse start expression - " +
                                                                     actionString);

                        forEqBeg = to + 2;
                        len = max - forEqBeg;

                        // STEP is searched for only after TO, so a STEP appearing in the start
                        // expression is not mistaken for it.
                        int step = Utilities.MatchSubString(actionString, "STEP", forEqBeg, len);
                        if (step > 0)
                        {
                            // if we found a STEP, make sure it's not part of another identifier
                            if (Utilities.IsWordChar(actionString[step - 1]) ||
                                (step + 4 < max && Utilities.IsWordChar(actionString[step + 4])))
                            {
                                throw new TGDParseException(controlData, "FOR syntax error in STEP - " + actionString);
                            }
                            // if all these tests pass, there's a STEP to parse
                        }
                        // The end expression runs up to STEP when one was found, otherwise to the
                        // end of the slice.
                        IDataPoint sEnd = Operation.ParseExpression(actionString, forEqBeg,
                                                                    (step < 0 ? len : (step - forEqBeg)), controlData,
                                                                    false, extraTimeout);
                        if (ReferenceEquals(sEnd, MCExecData.MCExecExpr))
                        {
                            throw new TGDParseException(controlData, "FOR unable to parse end expression - " +
                                                                     actionString);
                        }

                        IDataPoint sStep = null;
                        Utilities.TrimSpaces(actionString, ref forEqBeg, ref len);
                        if (step > 0) {
                            // The step expression is the text from just after STEP to the end of
                            // the slice.
                            forEqBeg = step + 4;
                            len = max - forEqBeg;
                            sStep = Operation.ParseExpression(actionString, forEqBeg, len, controlData, false, extraTimeout);
                            if (ReferenceEquals(sStep, MCExecData.MCExecExpr)) {
                                throw new TGDParseException(controlData, "FOR unable to parse step expression - " + actionString);
                            }
                        }
                        return new StatementEventHandler_FOR(actionString.Substring(varBeg, varLen), sVar, sStart, sEnd, sStep);
                    }
                    break;
                
                case 'N':
                case 'n':
                    // NEXT is accepted alone, or followed by whitespace and a variable name; other
                    // text starting with N returns null.
                    if (len == 4 || len > 4 && Char.IsWhiteSpace(actionString[start + 4]))
                    {
                        if (String.Compare(actionString, start, "NEXT", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (len > 4)
                            {
                                int varBeg = start + 4;
                                int varLen = len - 4;
                                Utilities.TrimSpaces(actionString, ref varBeg, ref varLen);
                                if (varLen == 0)
                                    throw new TGDParseException(controlData, "NEXT without variable - " + actionString);
                                // The variable name after NEXT is kept as text only; a NEXT with
                                // nothing but spaces after it cannot reach here, because the slice
                                // was trimmed first.
                                return new StatementEventHandler_NEXT(actionString.Substring(varBeg, varLen));
                            }
                            return new StatementEventHandler_NEXT(null);
                        }
                    }
                    break;
            }
            // An unrecognised first character, or a keyword that did not fully match, means the
            // slice is not a statement.
            return null;
        }

        protected StatementEventHandler()
        {
        }
        protected override void execute(object sender, EventArgs e) { }
    }

    /// <summary>
    /// Chooses between two successors: Next when Success is true, NextFalse otherwise. Success
    /// starts false, so a branch that never sets it always continues with NextFalse.
    /// </summary>
    abstract class StatementEventHandler_Branch : StatementEventHandler
    {
        /// <summary>
        /// Held on the instance, so Following reports the outcome of the most recent execute.
        /// </summary>
        protected bool Success;
        public EventHandlerBase NextFalse;

        public override EventHandlerBase Following 
        {
            get
            {
                return Success ? Next : NextFalse;
            }
        }

    }

    /// <summary>
    /// Evaluates ConditionExpression and converts the result to bool with the invariant culture;
    /// Following from the branch base then picks Next or NextFalse. A null expression leaves
    /// Success as it was.
    /// </summary>
    abstract class StatementEventHandler_Condition : StatementEventHandler_Branch, ITGDResolvable
    {
        public readonly IDataPoint ConditionExpression;

        public StatementEventHandler_Condition(IDataPoint conditionExpression)
        {
            ConditionExpression = conditionExpression;
        }

        protected override void execute(object sender, EventArgs e)
        {
            if (ConditionExpression != null)
            {
                int aux;
                object val = ConditionExpression.GetValue(out aux);
                Success = (bool)ObjectFactory.ChangeType(val, typeof(bool), CultureInfo.InvariantCulture, false);
            }
        }

        /// <summary>
        /// Resolves the condition only if it is resolvable and not yet resolved; a condition that
        /// is not resolvable needs nothing and counts as resolved.
        /// </summary>
        public virtual void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            ITGDResolvable r = ConditionExpression as ITGDResolvable;
            if (r != null && !r.IsResolved)
                r.Resolve(context, owner);
        }

        public virtual bool IsResolved
        {
            get
            {
                ITGDResolvable r;
                return (r = ConditionExpression as ITGDResolvable) == null || r.IsResolved;
            }
        }
    }

    class StatementEventHandler_IF : StatementEventHandler_Condition
    {
        public readonly EventHandlerBase ThenAction;

        public override Statement Statement 
        {
            get { return Statement.IF; }
        }

        public override EventHandlerBase Next
        {
            get
            {
                return base.Next;
            }
            // An inline ThenAction continues with the same Next as the IF itself.
            set
            {
                base.Next = value;
                if (ThenAction != null)
                    ThenAction.Next = value;
            }
        }

        /// <summary>
        /// For a single-line IF, NextFalse is not used: a true condition runs ThenAction, and a
        /// false one goes straight to Next.
        /// </summary>
        public override EventHandlerBase Following
        {
            get
            {
                if (ThenAction == null)
                    return base.Following;

                // if failed, continue with the next instruction
                if (!Success)
                    return Next;

                // jump to ThenAction if succeeded
                return ThenAction;
            }
        }

        public StatementEventHandler_IF(IDataPoint conditionExpression, EventHandlerBase thenAction)
            : base(conditionExpression)
        {
            ThenAction = thenAction;
        }

        /// <summary>
        /// Also resolves the inline action, if it is resolvable, after the condition.
        /// </summary>
        public override void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            base.Resolve(context, owner);

            ITGDResolvable r = ThenAction as ITGDResolvable;
            if (r != null && !r.IsResolved)
                r.Resolve(context, owner);
        }

        public override bool IsResolved
        {
            get
            {
                ITGDResolvable r;
                // Resolved only when both the condition and any resolvable inline action are
                // resolved.
                return base.IsResolved && ((r = ThenAction as ITGDResolvable) == null || r.IsResolved);
            }
        }
    }

    /// <summary>
    /// Evaluates its condition exactly as IF does, and branches through Next or NextFalse.
    /// </summary>
    class StatementEventHandler_ELSEIF : StatementEventHandler_Condition
    {
        public override Statement Statement
        {
            get { return Statement.ELSEIF; }
        }

        public StatementEventHandler_ELSEIF(IDataPoint conditionExpression)
            : base(conditionExpression)
        {
        }
    }

    /// <summary>
    /// Loop head. A true condition enters the body through Next. A false one goes to
    /// NextFalse.Next, so the handler NextFalse points at is skipped rather than run, and NextFalse
    /// must be non-null by then.
    /// </summary>
    class StatementEventHandler_WHILE : StatementEventHandler_Condition, Statement_LoopStart
    {
        public override Statement Statement
        {
            get { return Statement.WHILE; }
        }

        public override EventHandlerBase Following
        {
            get
            {
                return Success ? Next : NextFalse.Next;
            }
        }

        /// <summary>
        /// Target used by EXIT_LOOP. It is the same handler a false condition leads to.
        /// </summary>
        public EventHandlerBase FollowingExitLoop
        {
            get { return NextFalse.Next; }
        }

        public StatementEventHandler_WHILE(IDataPoint conditionExpression)
            : base(conditionExpression)
        {
        }
    }

    /// <summary>
    /// Evaluates its condition to Success and branches through the base Following, like ELSEIF.
    /// </summary>
    class StatementEventHandler_UNTIL : StatementEventHandler_Condition
    {
    	public override Statement Statement
        {
            get { return Statement.UNTIL; }
        }
        public StatementEventHandler_UNTIL(IDataPoint conditionExpression)
            : base(conditionExpression)
        {
        }
    }

    /// <summary>
    /// Evaluates its expression as a long instead of a bool, so Success is never set here.
    /// Following takes NextFalse if it is linked, otherwise Next. The stored Value is read by each
    /// CASE linked to this statement.
    /// </summary>
    class StatementEventHandler_SELECT_CASE : StatementEventHandler_Condition
    {
        private long _value;
        public override EventHandlerBase Following
        {
            get
            {
                return NextFalse ?? Next;
            }
        }
        public long Value
        {
            get { return _value; }
        }

        public override Statement Statement
        {
            get { return Statement.SELECT_CASE; }
        }

        protected override void execute(object sender, EventArgs e)
        {
            if (ConditionExpression != null)
            {
                int aux;
                object val = ConditionExpression.GetValue(out aux);
                // The conversion uses the invariant culture; a value that cannot convert to long
                // throws here.
                _value = (long)ObjectFactory.ChangeType(val, typeof(long), CultureInfo.InvariantCulture, false);
            }
        }

        public StatementEventHandler_SELECT_CASE(IDataPoint conditionExpression) : base(conditionExpression)
        {
        }
    }

    class StatementEventHandler_ELSE : StatementEventHandler
    {
        public override Statement Statement
        {
            get { return Statement.ELSE; }
        }
    }

    class StatementEventHandler_ENDIF : StatementEventHandler
    {
        public override Statement Statement
        {
            get { return Statement.ENDIF; }
        }
    }

    /// <summary>
    /// Never sets Success, so as a branch it always continues with NextFalse.
    /// </summary>
    class StatementEventHandler_WEND : StatementEventHandler_Branch
    {
        public override Statement Statement { get { return Statement.WEND; } }
    }

    /// <summary>
    /// Loop head without a condition. EXIT_LOOP leaves through the handler after the linked UNTIL,
    /// so UNTIL must be set before an exit is taken.
    /// </summary>
    class StatementEventHandler_REPEAT : StatementEventHandler, Statement_LoopStart
    {
        public StatementEventHandler_UNTIL UNTIL;
        public override Statement Statement { get { return Statement.REPEAT; } }

        public EventHandlerBase FollowingExitLoop
        {
            get { return UNTIL.Next; }
        }
    }

    /// <summary>
    /// Matches when SELECT_CASE is linked and either Values is null (CASE ELSE) or Values contains
    /// SELECT_CASE.Value. Example: Values {1, 3} with a selector of 3 goes to Next; a selector of
    /// 2, or no link, goes to NextFalse.
    /// </summary>
    class StatementEventHandler_CASE : StatementEventHandler_Branch
    {
        public StatementEventHandler_SELECT_CASE SELECT_CASE;
        public readonly List<long> Values;

        public override EventHandlerBase Following
        {
            get
            {
                if (SELECT_CASE == null || Values != null && !Values.Contains(SELECT_CASE.Value))
                    return NextFalse;
                return Next;
            }
        }
        public override Statement Statement { get { return Statement.CASE; } }

        public StatementEventHandler_CASE(List<long> values)
        {
            Values = values;
        }

    }

    class StatementEventHandler_END_CASE : StatementEventHandler
    {
        public override Statement Statement
        {
            get { return Statement.END_CASE; }
        }
    }

    /// <summary>
    /// Loop head that starts the counter and hands the bounds to its NEXT. Nothing happens unless
    /// NEXT, Variable, StartExpression and EndExpression are all set.
    /// </summary>
    class StatementEventHandler_FOR : StatementEventHandler, Statement_LoopStart, ITGDResolvable
    {
        public readonly string VariableString;
        public readonly IDataPoint Variable;
        public readonly IDataPoint StartExpression;
        public readonly IDataPoint EndExpression;
        public readonly IDataPoint StepExpression;
        public StatementEventHandler_NEXT NEXT;

        public override Statement Statement
        {
            get { return Statement.FOR; }
        }

        public EventHandlerBase FollowingExitLoop
        {
            get { return NEXT.Next; }
        }

        public StatementEventHandler_FOR(string sVar, IDataPoint @var,
            IDataPoint startExpression, IDataPoint endExpression, IDataPoint stepExpression)
        {
            VariableString = sVar;
            Variable = @var;
            StartExpression = startExpression;
            EndExpression = endExpression;
            StepExpression = stepExpression;
        }

        /// <summary>
        /// Writes the start value to the counter as a double, then stores the end value and the
        /// step on NEXT; the step defaults to 1. All three values are converted with the invariant
        /// culture, so non-numeric results throw here.
        /// </summary>
        protected override void execute(object sender, EventArgs e)
        {
            if (NEXT != null && Variable != null && StartExpression != null && EndExpression != null)
            {
                int aux;
                // Set to initial condition
                object val = StartExpression.GetValue(out aux);
                double v1 =(double)ObjectFactory.ChangeType(val, typeof(double), CultureInfo.InvariantCulture, false);
                Variable.SetValue(v1);

                // Set End value
                val = EndExpression.GetValue(out aux);
                NEXT.EndValue = (double)ObjectFactory.ChangeType(val, typeof(double), CultureInfo.InvariantCulture, false);

                // Set Step value (if any)
                if (StepExpression != null) {
                    val = StepExpression.GetValue(out aux);
                    NEXT.StepValue = (double)ObjectFactory.ChangeType(val, typeof(double), CultureInfo.InvariantCulture, false);
                } else NEXT.StepValue = 1;
            }
        }        

        /// <summary>
        /// Resolves each part that is resolvable and not yet resolved; a null StepExpression is
        /// skipped by the cast.
        /// </summary>
        public virtual void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            ITGDResolvable r = Variable as ITGDResolvable;
            if (r != null && !r.IsResolved)
                r.Resolve(context, owner);

            r = StartExpression as ITGDResolvable;
            if (r != null && !r.IsResolved)
                r.Resolve(context, owner);

            r = EndExpression as ITGDResolvable;
            if (r != null && !r.IsResolved)
                r.Resolve(context, owner);

            r = StepExpression as ITGDResolvable;
            if (r != null && !r.IsResolved)
                r.Resolve(context, owner);
        }

        public virtual bool IsResolved
        {
            get
            {
                ITGDResolvable r1 = Variable as ITGDResolvable;
                ITGDResolvable z2 = StartExpression as ITGDResolvable;
                ITGDResolvable z3 = EndExpression as ITGDResolvable;
                ITGDResolvable z4 = StepExpression as ITGDResolvable;
                // Unlike Resolve, this requires Variable, StartExpression and EndExpression to be
                // resolvable; a null or non-resolvable one counts as unresolved. Only the step is
                // optional.
                return r1 != null && r1.IsResolved && z2 != null && z2.IsResolved && z3 != null && z3.IsResolved && (z4 == null || z4.IsResolved);
            }
        }
        

    }

    /// <summary>
    /// Advances the counter of its FOR. Success means the loop is finished and Following takes
    /// Next; otherwise it takes NextFalse.
    /// </summary>
    class StatementEventHandler_NEXT : StatementEventHandler_Branch
    {
		public StatementEventHandler_FOR FOR;
		public readonly string VariableString;
        /// <summary>
        /// Filled in by the FOR's execute each time the loop starts.
        /// </summary>
        public Double EndValue, StepValue;

        public override Statement Statement
        {
            get { return Statement.NEXT; }
        }

        public StatementEventHandler_NEXT(string sVar)
        {
            VariableString = sVar;
        }

        protected override void execute(object sender, EventArgs e)
        {
            if (FOR != null && FOR.Variable != null)
            {
                int aux;
                // Get the current value
                object val = FOR.Variable.GetValue(out aux);
                double d1 = (double)ObjectFactory.ChangeType(val, typeof(double), CultureInfo.InvariantCulture, false);
                // The loop is finished when the next value passes EndValue in the step's
                // direction. Example: step 2, end 10, counter 9 gives 11 > 10, so Success is true
                // and the counter stays 9. Counter 7 gives 9, which is stored, and NextFalse is
                // followed. With a step of 0 neither test holds, so Success stays false.
                double newVal = d1 + StepValue;
                Success = StepValue > 0 && newVal > EndValue || StepValue < 0 && newVal < EndValue;
                if (!Success) FOR.Variable.SetValue(newVal);
            }
        }
    }

    /// <summary>
    /// Leaves the enclosing loop by jumping to the loop head's FollowingExitLoop target; without a
    /// linked LoopStart, Following is null.
    /// </summary>
    class StatementEventHandler_EXIT_LOOP : StatementEventHandler
    {
        public Statement_LoopStart LoopStart;
        public override Statement Statement 
        { 
            get { return Statement.EXIT_LOOP; }
        }

        public override EventHandlerBase Following
        {
            get
            {
                return LoopStart == null ? null : LoopStart.FollowingExitLoop;
            }

        }
    }

    #endregion

    #region action objects

    /// <summary>
    /// Runs a parsed expression for its side effects: execute evaluates it with GetValue, ignores
    /// the result, and then adds an execute-log entry with the expression's description.
    /// </summary>
    class FunctionCallHandler : EventHandlerBase, ITGDResolvable
    {
        // for now, the Called Function data point just does GetValue/SetValue calls to 
        // invoke the function.  This may change in the future -- part of it has to do with how
        // function pointers should really be executed -- perhaps 'GetValue' is still OK, not sure
        private IDataPoint m_Function;

        public virtual void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            ITGDResolvable r = m_Function as ITGDResolvable;
            if (r != null && !r.IsResolved)
                r.Resolve(context, owner);
        }

        public virtual bool IsResolved
        {
            get
            {
                ITGDResolvable r;
                return (r = m_Function as ITGDResolvable) == null || r.IsResolved;
            }
        }

        protected override void execute(Object sender, EventArgs e)
        {
            TelteRix.WriteLine("handling FunctionCallHandler event");

            try
            {
                if (m_Function != null)
                {
                    int dummy;
                    m_Function.GetValue(out dummy);
                    Jalvador.HMIClient.Inspector.InspectorForm.AddExecuteLogMsg(m_Function.Description, 3);
                }
            }
            catch (TGDRuntimeException ex)
            {
                if (ex.SourceObject == null)
                    throw new TGDRuntimeException(sender, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Passes -1 as end, which FromExpression reads as "to the end of the string". The cast
        /// holds because FromExpression returns a new FunctionCallHandler.
        /// </summary>
        internal static FunctionCallHandler FromString(string expr, int start, ComponentMetadata owner,
                                                    UInt32 extraTimeout)
        {
            return (FunctionCallHandler)FromExpression(expr, start, -1, owner, extraTimeout);
        }

        internal static EventHandlerBase FromExpression(string expr, int start, int end,
                                                 ComponentMetadata owner, UInt32 extraTimeout)
        {
            IDataPoint pFunc = null;
            // end is an exclusive absolute index, so the parsed length is end minus start.
            // Example: "F(1)" with start 0 and end -1 parses all 4 characters.
            int len = end < 0 ? expr.Length : end;
            if (start < expr.Length)
            {
                pFunc = Operation.ParseExpression(expr, start, len - start, owner, true, extraTimeout);
            }
            // A start at or past the end of the string, or an expression that does not parse,
            // raises a parse error instead of building a handler with no function.
            if (pFunc == null)
                TGDParseException.ThrowCannotParseExpression(expr, start, owner);

            return new FunctionCallHandler { m_Function = pFunc };
        }
    }

    /// <summary>
    /// Turns raw action text into handlers, first rewriting the older "VS;" command form into
    /// assignment text.
    /// </summary>
    static class EventActionParser
    {
        /// <summary>
        /// Rewrites "VS;AXIS:&lt;var&gt;:&lt;id&gt;;&lt;value&gt;" to "&lt;var&gt;
        /// AXIS(&lt;id&gt;)=&lt;value&gt;", and "VS;SYSTEM:&lt;name&gt;;&lt;value&gt;" to
        /// "&lt;name&gt;=&lt;value&gt;". Example: "VS;AXIS:X:3;5" gives "X AXIS(3)=5". Any other
        /// text returns null. The builder is cleared first, so it can be reused between calls.
        /// </summary>
        private static string ParseOldFmt(string expr, StringBuilder b)
        {
            b.Length = 0;
            int len = expr.Length;

            int idx = expr.IndexOf(';');
            if (idx > 0 && expr.StartsWith("VS;", StringComparison.OrdinalIgnoreCase))
            {
                // idEnd is the semicolon that ends the command part; everything after it is taken
                // as the assigned value.
                int idEnd = expr.IndexOf(';', idx + 1);
                if (idEnd > 0)
                {
                    if (String.Compare(expr, 3, "AXIS:", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        int varEnd = expr.IndexOf(':', 8);
                        if (varEnd > 0)
                        {
                            b.Append(expr, 8, varEnd - 8);
                            b.Append(" AXIS(");
                            b.Append(expr, varEnd + 1, idEnd - varEnd - 1);
                            b.Append(")=");
                            b.Append(expr, idEnd + 1, len - idEnd - 1);
                            return b.ToString();
                        }
                    }
                    if (String.Compare(expr, 3, "SYSTEM:", 0, 7, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        int varEnd = idEnd;
                        if (varEnd > 0)
                        {
                            b.Append(expr, 10, idEnd - 10);
                            b.Append('=');
                            b.Append(expr, idEnd + 1, len - idEnd - 1);
                            return b.ToString();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// this form of the parser is sometimes passed a stringbuilder to use as a temporary
        /// </summary>
        public static EventHandlerBase Parse(string expr, ref StringBuilder b)
        {
            if (String.IsNullOrEmpty(expr))
                return null;

            if (b == null) b = new StringBuilder();
            string translated = ParseOldFmt(expr, b);
            if (translated == null) translated = expr;

            return null;
        }
    }

    #endregion
}
