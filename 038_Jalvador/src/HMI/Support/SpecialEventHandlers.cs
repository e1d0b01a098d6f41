/*
 * Each handler class here turns the bracketed argument text of one script event into an object
 * that acts when the event fires: it switches pages, evaluates exec data, opens the page's popup
 * keyboard for a text box, or positions and shows a panel. The static FromExpression or FromString
 * methods take an expression string with start/end indices. They check the argument count and
 * form, throwing TGDParseException on bad input, then call a constructor that looks up page,
 * control or panel references against the owner. Resolve then finishes any dynamic sub-expression.
 * The execute overrides run the action through EventHandlerBase.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Holds either a constant page name, checked when the script is loaded, or an expression that
    /// is evaluated on every event. The constructor fills one of the two.
    /// </summary>
    class GotoPageEventHandler : EventHandlerBase, ITGDResolvable
    {
        /// <summary>
        /// Set for the bare-word and quoted forms. If it is null, m_PageNameExpr supplies the name
        /// at run time.
        /// </summary>
        string m_constPageName;
        IDataPoint m_PageNameExpr;
        PageManager m_PageManager;
        /// <summary>
        /// A negative len means "to the end of expr". The span is trimmed before its form is
        /// tested, so surrounding spaces do not push it into the expression branch.
        /// </summary>
        public GotoPageEventHandler(string expr, int start, int len, ComponentMetadata owner, uint extraTimeout)
        {
            m_PageManager = owner.Page.Manager;
            if (len < 0)
                len = expr.Length - start;
            Utilities.TrimSpaces(expr, ref start, ref len);
            // DetectWord reaching exactly start + len means the whole span is one word. For
            // example, with expr "Page3", start 0 and len 5, it returns 5, so the name is Page3.
            if (ExprParser.DetectWord(expr, start, len) == start + len) // Simple word, treat as page name literal
            {
                m_constPageName = expr.Substring(start, len);
            }
            else if (expr[start] == ExprParser.DoubleQuoteChar
                && expr[start + len - 1] == ExprParser.DoubleQuoteChar
                && ExprParser.DetectWord(expr, start+1, len-2) == start + len - 1)
            {
                // For a quoted span such as "\"Page3\"" (start 0, len 7), the inner word check
                // runs from 1 for 5 characters and must end at 6. The quotes are stripped, giving
                // Page3.
                m_constPageName = expr.Substring(start + 1, len - 2);
            }
            else
            {
                // Anything that is not one plain or quoted word, for example an indexed lookup, is
                // parsed as an expression and converted to a string on each execute.
                m_PageNameExpr = Operation.ParseExpression(expr, start, len, owner, false, extraTimeout);
                if (m_PageNameExpr == null)
                    TGDParseException.ThrowBadArgumentList(expr, owner);
            }

            // Only constant names can be checked up front. A missing page then fails at load time
            // instead of when the event fires.
            if (m_constPageName != null && !m_PageManager.HasPage(m_constPageName))
                throw new TGDParseException(owner, "GotoPage page not found: {0}", m_constPageName);
        }

        public static  EventHandlerBase FromExpression(string expr, int start, int end, ComponentMetadata owner, uint extraTimeout)
        {
            // The result is used as the length of the bracketed argument text counted from start.
            // Zero or less means there is no argument and the call is rejected.
            int inBracket = ExprParser.GetBracketContent(expr, start, end - start);
            if (inBracket <= 0)
                TGDParseException.ThrowBadArgumentList(expr, owner);
            end = start + inBracket;

            //Simple/Static version is like this Screen.GotoPage(MyScreen3), where the page name is (hard-coded) constant
            //More complex Dynamic version is like this c['MyDynPageName'].GotoPage(MyScreen3), where MyScreen3 depends on other condition
            int comma = Utilities.MatchCommaInBracket(expr, start, end - start, true);
            // GotoPage takes exactly one argument, so a comma at bracket level is an error.
            if (comma >= 0)
                TGDParseException.ThrowBadArgumentList(expr, owner);

            int exprStart = start;
            int exprLen = end - start;
            
            return new GotoPageEventHandler(expr, exprStart, exprLen, owner, extraTimeout);
        }

        #region EventHandlerBase override
        protected override void execute(object sender, EventArgs e)
        {
            TelteRix.WriteLine("handling GotoPage event");
            int dummy;
            // The expression is re-evaluated on every event, so the target page can change between
            // events. The session ID that GetValue returns is not used.
            m_PageManager.SelectByName(m_PageNameExpr != null ? m_PageNameExpr.GetValue(out dummy).ToString() : m_constPageName);
        }
        #endregion EventHandlerBase override
        #region ITGDResolvable
        /// <summary>
        /// Only the dynamic name expression can need resolving. A constant page name was already
        /// checked in the constructor.
        /// </summary>
        public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            ITGDResolvable iExpr = m_PageNameExpr as ITGDResolvable;
            if (iExpr != null && !iExpr.IsResolved)
                iExpr.Resolve(context, owner);
        }

        public bool IsResolved
        {
            get
            {
                ITGDResolvable iExpr = m_PageNameExpr as ITGDResolvable;
                // With no resolvable expression (the constant form), the handler counts as
                // resolved.
                return iExpr == null || iExpr.IsResolved;
            }
        }
        #endregion ITGDResolvable
        #region ITGDExecutable
        public string Description
        {
            get
            {
                return string.Format("GotoPage: {0}",
                        m_constPageName != null ? m_constPageName : (m_PageNameExpr == null ? "<null>" : m_PageNameExpr.Description));
            }
        }
        #endregion ITGDExecutable
    }

    /// <summary>
    /// event handler of executable String. e.g:
    /// <ON@This><EXEC("C:/Program Files/Notepad.exe", SW_SHOW)>
    /// </summary>
    class ExecEventHandler : EventHandlerBase
    {
        /// <summary>
        /// Built with length -1, so it covers execString from start to its end.
        /// </summary>
        MCExecData m_Exec;

        public ExecEventHandler(string execString, int start, ComponentMetadata owner, uint extraTimeout)
        {
            m_Exec = new MCExecData(execString, start, -1, false, owner, extraTimeout);
        }

        #region EventHandlerBase override
        protected override void execute(object sender, System.EventArgs e)
        {
            int dummy;
            // The handler's only effect is this GetValue call on the exec data. Its result and
            // session ID are discarded.
            m_Exec.GetValue(out dummy);
        }
        #endregion EventHandlerBase override
    }

    /// <summary>
    /// Opens the page's shared popup keyboard with a given style for a target text box. The target
    /// is either the owner itself, when the owner is a TextBoxBase, or a control named in the
    /// second argument.
    /// </summary>
    class OpenKeypadEventHandler : EventHandlerBase, ITGDResolvable
    {

        // popup keyboard instance, that is the same for every Open Keypad event on one Page
        TVBVirtKeyBoard m_PopupKeyBoard;

        // textbox control that popup keyboard was called for
        ControlReference m_ControlRef;

        // keyboard style to popup
        string m_Style;

        /// <summary>
        /// The index check runs even when the owner is a text box and the name span is never used.
        /// </summary>
        internal OpenKeypadEventHandler(String inputType, string expr, int startCtrlName, int lenCtrlName, ComponentMetadata owner, uint extraTimeout)
        {
            if (startCtrlName < 0 || startCtrlName >= expr.Length)
                throw new ArgumentOutOfRangeException("startCtrlName");

            int len = lenCtrlName;
            if (len < 0)
                len = expr.Length - startCtrlName;

            m_PopupKeyBoard = owner.Page.PopupKeyboard;

            m_Style = inputType;

            // When the owner is a text box, the keyboard always targets it and the control-name
            // span is ignored.
            TextBoxBase ctrlTextbox = owner.Component as TextBoxBase;
            if (ctrlTextbox != null)
            {
                m_ControlRef = new ControlReference(null, ctrlTextbox, owner);
            }
            else
            {
                // The named control is kept as a reference and evaluated at execute time, not
                // looked up once here.
                m_ControlRef = ControlReference.FromString(expr, startCtrlName, len, owner, extraTimeout);

                if (m_ControlRef == null)
                    TGDParseException.ThrowReferencedItemNotFound(expr.Substring(startCtrlName, len), owner);
            }
        }

        /// <summary>
        /// Accepts (style) or (style, control). For the argument text  "Alpha" , Txt1  the style
        /// becomes Alpha after trimming spaces and quotes, and the control text becomes Txt1.
        /// </summary>
        public static EventHandlerBase FromExpression(string expr, int start, int end, ComponentMetadata owner, uint extraTimeout)
        {
            if (start < 0 || start >= expr.Length)
                throw new ArgumentOutOfRangeException("start");
            if (end < 0 || end > expr.Length)
                throw new ArgumentOutOfRangeException("end");

            int inBracket = ExprParser.GetBracketContent(expr, start, end - start);

            if (inBracket <= 0)
                TGDParseException.ThrowBadArgumentList(expr, owner);
            end = start + inBracket;

            TextBoxBase CtrlTextbox = owner.Component as TextBoxBase;
            int comma = Utilities.MatchCommaInBracket(expr, start, end - start, true);
            // Without a comma there is no control argument, so the owner must itself be a text box
            // to serve as the target.
            if (comma < 0 && CtrlTextbox == null) // the same as LCD case, component must be textbox if no parameters are provided
                TGDParseException.ThrowBadArgumentList(expr, owner);

            int inputTypeStart = start;
            // The style runs up to the comma, or to end when there is none.
            int inputTypelen = (comma >= 0 ? comma : end) - start;

            // parse keyboard style and remove quotes if any
            Utilities.TrimSpaces(expr, ref inputTypeStart, ref inputTypelen);
            Utilities.TrimChar(expr, ref inputTypeStart, ref inputTypelen, ExprParser.DoubleQuoteChar);

            string parsedInputType = expr.Substring(inputTypeStart, inputTypelen);

            // only 2 parameters are accepted, so if has comma, there should be only one
            if (comma >= 0)
            {
                // A comma after the first one would be a third argument, which is rejected.
                int secondComma = Utilities.MatchCommaInBracket(expr, comma + 1, end - comma - 1, true);
                if (secondComma >= 0)
                {
                    TGDParseException.ThrowBadArgumentList(expr, owner);
                }
            }

            //parse control details
            int ctrlStart = comma + 1;
            // With no comma, comma + 1 is 0, so the span runs from the start of expr. The
            // constructor only uses it when the owner is not a text box.
            int ctrlLen = end - ctrlStart;
            Utilities.TrimSpaces(expr, ref ctrlStart, ref ctrlLen);

            return new OpenKeypadEventHandler(parsedInputType, expr, ctrlStart, ctrlLen, owner, extraTimeout);
        }

        #region EventHandlerBase override
        protected override void execute(object sender, System.EventArgs e)
        {
            int dummy;
            // The reference is evaluated when the event fires. If it does not give a Control, the
            // event is logged and ignored rather than thrown.
            Control targetCtrl = m_ControlRef.GetValue(out dummy) as Control;
            if (targetCtrl == null)
            {
                TelteRix.WriteLine("KeyPad target control '{0}' is unresolved", m_ControlRef.Description);
                return;
            }
            // Failures while showing the keyboard are logged and swallowed, so the event source
            // never sees them.
            try
            {
                m_PopupKeyBoard.DisplayFor(targetCtrl, m_Style);
            }
            catch (Exception ex)
            {
                TelteRix.WriteLine("Error '{0}' handling OpenKeypadEventHandler execution", ex.Message);
            }
        }

        #endregion EventHandlerBase override
        #region ITGDResolvable
        public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            // Only a dynamic part of the control reference needs resolving. A reference without
            // one counts as resolved.
            ITGDResolvable iCtrl = m_ControlRef.DynamicValue as ITGDResolvable;
            if (iCtrl != null && !iCtrl.IsResolved)
                iCtrl.Resolve(context, owner);
        }

        public bool IsResolved
        {
            get
            {
                ITGDResolvable iCtrl = m_ControlRef.DynamicValue as ITGDResolvable;
                return iCtrl == null || iCtrl.IsResolved;
            }
        }
        #endregion ITGDResolvable
        #region ITGDExecutable
        public string Description
        {
            get
            {
                return string.Format("OpenKeypadEventHandler, ControlName={0}, Style={1}",
                        m_ControlRef.Description, m_Style);
            }
        }
        #endregion ITGDExecutable
    }

    /// <summary>
    /// <Popup(panel,behavior,hzalign;vzalign;x;y)><Popup(mypanel,PBButton,Closepanel,bottom right,300,300)>
    /// </summary>
    class OpenPopupEventHandler : EventHandlerBase
    {
        /// <summary>
        /// The panel reference is evaluated on each execute. FromString reads the
        /// semicolon-separated form and FromExpression the comma-separated form; both fill the
        /// location, dock and align fields through an object initializer.
        /// </summary>
        IDataPoint m_Panel;
        ComponentMetadata m_Owner;

        /// <summary>
        /// In Menu mode with a dock side, this is an offset added to the docked position. Otherwise
        /// it is the panel's position in its parent's client coordinates.
        /// </summary>
        Point m_Location;
        /// <summary>
        /// True only when the script gave both coordinates. Exactly zero or two are accepted.
        /// </summary>
        bool m_hasLocation;
        /// <summary>
        /// The side of the sender control the menu is placed against. Zero skips docking, but both
        /// parsers default it to Right.
        /// </summary>
        AnchorStyles m_Dock;
        /// <summary>
        /// Only the Left bit (for Top/Bottom docking) or the Top bit (for Left/Right docking) is
        /// tested. Any other value aligns the far edges.
        /// </summary>
        AnchorStyles m_Align;
        public TVBPanel.PanelBehavior m_Mode;
        public OpenPopupEventHandler(IDataPoint panel, TVBPanel.PanelBehavior mode, ComponentMetadata owner)
        {
            m_Panel = panel;
            m_Align = m_Dock = 0;
            m_Mode = mode;
            m_Owner = owner;
        }

        /// <summary>
        /// Evaluates the reference on every read, so it can give a different panel, or null, each
        /// time.
        /// </summary>
        public TVBPanel Panel { get { int dummy;  return m_Panel.GetValue(out dummy) as TVBPanel; } }

        delegate void OpenPopupDelegate(OpenPopupEventHandler This, object sender, TVBPanel panel);
        /// <summary>
        /// One static delegate serves every instance: the handler is passed as the This argument,
        /// so Control.Invoke can marshal OpenPopupCore onto the panel's UI thread.
        /// </summary>
        static OpenPopupDelegate s_OpenPopupDelegate = (This, sender, p) => This.OpenPopupCore(sender, p);

        /// <summary>
        /// Works out where the panel goes, sets its behavior, and shows it. Docking applies only in
        /// Menu mode when the sender is a Control. The position falls back to the explicit
        /// location, or to centering for message boxes. If neither applies, the panel keeps its
        /// current Location.
        /// </summary>
        void OpenPopupCore(object sender, TVBPanel panel)
        {
            Control senderctrl = sender as Control;
            Point displayLocation = m_Location;          
            bool locationSet = m_hasLocation;

            if (m_Dock != 0 && senderctrl != null && m_Mode == TVBPanel.PanelBehavior.Menu)
            {
                locationSet = true;
                switch (m_Dock)
                {
                    // Example: a sender of 80x30 at screen (100,200), docked Bottom and aligned
                    // Left, gives (0,30), which is (100,230) on screen. Without Left, x becomes 80
                    // - panel.Width so the right edges line up.
                    case AnchorStyles.Bottom: displayLocation = senderctrl.PointToScreen(new Point((m_Align & AnchorStyles.Left) != 0 ? 0 : senderctrl.Width - panel.Width, senderctrl.Height)); break;
                    case AnchorStyles.Top: displayLocation = senderctrl.PointToScreen(new Point((m_Align & AnchorStyles.Left) != 0 ? 0 : senderctrl.Width - panel.Width, -panel.Height)); break;
                    case AnchorStyles.Left: displayLocation = senderctrl.PointToScreen(new Point(-panel.Width, (m_Align & AnchorStyles.Top) != 0 ? 0 : senderctrl.Height - panel.Height)); break;
                    case AnchorStyles.Right: displayLocation = senderctrl.PointToScreen(new Point(senderctrl.Width, (m_Align & AnchorStyles.Top) != 0 ? 0 : senderctrl.Height - panel.Height)); break;
                    case AnchorStyles.Top | AnchorStyles.Bottom:
                        break;
                }

                // The script coordinates act as an offset from the docked point. For example,
                // (5,10) moves (100,230) to (105,240).
                if (m_hasLocation)
                {
                    displayLocation.X += m_Location.X;
                    displayLocation.Y += m_Location.Y;
                }

                // The docked point is computed in screen coordinates and must be converted to the
                // parent's client coordinates before it is assigned to Location.
                displayLocation = panel.Parent.PointToClient(displayLocation);

            }

            // A message box with no explicit location is centered in its parent. For example, a
            // 200x100 panel in an 800x600 parent goes to (300,250).
            if (m_Mode == TVBPanel.PanelBehavior.MessageBox
                && !m_hasLocation)
            {
                Control parent = panel.Parent;
                displayLocation.X = (parent.Width - panel.Width) / 2;
                displayLocation.Y = (parent.Height - panel.Height) / 2;
                locationSet = true;
            }

            if (locationSet)
                panel.Location = displayLocation;

            panel.Behavior = m_Mode;
            Utilities.SetWindowVisible(panel, false);
            panel.Visible = true;
            // Control.Update repaints the newly shown panel at once instead of waiting for the
            // message loop.
            panel.Update();
        }



        protected override void execute(object sender, EventArgs e)
        {
            TelteRix.WriteLine("handling OpenPopupEvent event");
            int dummy;
            // The panel is resolved when the event fires. A reference that does not give a
            // TVBPanel is an error at run time, not at load time.
            TVBPanel paneltoOpen = m_Panel.GetValue(out dummy) as TVBPanel;
            if (paneltoOpen == null)
                throw new TGDRuntimeException(null, "Cannot resolve panel name: {0}", m_Panel.Description);
            if (paneltoOpen.InvokeRequired)
            {
                paneltoOpen.Invoke(s_OpenPopupDelegate, this, sender, paneltoOpen); // make it sync to get those TGDRuntimeException uncaught in another thread
                return;
            }
            else
            {
                OpenPopupCore(sender, paneltoOpen);
            }
        }



        /// <summary>
        /// Skips leading spaces, then matches BOTTOM, RIGHT, TOP or LEFT without regard to case.
        /// parsed counts the spaces plus the word. For example, "  top;" with length 6 gives Top
        /// and parsed 5, which is at most 6, so the result is true.
        /// </summary>
        internal static Boolean ParseAnchor(string expr, int start, int length, out AnchorStyles anchor, out int parsed)
        {
            int spaces = Utilities.CountSpaces(expr, start, length),
                nonspaces;
            int Start = start + spaces;
            int End = start + length;
            if (Start < End && char.IsLetter(expr[Start]))
            {
                if (Utilities.MatchWord(expr, Start, "BOTTOM", StringComparison.OrdinalIgnoreCase))
                {
                    anchor = AnchorStyles.Bottom;
                    // The word must fit within length. A match that runs past the span gives false
                    // even though anchor is set.
                    return (parsed = spaces + "BOTTOM".Length) <= length;
                }
                if (Utilities.MatchWord(expr, Start, "RIGHT", StringComparison.OrdinalIgnoreCase))
                {
                    anchor = AnchorStyles.Right;
                    return (parsed = spaces + "RIGHT".Length) <= length;
                }
                if (Utilities.MatchWord(expr, Start, "TOP", StringComparison.OrdinalIgnoreCase))
                {
                    anchor = AnchorStyles.Top;
                    return (parsed = spaces + "TOP".Length) <= length;
                }
                if (Utilities.MatchWord(expr, Start, "LEFT", StringComparison.OrdinalIgnoreCase))
                {
                    anchor = AnchorStyles.Left;
                    return (parsed = spaces + "LEFT".Length) <= length;
                }
            }
            // Failure always writes Left and 0. A caller that passes its default variable as the
            // out argument loses that default.
            anchor = AnchorStyles.Left;
            parsed = 0;
            return false;
        }

        // <Popup(panel,behaviour,hzalign;vzalign;x;y)>. For example, menu can be opened relative to the right side, the panel is aligned at the left side of the parent: <Popup(popmenu,menu,RIGHT;BOTTOM)>
        internal static OpenPopupEventHandler FromString(String expr, int start, TVBPanel.PanelBehavior mode, ComponentMetadata owner, UInt32 extraTimeout)
        {
            // Form is name;dock;align;x y. Tracing "popmenu;RIGHT;BOTTOM;10 20" in Menu mode: the
            // name ends at 7, RIGHT moves loc to 13, BOTTOM moves it to 20, and after that ';' the
            // numbers 10 and 20 give dock Right, align Bottom and location (10,20).
            int end = expr.Length;   // Assume no enclosing '(' or ')' characters are present in the ctrlString.
            int dummy;
            // The panel name ends at the first ';' after start, or at the end of expr when there
            // is none.
            int ctrlnameend = expr.IndexOf(';', start);    // check if there is a ';' symbol in the ctrlString to separate ctrl name and location
            if (ctrlnameend < 0)
                ctrlnameend = end;
            int namelen = ctrlnameend - start;
            IDataPoint panelRef = ControlReference.FromString(expr, start, namelen, owner, extraTimeout);

            if (panelRef == null)
                TGDParseException.ThrowReferencedItemNotFound(expr.Substring(start, namelen), owner);

            AnchorStyles dock = AnchorStyles.Right;
            AnchorStyles align = AnchorStyles.Top;
            int loc = ctrlnameend;    // does not check for is '(' and ')' characters in the expr.
                                      // i.e. it assumes that it has been previously trimmed or checked.
            if (mode == TVBPanel.PanelBehavior.Menu)
            {
                // Menu mode needs a ';' after the name and at least one character after it.
                if (loc + 1 >= end || expr[loc] != ';')
                    TGDParseException.ThrowBadArgumentList(expr, owner);
                ++loc;  // accept separator
                // If the dock word does not parse, loc stays on the character after the separator.
                // That character must then be ';' or the list is rejected.
                if (ParseAnchor(expr, loc, end - loc, out dock, out dummy))
                {
                    loc += dummy;
                    AnchorStyles parsedAlign;
                    // The align word is optional. If it is not there, align keeps its default of
                    // Top.
                    if (loc < end && expr[loc] == ';' && ParseAnchor(expr, loc + 1, end - loc - 1, out parsedAlign, out dummy))
                    {
                        align = parsedAlign;
                        loc += 1 + dummy;
                    }
                }
            }
            int[] point = new int[2];
            int numParse = 0;
            // In every mode, text left after the name and anchors must start with ';' and is read
            // as space-separated integers.
            if (loc < end)                    // iff some more chars remain.
            {
                if (expr[loc] != ';')
                    TGDParseException.ThrowBadArgumentList(expr, owner);
                if (++loc < end)
                {
                    // Parse point parameter

                    for (; loc < end; )
                    {
                        loc += Utilities.CountSpaces(expr, loc, end - loc);   // Discard parsed spaces
                        // Reading stops after two numbers. Text after the second number is not
                        // examined.
                        if (loc >= end || numParse == 2)
                            break;
                        try
                        {
                            int numlen = Utilities.CountNonSpaces(expr, loc, end - loc);
                            point[numParse++] = Int32.Parse(expr.Substring(loc, numlen));
                            loc += numlen;  // Parsed till non space
                        }
                        catch
                        {
                            TGDParseException.ThrowBadArgumentList(expr, owner);
                        }
                    }
                    // One coordinate on its own is rejected. It must be none or both.
                    if (numParse != 0 && numParse != 2) TGDParseException.ThrowBadArgumentList(expr, owner);
                }
            }
            // Without coordinates the location is (0,0), but m_hasLocation stays false so
            // OpenPopupCore does not use it.
            return new OpenPopupEventHandler(panelRef, mode, owner) { m_hasLocation = numParse != 0, m_Location = new System.Drawing.Point(point[0], point[1]), m_Dock = dock, m_Align = align };
        }

        /// <summary>
        /// Comma form: panel, then in Menu mode optionally a quoted dock and a quoted align, then
        /// optionally x and y. For example, pm,"BOTTOM","LEFT",5,10 gives dock Bottom, align Left
        /// and location (5,10).
        /// </summary>
        internal static EventHandlerBase FromExpression(string expr, int start, int end, TVBPanel.PanelBehavior mode, ComponentMetadata owner, uint extraTimeout)
        {
            int inBracket = ExprParser.GetBracketContent(expr, start, end - start);
            IDataPoint panelRef = null;

            if (inBracket <= 0)
                TGDParseException.ThrowBadArgumentList(expr, owner);
            end = start + inBracket;

            // nameEnd is the first bracket-level comma, or negative when the panel is the only
            // argument.
            int nameEnd = Utilities.MatchCommaInBracket(expr, start, end - start, true);
            
            // A comma right at start means an empty panel name.
            if (nameEnd == start)
                TGDParseException.ThrowBadArgumentList(expr, owner);
            
            int nameStart = start;
            int nameLen = (nameEnd > start ? nameEnd : end) - start;

            panelRef = ControlReference.FromString(expr, start, nameLen, owner, extraTimeout);
            if (panelRef == null)
                TGDParseException.ThrowReferencedItemNotFound(expr.Substring(nameStart, nameLen), owner);

            AnchorStyles dock = AnchorStyles.Right;
            AnchorStyles align = AnchorStyles.Top;
            int x=0, y=0, coordCount=0;
            // After this call nameLen is 0 if there is no further argument. Every later branch
            // tests that.
            MoveToNextParam(expr, end, ref nameEnd, ref nameStart, ref nameLen, owner);
            if (nameLen > 0)
            {
                // Outside Menu mode no anchors are read. A quoted argument then reaches
                // Int32.Parse, fails, and is reported as a bad list.
                if (mode == TVBPanel.PanelBehavior.Menu) // check for docking and alignment
                {
                    int dnameStart = nameStart;
                    int dnameLen = nameLen;
                    Utilities.TrimSpaces(expr, ref dnameStart, ref dnameLen);

                    // Anchors must be quoted. An unquoted argument is tried as the x coordinate
                    // instead.
                    if (ExprParser.IsQuotedString(expr, dnameStart, dnameLen)) // dock is stored as string
                    {
                        dnameStart += 1;
                        dnameLen -= 2;

                        int nameParsed;
                        if (ParseAnchor(expr, dnameStart, dnameLen, out dock, out nameParsed)) // so this check for argument expected to be dock
                        {
                            MoveToNextParam(expr, end, ref nameEnd, ref nameStart, ref nameLen, owner);

                            if (nameLen > 0)
                            {
                                dnameStart = nameStart;
                                dnameLen = nameLen;
                                Utilities.TrimSpaces(expr, ref dnameStart, ref dnameLen);

                                if (ExprParser.IsQuotedString(expr, dnameStart, dnameLen))   // alignment is stored as string
                                {
                                    dnameStart += 1;
                                    dnameLen -= 2;

                                    if (ParseAnchor(expr, dnameStart, dnameLen, out align, out nameParsed)) // alignment argument was also parsed
                                    {
                                        MoveToNextParam(expr, end, ref nameEnd, ref nameStart, ref nameLen, owner);
                                    }
                                }
                            }
                        }
                    }
                }

                // No trimming is needed here because Int32.Parse with default styles accepts
                // leading and trailing white space. Any parse failure becomes a bad argument list.
                if (nameLen > 0)
                {
                    try
                    {
                        x = Int32.Parse(expr.Substring(nameStart, nameLen));
                        ++coordCount;

                        MoveToNextParam(expr, end, ref nameEnd, ref nameStart, ref nameLen, owner);
                        if (nameLen > 0)
                        {
                            y = Int32.Parse(expr.Substring(nameStart, nameLen));
                            ++coordCount;

                            MoveToNextParam(expr, end, ref nameEnd, ref nameStart, ref nameLen, owner);
                            if (nameLen > 0)
                                TGDParseException.ThrowBadArgumentList(expr, owner);
                        }
                    }
                    catch
                    {
                        TGDParseException.ThrowBadArgumentList(expr, owner);
                    }
                }

                // As in FromString, exactly zero or two coordinates are allowed.
                if (coordCount != 0 && coordCount != 2)
                    TGDParseException.ThrowBadArgumentList(expr, owner);

            }

            return new OpenPopupEventHandler(panelRef, mode, owner) { m_hasLocation = coordCount != 0, m_Location = new Point(x, y), m_Dock = dock, m_Align = align };
        }

        /// <summary>
        /// Moves to the argument after commaPos. commaPos &gt; paramStart signals that one follows.
        /// When the last argument has been consumed (commaPos negative), it sets paramLen to 0 and
        /// commaPos to -1, which callers read as "no more arguments".
        /// </summary>
        static void MoveToNextParam(string expr, int end, ref int commaPos, ref int paramStart, ref int paramLen, ComponentMetadata owner)
        {
            if (commaPos > paramStart)
            {
                paramStart = commaPos+1;
                if (paramStart < end)
                {
                    commaPos = Utilities.MatchCommaInBracket(expr, paramStart, end - paramStart, true);
                    // An empty argument between two commas is rejected.
                    if (commaPos == paramStart)
                        TGDParseException.ThrowBadArgumentList(expr, owner);

                    paramLen = (commaPos > paramStart ? commaPos : end) - paramStart;
                }
                else
                {
                    // A trailing comma with nothing after it is rejected.
                    TGDParseException.ThrowBadArgumentList(expr, owner);
                }
            }
            else
            {
                commaPos = -1;
                paramLen = 0;
            }
        }
    }
}
