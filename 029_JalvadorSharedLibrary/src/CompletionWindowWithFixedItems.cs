/*
 * Provides an AvalonEdit completion popup, the completion item used for controller tokens, and a
 * search that finds the function call around a position in a BASIC line. The window hosts a
 * CompletionListWithFixedItems and listens to the editor's TextArea. Caret moves re-filter the
 * list using the text between StartOffset and the caret, and may close the window. Selection
 * changes show the item's Description in a tooltip. An insertion request closes the window and
 * then calls the item's Complete on that offset range. FindFunctionFromPos scans backwards to find
 * a known function name, then forwards from it to find where its parameters end and how many there
 * are.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System.Windows.Input;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Classic Intellisense CompletionWindow.
    /// </summary>
    public class CompletionWindowWithFixedItems : CompletionWindowBase
    {
        #region Fields

        /// <summary>
        /// The window's Content; the constructor subscribes to its InsertionRequested and
        /// SelectionChanged events.
        /// </summary>
        private readonly CompletionListWithFixedItems completionList = new CompletionListWithFixedItems();
        /// <summary>
        /// Set to null in OnClosed, which is why every handler that touches it checks for null
        /// first.
        /// </summary>
        private System.Windows.Controls.ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Holds the element that had mouse capture when the window became visible; that capture is
        /// released unless it is this window.
        /// </summary>
        private IInputElement oldMouseCapture;

        #endregion

        public CompletionListWithFixedItems CompletionList
        {
            get { return completionList; }
        }

        /// <summary>
        /// Loads the XAML resource dictionary once per type and merges it into the application
        /// resources, where the constructor's SetResourceReference lookup searches. This needs
        /// Application.Current to exist when the class is first used.
        /// </summary>
        static CompletionWindowWithFixedItems()
        {
            var dic = (ResourceDictionary)Application.LoadComponent(new Uri("/JalvadorSharedLibrary;component/CodeCompletion/CompletionListWithFixedItems.xaml", UriKind.RelativeOrAbsolute));
            Application.Current.Resources.MergedDictionaries.Add(dic);
        }

        /// <summary>
        /// A null styleKeyCompletionList leaves the list's style untouched. Otherwise the style is
        /// bound as a resource reference, so it resolves dynamically from the merged resources.
        /// </summary>
        public CompletionWindowWithFixedItems(TextArea textArea, string styleKeyCompletionList = "CompletionListWithFixedItems_Style")
            : base(textArea, false)
        {
            this.CloseAutomatically = true;
            this.SizeToContent = SizeToContent.Height;
            this.MaxHeight = 300;
            this.Width = 175;

            if (styleKeyCompletionList != null)
                this.CompletionList.SetResourceReference(StyleProperty, styleKeyCompletionList);

            this.Content = this.completionList;
            this.MinHeight = 15;
            this.MinWidth = 30;

            // The description tooltip opens to the right of the window rather than under the
            // mouse.
            toolTip.PlacementTarget = this;
            toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            toolTip.Closed += ToolTip_Closed;

            completionList.InsertionRequested += CompletionList_InsertionRequested;
            completionList.SelectionChanged += CompletionList_SelectionChanged;

            AttachEvents();

            // On becoming visible, releases mouse capture held by any other element so that
            // element stops receiving all mouse input while the popup is shown.
            this.IsVisibleChanged += (o, e) =>
            {
                if (this.IsVisible)
                {
                    oldMouseCapture = Mouse.Captured;
                    if (oldMouseCapture != this && oldMouseCapture != null)
                        oldMouseCapture.ReleaseMouseCapture();
                }
            };

            // Returns keyboard focus to the editor after the popup closes.
            this.Closed += (o, e) =>
            {
                this.TextArea.Focus();
            };
        }

        /// <summary>
        /// Drops the description content once the tooltip closes, so the old item's text is not
        /// kept.
        /// </summary>
        void ToolTip_Closed(object sender, RoutedEventArgs e)
        {
            if (toolTip != null)
            {
                toolTip.Content = null;
            }
        }

        /// <summary>
        /// A null selection leaves the tooltip as it is. An item with no Description hides it; for
        /// ControllerTokenCompletionData, Description is null unless a non-blank description was
        /// passed in.
        /// </summary>
        void CompletionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (completionList != null && toolTip != null)
            {
                var item = completionList.SelectedItem;
                if (item == null) return;

                var lltt = item.Description;
                if (lltt != null)
                {
                    toolTip.Content = lltt;
                    toolTip.IsOpen = true;
                }
                else
                {
                    toolTip.IsOpen = false;
                }
            }
        }
        /// <summary>
        /// Gets / Sets whether the completion window should close automatically.
        /// The default value is true.
        /// </summary>
        public bool CloseAutomatically { get; set; }

        /// <summary>
        /// The window closes before Complete runs. The AnchorSegment covers StartOffset up to
        /// EndOffset. For example, StartOffset 10 and EndOffset 13 give a segment of length 3,
        /// which the item replaces with its text.
        /// </summary>
        void CompletionList_InsertionRequested(object sender, EventArgs e)
        {
            Close();
            var item = completionList.SelectedItem;
            if (item != null)
                item.Complete(this.TextArea, new AnchorSegment(this.TextArea.Document, this.StartOffset, this.EndOffset - this.StartOffset), e);
        }

        #region Event Handler
        /// <summary>
        /// Called once from the constructor; DetachEvents removes exactly these three handlers.
        /// </summary>
        private void AttachEvents()
        {
            this.TextArea.Caret.PositionChanged += CaretPositionChanged;
            this.TextArea.MouseWheel += TextArea_MouseWheel;
            this.TextArea.PreviewTextInput += TextArea_PreviewTextInput;
        }

        /// <summary>
        /// Unhooks the editor events before the base cleanup, so a closed window no longer reacts
        /// to caret, wheel or typing.
        /// </summary>
        protected override void DetachEvents()
        {
            this.TextArea.Caret.PositionChanged -= CaretPositionChanged;
            this.TextArea.MouseWheel -= TextArea_MouseWheel;
            this.TextArea.PreviewTextInput -= TextArea_PreviewTextInput;
            base.DetachEvents();
        }

        /// <summary>
        /// After base close handling, hides the tooltip and nulls it; later selection or tooltip
        /// events then do nothing.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (toolTip != null)
            {
                toolTip.IsOpen = false;
                toolTip = null;
            }
        }
        #endregion

        /// <summary>
        /// Keys the base class leaves unhandled go to the list.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled)
            {
                completionList.HandleKey(e);
            }
        }

        /// <summary>
        /// Re-raises text typed in the editor as a preview/bubble pair on this window. The editor's
        /// event is marked handled when the pair reports it was handled.
        /// </summary>
        private void TextArea_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = RaiseEventPair(this, PreviewTextInputEvent, TextInputEvent,
                                       new TextCompositionEventArgs(e.Device, e.TextComposition));
        }

        /// <summary>
        /// Wheel turns over the editor are re-raised on the list's scroll target, so the list
        /// scrolls instead of the editor.
        /// </summary>
        void TextArea_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = RaiseEventPair(GetScrollEventTarget(), PreviewMouseWheelEvent, MouseWheelEvent,
                                       new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta));
        }

        /// <summary>
        /// Falls back from the ScrollViewer to the ListBox and then to the list itself, whichever
        /// first is non-null.
        /// </summary>
        private UIElement GetScrollEventTarget()
        {
            if (completionList == null)
                return this;
            return completionList.ScrollViewer ?? completionList.ListBox ?? (UIElement)completionList;
        }

        /// <summary>
        /// Focus loss closes the window only when CloseAutomatically is set.
        /// </summary>
        protected override bool CloseOnFocusLost { get { return CloseAutomatically; } }

        /// <summary>
        /// Defaults to false, so a caret back at StartOffset normally clears the filter instead of
        /// closing.
        /// </summary>
        public bool CloseWhenCaretAtBeginning { get; set; }

        /// <summary>
        /// Keeps the filter in step with the caret. At StartOffset the window either closes or
        /// shows an unfiltered list. Outside StartOffset..EndOffset it closes if CloseAutomatically
        /// is set. Inside the range it filters by the trimmed text and closes when nothing, or only
        /// an exact match, is left.
        /// </summary>
        private void CaretPositionChanged(object sender, EventArgs e)
        {
            int offset = this.TextArea.Caret.Offset;
            if (offset == this.StartOffset)
            {
                if (CloseAutomatically && CloseWhenCaretAtBeginning)
                {
                    Close();
                }
                else
                {
                    completionList.SelectItem(string.Empty);
                }
                return;
            }
            if (offset < this.StartOffset || offset > this.EndOffset)
            {
                if (CloseAutomatically)
                {
                    Close();
                }
            }
            else
            {
                var document = this.TextArea.Document;
                if (document != null)
                {
                    // This first value is replaced in both branches below.
                    string text = document.GetText(this.StartOffset, this.EndOffset - this.StartOffset);
                    int startOffset = this.StartOffset;
                    // Skips leading whitespace, but never past the caret.
                    while (startOffset < offset && Char.IsWhiteSpace(document.GetCharAt(startOffset)))
                        startOffset++;

                    // For example, if the range holds only spaces before the caret, the list is
                    // filtered by an empty string.
                    if (startOffset >= offset) // search text empty
                    {
                        text = string.Empty;
                    }
                    else
                    {
                        // Walks back from the last character of the range over trailing
                        // whitespace, stopping at startOffset.
                        int endOffset = this.EndOffset - 1;
                        while (endOffset > startOffset && Char.IsWhiteSpace(document.GetCharAt(endOffset)))
                            endOffset--;

                        // Keeps the search text from ending before the caret. For a range 10 to 14
                        // holding " abc" with the caret at 14, startOffset becomes 11 and
                        // endOffset becomes 13, then is raised to 14, giving "abc".
                        if (endOffset < offset)
                            endOffset = offset;
                        text = document.GetText(startOffset, endOffset - startOffset);
                    }

                    completionList.SelectItem(text);
                    // When no items remain after filtering, there is nothing to complete.
                    if (!completionList.ListBox.HasItems)
                    {
                        this.Close();
                        return;
                    }
                    // A single remaining item whose ToString equals the search text, ignoring
                    // case, means the word is already complete, so the window closes.
                    if (completionList.ListBox.Items.Count == 1 && completionList.ListBox.SelectedItem != null
                        && string.Compare(completionList.ListBox.SelectedItem.ToString(), text, true) == 0)
                    {
                        this.Close();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Completion item for a TokenBase_t; Text, Content and ToString all return the token's _name.
    /// </summary>
    public class ControllerTokenCompletionData : ICompletionData
    {
        TokenBase_t _token;
        public TokenBase_t Token { get { return _token; } }

        /// <summary>
        /// Returns no image key, so items carry no icon.
        /// </summary>
        public System.Windows.ResourceKey ImageKey { get { return null; } }

        public string Text { get { return _token._name; } }
        /// <summary>
        /// Set only by the two-argument constructor. It stays null otherwise, which makes the
        /// window hide its tooltip.
        /// </summary>
        public object Description { get; }
        public object Content { get { return _token._name; } }

        double _priority;
        public double Priority { get { return _priority; } set { _priority = value; } }

        /// <summary>
        /// Selects the given segment and replaces it with Text; insertionRequestEventArgs is not
        /// used.
        /// </summary>
        public void Complete(TextArea textArea,
            ISegment completionSegment,
            EventArgs insertionRequestEventArgs)
        {
            textArea.Selection = Selection.Create(textArea, completionSegment);
            textArea.Selection.ReplaceSelectionWithText(Text);
        }
        public ControllerTokenCompletionData(TokenBase_t token)
        {
            _token = token;
        }

        public ControllerTokenCompletionData(TokenBase_t token, string description)
        {
            _token = token;
            // A null, empty or whitespace description leaves Description null.
            if (!string.IsNullOrWhiteSpace(description))
                Description = new TextBlockWithInlineStyling() { FormattedText = description };
        }

        public ICSharpCode.AvalonEdit.Highlighting.HighlightingColor Color { get; set; }

        /// <summary>
        /// Null when Color or its Foreground is null; otherwise the brush is taken with a null
        /// context.
        /// </summary>
        public Brush Foreground { get { return Color?.Foreground?.GetBrush(null); } }

        /// <summary>
        /// Orders items by Text using invariant culture and ignoring case, so "abs" and "ABS"
        /// compare equal. A null argument throws ArgumentNullException. It fits
        /// Comparison&lt;ICompletionData&gt;.
        /// </summary>
        public static int Compare(ICompletionData a, ICompletionData b)
        {
            if (a is null)
                throw new ArgumentNullException(nameof(a));
            if (b is null)
                throw new ArgumentNullException(nameof(b));
            return string.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The window's single-match check compares this name with the search text.
        /// </summary>
        public override string ToString()
        {
            return _token._name;
        }
    }

    /// <summary>
    /// Result of FindFunctionFromPos. All positions are character indices into the searched line.
    /// </summary>
    public class FunctionSearchResult
    {
        public IntellisenseItem Function { get; private set; }
        public int FoundAtPos { get; private set; }
        public int ParamStartPos { get; private set; }
        public int ParamEndPos { get; private set; }
        public int ParamCount { get; private set; }

        /// <summary>
        /// The parameter positions start at -1 to mean "not found yet"; FindFunctionFromPos fills
        /// them in later.
        /// </summary>
        private FunctionSearchResult(IntellisenseItem f, int foundAtPos)
        {
            Function = f;
            FoundAtPos = foundAtPos;
            ParamEndPos = -1;
            ParamStartPos = -1;
            ParamCount = 0;
        }

        /// <summary>
        /// Returns null when startPos is outside the line, the whole line is a comment, a ':' is
        /// met first, or a top-level '(' has no known item before it. It also returns null when no
        /// known word is found, or when a bracketed function has no '(' after its name.
        /// </summary>
        public static FunctionSearchResult FindFunctionFromPos(string line, int startPos)
        {
            if (startPos < 0 || startPos >= line.Length)
                return null;

            int effectiveStartPos = startPos;
            // A startPos inside a comment restarts the scan just before the comment; one inside a
            // quoted string starts in quote mode.
            Parser_BAS.InQuoteOrComment inCommentOrQuote = Parser_BAS.IsInCommentOrQuotedString(line, 0, startPos, out int quoteStart, out int commentStart);
            if (inCommentOrQuote == Parser_BAS.InQuoteOrComment.InComment)
            {
                if (commentStart == 0) // Whole line is just a comment
                    return null;

                effectiveStartPos = commentStart - 1;
            }

            // search for a word followed by a bracket '(' or non word char (':', ',')
            bool quote = (inCommentOrQuote == Parser_BAS.InQuoteOrComment.InQuotes), pendingSpace = false, bracketStart = false;
            string pLine = line;
            FunctionSearchResult result = null;
            // Scanning backwards, ')' decrements and '(' increments this count. Negative values
            // mean the scan is inside a bracket group that was closed before startPos.
            int countOfBracketOpen = 0;
            for (int i = effectiveStartPos; i >= 0; i--)
            {
                // Inside a string, jumps i to its opening quote with LastIndexOf; the loop's
                // decrement then moves past it.
                if (quote)
                {
                    if (Parser_BAS.IsInQuotedString(line, i, out _))
                    {
                        i = pLine.LastIndexOf('"', i); // skip this string
                        if (i < 0)
                            continue; // Should never happen because char 0 should never be a '"'
                        quote = false;
                        continue;
                    }
                    else
                        quote = false;
                }
                var c = line[i];
                if (c == '"')
                {
                    quote = true;
                }
                else if (c == ')')
                {
                    countOfBracketOpen--;
                }
                else if (c == '(')
                {
                    // This '(' opens the group that encloses startPos. Only the word ending just
                    // before it is tried, and if it is not a known item the search stops.
                    if (countOfBracketOpen == 0)
                    {
                        for (; i >= 0 && Char.IsWhiteSpace(pLine[i]); i--) ; // skip all whitespaces
                        if (i - 1 >= 0 && Parser_BAS.GetWordAtPos(pLine, i - 1, out int funcstart, out int funcLength))
                        {
                            var f = Intellisense_BAS.GetInstance().GetItem(pLine.Substring(funcstart, funcLength));
                            if (f != null)
                            {
                                result = new FunctionSearchResult(f, funcstart);
                                break;
                            }
                        }
                        return null;
                    }
                    else
                    {
                        // When the count returns to 0, a whole bracket group has just been passed.
                        // A word directly before it, with only spaces or commas in between, is
                        // treated differently below.
                        countOfBracketOpen++;
                        bracketStart = countOfBracketOpen == 0;
                    }
                }
                else if (countOfBracketOpen >= 0)
                {
                    // Words are looked up only outside closed bracket groups, counting from the
                    // start position.
                    if (Char.IsWhiteSpace(c))
                        pendingSpace = true;
                    else if (c == ',')
                        ; // Just skip because it's a param delimiter
                    else if (c == ':') // New command started
                        return null;
                    else if (Parser_BAS.GetWordAtPos(pLine, i, out int fstart, out int flength))
                    {
                        var f = Intellisense_BAS.GetInstance().GetItem(pLine.Substring(fstart, flength));
                        if (f != null)
                        {
                            // A word followed by a complete bracket group is rejected if any of
                            // its variants takes bracketed parameters. Such a call is already
                            // closed, so it cannot enclose startPos.
                            if (bracketStart)
                            {
                                foreach (var v in f.Variants)
                                {
                                    if (v.InBrackets)
                                    {
                                        f = null;
                                        break;
                                    }
                                }
                            }
                            if (f != null)
                            {
                                result = new FunctionSearchResult(f, fstart);
                                break;
                            }
                        }
                        bracketStart = false;
                        // Moves i to the word's start; the loop's decrement then continues before
                        // the word.
                        i = fstart;
                    }
                    else
                        bracketStart = false;
                }
            }

            if (result == null) return null;

            if (result.Function == null) return null;

            // Search for the parameter block end and count the amount of parameters
            bool hasBrackets = false, hasOnlySpaceDelimiter = false;
            // The first variant with more than one parameter decides whether parameters are split
            // by whitespace and whether they are bracketed. If no variant qualifies, both stay
            // false.
            foreach (var v in result.Function.Variants)
                if (v.MaxParamCount > 1)
                {
                    hasOnlySpaceDelimiter = Char.IsWhiteSpace(v.Delimiter);
                    hasBrackets = v.InBrackets;
                    break;
                }
            pendingSpace = false;
            // Starts at -1 so the final +1 yields the count. For "FOO(a, b)" with comma delimiters
            // and brackets, the one comma makes this 1 and ParamCount 2. With no delimiter,
            // ParamCount ends up 0.
            int paramCount = -1;
            quote = false;
            countOfBracketOpen = 0;
            int paramEnd = line.Length;

            for (int i = result.FoundAtPos + result.Function.Name.Length; i < line.Length; i++)
            {
                // Jumps to the closing quote. An unterminated string stops the scan, leaving
                // paramEnd at the line length.
                if (quote)
                {
                    i = pLine.IndexOf('"', i);
                    if (i < 0)
                        break;
                    quote = false;
                }
                else
                {
                    char c = line[i];
                    if (c == '"')
                        quote = true;
                    else if (c == ')')
                    {
                        countOfBracketOpen--;
                        // For a call without brackets, ')' only changes the depth and never ends
                        // the block.
                        if (!hasBrackets)
                            continue;

                        if (countOfBracketOpen == 0)
                        {
                            paramEnd = i;
                            break;
                        }
                    }
                    else if (c == '(')
                    {
                        countOfBracketOpen++;
                        if (countOfBracketOpen == 1 & hasBrackets && result.ParamStartPos < 0)
                            result.ParamStartPos = i;
                    }
                    else if (countOfBracketOpen <= 1 || (countOfBracketOpen <= 2 && hasBrackets != false))
                    {
                        // A ':' starts a new statement, so the parameter block ends there.
                        if (c == ':')
                        {
                            paramEnd = i;
                            break;
                        }
                        else if (hasOnlySpaceDelimiter)
                        {
                            if (!Char.IsWhiteSpace(c))
                            {
                                if (pendingSpace)
                                {
                                    if (paramCount < 0)
                                        paramCount = 0;
                                    paramCount++;
                                }
                                pendingSpace = false;
                            }
                            else
                                pendingSpace = true;
                        }
                        else if (c == ',')
                        {
                            if (paramCount < 0)
                                paramCount = 0;
                            paramCount++;
                        }
                    }
                }
            }
            // Without brackets, parameters start right after the function name.
            if (!hasBrackets)
                result.ParamStartPos = result.FoundAtPos + result.Function.Name.Length;

            // A bracketed function with no '(' after its name yields no result.
            if (result.ParamStartPos < 0)
                return null;

            result.ParamEndPos = paramEnd;
            result.ParamCount = paramCount + 1;
            return result;
        }
    }
}
