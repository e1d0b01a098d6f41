/*
 * Represents a block of configuration comment lines as a parameter item whose modifier holds an
 * integer index. Lines are pushed into a CommentAccumulator made by CreateCommentSection.
 * ReleaseAccumulator joins them in push order with "\n" and returns a new section, or null if the
 * text is blank. ToString turns the stored text back into source form: each line is trimmed,
 * prefixed with a single quote, and the lines are joined with "\r\n". PropertyChanging is raised
 * just before Comment changes and PropertyChanged just after.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    class MCConfigCommentSection
        :
        NotifyPropertyChangedBase,
        IMCConfigParameter
    {
        string _comment;

        #region Nested classes

        /// <summary>
        /// Collects one block of comment lines until ReleaseAccumulator turns them into a section.
        /// A Stack enumerates newest first, which is why the release reverses the list.
        /// </summary>
        public class CommentAccumulator
        {
            Stack<string> _commentLines = new Stack<string>();
            int _index = 1;

            internal CommentAccumulator(int index)
            {
                _index = index;
            }

            /// <summary>
            /// Example: Push("a") then Push("b") gives ToList ["b","a"], reversed to ["a","b"], so
            /// the text is "a\nb" and the section's modifier value is the accumulator's index.
            /// </summary>
            public IMCConfigParameter ReleaseAccumulator(out string fullCommentText)
            {
                fullCommentText = string.Empty;

                StringBuilder commentText = new StringBuilder();
                bool firstLine = true;
                List<string> accumulator = _commentLines.ToList();
                accumulator.Reverse();
                foreach (string comment in accumulator)
                {
                    if (!firstLine)
                    {
                        commentText.Append("\n"); //used as insert point for stripping leading '
                    }
                    else
                    {
                        firstLine = false;
                    }
                    commentText.Append(comment);
                }
                // The stack is emptied whether or not a section is returned, so the same
                // accumulator starts the next block empty.
                _commentLines.Clear();
                fullCommentText = commentText.ToString();

                // A blank or whitespace-only block yields null, but the out text is still set to
                // the joined string.
                if (!string.IsNullOrWhiteSpace(fullCommentText))
                {
                    return new MCConfigCommentSection(fullCommentText, _index.ToString());
                }
                return null;
            }

            public void Push(string comment)
            {
                // Only CR and LF are removed from the ends; spaces and any leading quote stay
                // until ToString trims each line.
                comment = comment.Trim('\r', '\n');
                _commentLines.Push(comment);
            }
        }

        /// <summary>
        /// Modifier for a comment section: it has an empty name and holds the section index as an
        /// int.
        /// </summary>
        class CommentSectionModifier
            :
            NotifyPropertyChangedBase,
            IMCConfigModifier
        {
            private int _value = 1;

            public CommentSectionModifier(int value)
            {
                this._value = value;
            }

            public string Name
            {
                get { return string.Empty; }
            }

            public string Value
            {
                get
                {
                    return _value.ToString();
                }
                set
                {
                    // int.Parse throws FormatException for non-numeric text; listeners are
                    // notified only when the parsed number differs.
                    int v = int.Parse(value);
                    if (v != _value)
                    {
                        _value = v;
                        NotifyPropertyChanged();
                    }
                }
            }

            public IMCConfigModifier Clone()
            {
                return new CommentSectionModifier(_value);
            }

            public override string ToString()
            {
                return _value.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Starts a new accumulator whose released section will carry this index.
        /// </summary>
        public static CommentAccumulator CreateCommentSection(int index)
        {
            return new CommentAccumulator(index);
        }

        public MCConfigCommentSection()
            : base()
        {

        }

        public MCConfigCommentSection(string comment)
            : this()
        {
            _comment = comment;
        }

        public MCConfigCommentSection(string comment, string modifier)
            : this()
        {
            _comment = comment;
            // The modifier string goes through int.Parse, so a non-numeric value throws here.
            Modifier.Value = modifier;
        }
        /// <summary>
        /// Field initializers run before any constructor body, so the modifier already exists when
        /// the two-argument constructor assigns Modifier.Value.
        /// </summary>
        private CommentSectionModifier _modifier = new CommentSectionModifier(1);

        #region IMCConfigParameter implementation

        public string Name
        {
            get { return StringTable.Str_CommentSection_; }
        }

        public IMCConfigModifier Modifier
        {
            get
            {
                return _modifier;
            }
            set { }
        }

        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                if (_comment != value)
                {
                    NotifyPropertyChanging();
                    _comment = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Value
        {
            // A comment section carries no value of its own; its text lives in Comment.
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// The validator is not used; a section is complete when its text has any non-whitespace
        /// character.
        /// </summary>
        public bool IsComplete(IMCConfigParameterValidator validator)
        {
            return !string.IsNullOrWhiteSpace(Comment);
        }

        public IMCConfigParameter Clone()
        {
            // Building through the two-argument constructor gives the clone its own modifier
            // rather than a shared one.
            return new MCConfigCommentSection(Comment, Modifier.Value);
        }

        #endregion

        public override string ToString()
        {
            bool firstLine = true;
            StringBuilder commentText = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(this.Comment))
            {
                // Example: Comment "a\n b " gives "'a\r\n'b".
                foreach (string line in this.Comment.Split('\n'))
                {
                    if (!firstLine)
                    {
                        commentText.Append("\r\n");
                    }
                    else
                    {
                        firstLine = false;
                    }
                    // Trim also drops any '\r' left before the '\n' split point, so CRLF text does
                    // not produce doubled line breaks.
                    string cmtLine = line.Trim();
                    cmtLine = "'" + cmtLine;
                    commentText.Append(cmtLine);
                }
            }
            return commentText.ToString();
        }

        #region IMCConfigElement implementation

        public event PropertyChangingEventHandler PropertyChanging;

        private void NotifyPropertyChanging([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        public bool IsCommentSection
        {
            get { return true; }
        }

        #endregion
    }
}
