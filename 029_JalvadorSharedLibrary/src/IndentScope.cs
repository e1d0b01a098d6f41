using System;

namespace Jalvador.SharedLibrary
{
    /// <summary> Parsing/indenting engine building block. Presents scope we are currently in (For/Do, Sub/End, If/EndIf and so on) </summary>
    /// <remarks>
    /// This is very flexible lightweight class please keep in mind upon changing it to keep it intact for other code. 
    /// It encapsulates the whole IndentEngine logic for determiming Indents and Folding regions.
    /// You can easiliy add KeyWords to this and make it parse correctly. 
    /// Nevertheless you CANNOT inherity from this and alter the type of created IndentScopes. Those are internal parts of the engine and are used everywhere.
    /// This does not impose any restrictions upon changing the implementation of it for example - adding the data sets - Variables, Defines and so on. 
    /// Also DOES not requires serialization. If there are any questions please keep in touch.
    /// </remarks>
    public class IndentScope
    {
        /// <summary>
        /// When false, the scope still takes part in word matching but is not meant to change
        /// indentation.
        /// </summary>
        public bool AffectsIndents = true;
        public string OpenWord;
        /// <summary>
        /// Any of these words reopens the scope in place (like an Else inside an If), compared
        /// ignoring case; null means the scope cannot be reopened.
        /// </summary>
        public string[] Reopeners;
        public string CloseWord;

        public bool IndentReopener;
        public bool OpenExtraFoldingScope;

        /// <summary>
        /// Line index where this copy was created; -1 marks a template that has not been cloned
        /// yet.
        /// </summary>
        public int LastLineRecognized = -1;
        public bool ParseForward = true;

        /// <summary> Stage of scope: Opened or Closed </summary>
        public ScopeState State;

        public enum ScopeState
        {
            /// <summary> Scope has been closed (End Sub/ End Function etc.) </summary>
            Closed = 0,

            /// <summary> Scope has been opened (Sub Func/ For/ etc.) </summary>
            Opened = 1,
            /// <summary>
            /// Set when a reopener word matched; the scope stays open.
            /// </summary>
            ReOpened = 2
        }

        public int IndentOpened;

        public IndentScope()
        { }

        /// <summary>
        /// Copies the keyword set and flags from a template and stamps the line and indent;
        /// ParseForward is not copied, so a copy starts with the default true.
        /// </summary>
        public IndentScope(IndentScope src, int lineOpened, int indentOpened)
        {
            OpenWord = src.OpenWord;
            // The array is shared with the template, not copied, so changing its elements affects
            // every clone.
            Reopeners = src.Reopeners;
            CloseWord = src.CloseWord;
            AffectsIndents = src.AffectsIndents;
            IndentReopener = src.IndentReopener;
            OpenExtraFoldingScope = src.OpenExtraFoldingScope;

            State = src.State;

            LastLineRecognized = lineOpened;
            IndentOpened = indentOpened;
        }

        /// <summary> 
        /// Produces new clone
        /// </summary>
        /// <param name="lineOpened"> Current line index </param>
        /// <param name="indentOpened"> Initial indent </param>
        public virtual IndentScope Clone(int lineOpened, int indentOpened)
        {
            return new IndentScope(this, lineOpened, indentOpened);
        }

        /// <summary> 
        /// Produces new copy taking reopeners into consideration 
        /// </summary>
        public virtual IndentScope Clone(int line, string word, int indent, int indentStep)
        {
            // When the word is an indenting reopener, the new copy sits one step back, e.g. indent
            // 8 with step 4 gives 4, clamped at 0.
            int ind = indent;
            ScopeState state = State;
            // Passes an empty line and position 0, so an override of CanReopen that looks at the
            // text sees nothing here.
            if (CanReopen(word, string.Empty, indent) && IndentReopener)
            {
                ind -= indentStep;
                state = ScopeState.ReOpened;
                if (ind < 0)
                {
                    ind = 0;
                }
            }

            // The object initializer runs after the constructor, replacing the copied State with
            // the computed one.
            return new IndentScope(this, line, ind) { State = state };
        }

        /// <summary> 
        /// Tells if reopener matches 
        /// </summary>
        public int MatchReopener(string word)
        {
            // Returns the index of the matching reopener, or -1 when none matches or there are no
            // reopeners.
            if (Reopeners == null)
            {
                return -1;
            }

            for (int i = 0; i < Reopeners.Length; i++)
            {
                if (string.Equals(Reopeners[i], word, StringComparison.InvariantCultureIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Places the scope on "State" matching the current "word" so that we are always on the relevant scoping level.
        /// </summary>
        /// <param name="wordStartPos"> Position of word start </param>
        /// <param name="word"> The word itself </param>
        /// <param name="wordIndex"> Index of word on the line </param>
        /// <param name="line"> Whole line </param>
        /// <param name="lineIndex"> Index of line </param>
        /// <returns> Whether or not it should be a folding scope </returns>
        public virtual bool ParseWord(int wordStartPos, string word, int wordIndex, string line, int lineIndex)
        {
            // Order matters: a word equal to both the open word and a reopener or the close word
            // is treated as opening.
            if (CanOpen(word, line, wordStartPos))
            {
                State = ScopeState.Opened;
                return true;
            }
            else if (CanReopen(word, line, wordStartPos))
            {
                State = ScopeState.ReOpened;
                return true;
            }
            else if (CanClose(word, line, wordStartPos))
            {
                State = ScopeState.Closed;
                return true;
            }

            // The word did not belong to this scope, so State is left unchanged.
            return false;
        }

        /// <summary> 
        /// Handles situations when goes next line.
        /// </summary>
        public virtual bool OnNextLine(bool isLineSplit)
        {
            return false;
        }

        /// <summary> Can Open other scope word </summary>
        public virtual bool CanOpen(string word, string text, int pos)
        {
            // A null OpenWord never matches a non-null word, so such a scope is never opened by a
            // word.
            return string.Equals(OpenWord, word, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary> Can Reopen itself </summary>
        public virtual bool CanReopen(string word, string text, int pos)
        {
            return (MatchReopener(word) >= 0);
        }

        /// <summary> Can Close itself </summary>
        public virtual bool CanClose(string word, string text, int pos)
        {
            return string.Equals(CloseWord, word, StringComparison.InvariantCultureIgnoreCase);
        }
    }     // IndentScope
}
