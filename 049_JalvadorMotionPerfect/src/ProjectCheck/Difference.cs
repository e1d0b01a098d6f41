namespace Jalvador.MotionPerfect.ProjectCheck
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit;

    #region Diffetence classes
    public class Difference : INotifyPropertyChanged
    {
        /// <summary>
        /// Underlying document that contains the code being evaluated.
        /// </summary>
        protected TextDocument _doc;
        protected bool _isResolved = false;
        protected bool _isSelected;

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

		/// <summary>
		/// Number of occurences of this difference.
		/// </summary>
		public int OccurenceCount
		{
            get { return _occurences.Count; }
		}

        /// <summary>
        /// Occurrences of the difference.
        /// </summary>
        public IEnumerable<Segment> Occurences
        {
            get { return _occurences; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Difference"/> is
        /// resolved.  Setting the value updates the substitution flag of all the occurences.
        /// </summary>
        /// <value><c>true</c> if resolved; otherwise, <c>false</c>.</value>
        public bool IsResolved
        {
            get { return _isResolved; }
            set
            {
                if (_isResolved != value)
                {
                    // Only flips the segment flags and never edits the document. Setting true
                    // makes later Replace calls skip the segments, and setting false does not
                    // restore any text.
                    foreach (Segment segment in _occurences)
                        segment.IsReplaced = value;
                    _isResolved = value;
                    NotifyPropertyChanged("IsResolved");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Difference"/> is
        /// selected.  Setting the value updates the selected flag of all the occurences.
        /// </summary>
        /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    foreach (Segment segment in _occurences)
                        segment.IsSelected = value;
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Occurrences of the difference in code.
        /// </summary>
        protected List<Segment> _occurences = new List<Segment>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Difference" /> class.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <exception cref="System.ArgumentNullException">
        /// doc is null
        /// </exception>
        public Difference(TextDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");
            _doc = doc;
        }

        

        /// <summary>
        /// Method to resolve the difference in code as a whole.  The underlying
        /// occurences must call this method and also to resolve the difference
        /// in code.  The IsResolved flag is set and all occurences are replaced.
        /// </summary>
        public virtual void Resolve()
        {
            // Each segment applies its own Replacement, skipping ones already replaced or deleted.
            // _isResolved is set directly because Replace sets each segment's IsReplaced itself.
            foreach (Segment occur in _occurences)
                occur.Replace(occur.Replacement);
            _isResolved = true;
            NotifyPropertyChanged("IsResolved");
        }

        /// <summary>
        /// Moves an occurence to view.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="occurenceNumber">The occurence number.</param>
        public void BringIntoView(TextEditor view, int occurenceNumber)
        {
            // An index outside 0..Count-1 is ignored with no scrolling.
            if (_occurences.Count > 0 && _occurences.Count > occurenceNumber && occurenceNumber >= 0)
            {
                Segment segment = _occurences[occurenceNumber];
                // The anchor's location reflects edits made since the segment was created, so
                // earlier replacements do not misplace the view.
                int line = segment.Anchor.Location.Line;
                int column = segment.Anchor.Location.Column;
                view.EnsurePositionVisible(line, column);
            }
        }

        // This is just template until this method is moved into the SmartEditor.
        // This method is used in the 'bring into view' context menu option.
        public void EnsurePositionVisible(int line, int column)
        { }

        /// <summary>
        /// Defines a location in source code.
        /// </summary>
        public class Segment
        {
            /// <summary>
            /// Start is held as an anchor, so it follows edits made earlier in the document, while
            /// the length stays as it was at construction.
            /// </summary>
            TextAnchor _anchor;
            int _length;
            string _replacement;
            bool _isMultiline;

            public TextAnchor Anchor
            {
                get { return _anchor; }
            }
            public int Length
            {
                get { return _length; }
            }
            public string Replacement
            {
                get { return _replacement; }
            }
            public bool IsMultiline
            {
                get { return _isMultiline; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether this clause has been replaced.
            /// </summary>
            /// <value><c>true</c> if resolved; otherwise, <c>false</c>.</value>
            public bool IsReplaced
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets a value indicating whether this clause is selected.
            /// </summary>
            /// <value><c>true</c> if resolved; otherwise, <c>false</c>.</value>
            public bool IsSelected
            {
                get;
                set;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Segment" /> class.
            /// </summary>
            /// <param name="doc">The doc.</param>
            /// <param name="offset">The offset.</param>
            /// <param name="length">The length.</param>
            /// <param name="replacement">The replacement.</param>
            /// <exception cref="System.ArgumentException">length</exception>
            /// <exception cref="System.ArgumentNullException">replacement</exception>
            public Segment(TextDocument doc, int offset, int length, string replacement, bool isMultiline)
            {
                // A zero length is allowed and makes this a pure insertion at the offset; an empty
                // replacement makes it a deletion.
                if (length < 0)
                    throw new ArgumentException("length");
                if (replacement == null)
                    throw new ArgumentNullException("replacement");

                _anchor = doc.CreateAnchor(offset);
                // A replacement that ends exactly at this start is a removal followed by an
                // insertion at the same offset. AfterInsertion moves the anchor past the new text.
                // For example, replacing "abc" at 0 with "x" moves a following anchor at 3 to 1,
                // not 0.
                _anchor.MovementType = AnchorMovementType.AfterInsertion;
                _length = length;
                _replacement = replacement;
                _isMultiline = isMultiline;
            }
            public Segment(TextDocument doc, int offset, int length, string replacement)
                :this(doc, offset, length, replacement, false)
            { }

            /// <summary>
            /// Method to resolve a difference.  On resolution, the clause is replaced
            /// with the replacement text provided by the clause.  So we call the one
            /// of the derived methods to achieve the replacement.
            /// </summary>
            public void Replace(string replacement)
            {
                // One-shot: once IsReplaced is set, or once the anchored text has been deleted by
                // another edit, later calls leave the document unchanged.
                if (!_anchor.IsDeleted && !IsReplaced)
                {
                    this.IsReplaced = true;
                    // The anchor stays at the start of the replaced text, so an undo puts the
                    // original text back behind it.
                    _anchor.MovementType = AnchorMovementType.BeforeInsertion;
                    // Uses the anchor's current offset but the original length, so edits made
                    // inside the segment are not accounted for.
                    _anchor.Document.Replace(_anchor.Offset, _length, replacement);
                }
            }
        }
    }

    /// <summary>
    /// Defines the case of text to be replaced.
    /// </summary>
    class CasingDifference : Difference
    {
        protected string _diffText;
        protected string _replacement;

        public string Text
        {
            get { return _diffText; }
        }
        public string Replacement
        {
            get { return _replacement; }
        }
        public bool UpperToLower
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CasingDifference" /> class.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="diffText">The diff text.</param>
        /// <param name="replacement">The replacement.</param>
        /// <exception cref="System.ArgumentNullException">doc</exception>
        /// <exception cref="System.ArgumentException">diffText</exception>
        /// <exception cref="System.ArgumentNullException">replacement</exception>
        public CasingDifference(TextDocument doc, string diffText, string replacement)
            :base(doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");
            if (string.IsNullOrEmpty(diffText))
                throw new ArgumentException("diffText");
            if (string.IsNullOrEmpty(replacement))
                throw new ArgumentNullException("replacement");

            // Decided by the first character of the replacement only, which the check above
            // guarantees exists. For example, "move" gives true and "MOVE" gives false.
            this.UpperToLower = (char.IsLower(replacement[0]));
            _diffText = diffText;
            _replacement = replacement;
            _doc = doc;
        }

        /// <summary>
        /// Adds an occurence of the text found at offset to the occurence list.
        /// </summary>
        /// <param name="atOffset">The offset of the text.</param>
        public void AddOccurence(int atOffset)
        {
            Segment segment = new Segment(_doc, atOffset, _diffText.Length, _replacement);
            _occurences.Add(segment);
        }

        /// <summary>
        /// Resolves the specified replacement.
        /// </summary>
        /// <param name="replacement">The replacement.</param>
        public void Resolve(string replacement)
        {
            // This overloads rather than overrides the base Resolve. It applies the given text to
            // every occurrence, while a call through a Difference reference uses each segment's
            // stored replacement.
            foreach (Segment segment in _occurences)
                segment.Replace(replacement);
            _isResolved = true;
            NotifyPropertyChanged("IsResolved");
        }
    }

    /// <summary>
    /// Defines a difference in end of file whitespace.
    /// </summary>
    class EOFSpacingDifference : Difference
    {
        /// <summary>
        /// Gets the line count.
        /// </summary>
        public int LineCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether [lines removed].
        /// </summary>
        public bool LinesRemoved
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EOFSpacingDifference" /> class.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="pos">The pos.</param>
        /// <param name="diffText">Text of the diff.</param>
        /// <param name="replaceText">The replace text.</param>
        /// <param name="lineDiff">The line diff.</param>
        public EOFSpacingDifference(TextDocument doc, string diffText, int pos, string replaceText, int lineDiff)
            : base(doc)
        {
            // diffText is not used
            LinesRemoved = (lineDiff < 0);
            // For example, a lineDiff of -2 gives LinesRemoved true and LineCount 2.
            LineCount = Math.Abs(lineDiff);
            // Covers everything from pos to the end of the document as it stands now; a pos beyond
            // TextLength gives a negative length and Segment throws.
            Segment segment = new Segment(_doc, pos, doc.TextLength - pos, replaceText, true);
            _occurences.Add(segment);
        }
    }

    /// <summary>
    /// Defines difference in whitespace in code.
    /// </summary>
    class WhiteSpacingDifference : Difference
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WhiteSpacingDifference" /> class.
        /// </summary>
        /// <param name="doc">The doc.</param>
        public WhiteSpacingDifference(TextDocument doc)
            :base(doc)
        { }

        /// <summary>
        /// Adds an occurence at a non-whitespace boundary.  This is used where there is/are
        /// extra spaces between words in the code.  Replacing the entire segment with the
        /// single replacement is required.
        /// </summary>
        /// <param name="atOffset">At offset.</param>
        /// <param name="length">The length.</param>
        /// <param name="replacement">The replacement.</param>
        public void AddOccurence(int atOffset, int length, string replacement)
        {
            // Each occurrence carries its own replacement, so runs of different widths can be
            // collapsed independently.
            Segment segment = new Segment(_doc, atOffset, length, replacement);
            _occurences.Add(segment);
        }
    }

    /// <summary>
    /// Defines a code difference in tokenization (short to long tokens or vice-versa)
    /// </summary>
    class TokenizationDifference : Difference
    {
        private Tokenization _token;
        public Tokenization Token
        {
            get
            {
                return _token;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TokenizationDifference" /> class.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="token">The token.</param>
        /// <exception cref="System.ArgumentNullException">token is null</exception>
        public TokenizationDifference(TextDocument doc, Tokenization token)
            :base(doc)
        {
            if (token == null)
                throw new ArgumentNullException("token");
            _token = token;
        }

        /// <summary>
        /// Adds an occurence of the code at offset to the occurence list.
        /// </summary>
        /// <param name="atOffset">The offset of the code in source text.</param>
        public void AddOccurence(int atOffset, int length)
        {
            // Always substitutes the long form, so resolving only expands short tokens. A null
            // LongToken makes Segment throw ArgumentNullException.
            Segment segment = new Segment(_doc, atOffset, length, _token.LongToken);
            _occurences.Add(segment);
        }
    }

    /// <summary>
    /// Defines a difference in tokenization.
    /// </summary>
    class TokenReplacementDifference : Difference
    {
        private string _oldToken;
        private string _newToken;

        public string OldToken
        {
            get { return _oldToken; }
        }
        public string NewToken
        {
            get { return _newToken; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenReplacementDifference" /> class.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="oldToken">The old token.</param>
        /// <param name="newToken">The new token.</param>
        /// <exception cref="System.ArgumentException">oldToken</exception>
        /// <exception cref="System.ArgumentException">newToken</exception>
        public TokenReplacementDifference(TextDocument doc, string oldToken, string newToken)
            :base(doc)
        {
            if (string.IsNullOrEmpty(oldToken))
                throw new ArgumentException("oldToken");
            _oldToken = oldToken;

            if (string.IsNullOrEmpty(newToken))
                throw new ArgumentException("newToken");
            _newToken = newToken;
        }

        /// <summary>
        /// Adds an occurence of a replacement token at a specific offset.
        /// </summary>
        /// <param name="atOffset">At offset.</param>
        /// <param name="length">The length.</param>
        public void AddOccurence(int atOffset, int length)
        {
            Segment segment = new Segment(_doc, atOffset, length, _newToken);
            _occurences.Add(segment);
        }
    }

    /// <summary>
    /// Defines a General difference.
    /// </summary>
    class GeneralDifference : Difference
    {
        private string _text;
        private string _replacement;

        public string Text
        {
            get { return _text; }
        }
        public string Replacement
        {
            get { return _replacement; }
        }

        /// <summary>
        /// Initializes a new instance of the GeneralDifference class
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="text">The text.</param>
        /// <param name="replacement">The replacement.</param>
        /// <exception cref="System.ArgumentNullException">text</exception>
        /// <exception cref="System.ArgumentNullException">replacement</exception>
        public GeneralDifference(TextDocument doc, string text, string replacement)
            :base(doc)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            _text = text;

            if (replacement == null)
                throw new ArgumentNullException("replacement");
            _replacement = replacement;
        }

        /// <summary>
        /// Adds an occurence.
        /// </summary>
        /// <param name="atOffset">At offset.</param>
        public void AddOccurence(int atOffset)
        {
            // Length comes from the stored text. An empty text gives a zero-length segment, which
            // inserts at the offset, and an empty replacement deletes.
            Segment segment = new Segment(_doc, atOffset, _text.Length, _replacement);
            _occurences.Add(segment);
        }
    }

    /// <summary>
    /// Defines a Deletion difference.
    /// </summary>
    class DeletionDifference : GeneralDifference
    {
        /// <summary>
        /// Initializes a new instance of the DeletionDifference class.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="text">The text.</param>
        /// <param name="replacement">The replacement.</param>
        public DeletionDifference(TextDocument doc, string text, string replacement)
            :base (doc, text, replacement)
        { }
    }

    /// <summary>
    /// Defines an Insertion difference.
    /// </summary>
    class InsertionDifference : GeneralDifference
    {
        /// <summary>
        /// Initializes a new instance of the InsertionDifference class.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="text">The text.</param>
        /// <param name="replacement">The replacement.</param>
        public InsertionDifference(TextDocument doc, string text, string replacement)
            :base (doc, text, replacement)
        { }
    }
    #endregion

    /// <summary>
    /// Defines a tokenization class to be used for tokenizing sequencing statements.
    /// </summary>
    class Tokenization
    {
        /// <summary>
        /// Gets the short token.
        /// </summary>
        public char ShortToken
        {
            // The backing fields are public and set directly; the constructor leaves them as '\0'
            // and null.
            get { return _shortToken; }
        }
        public char _shortToken;

        /// <summary>
        /// Gets the long token.
        /// </summary>
        public string LongToken
        {
            get { return _longToken; }
        }
        public string _longToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="Tokenization" /> class.
        /// </summary>
        public Tokenization()
        { }
    }
}
