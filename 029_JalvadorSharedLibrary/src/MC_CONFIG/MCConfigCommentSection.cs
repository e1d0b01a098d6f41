/*
 * Models one comment block in a configuration parameter list. The text lives in _comment, and
 * ToString renders each of its lines as an apostrophe-prefixed line joined by CRLF. While text is
 * parsed, the nested CommentAccumulator collects raw lines one Push at a time. ReleaseAccumulator
 * then joins them with "\n" in push order and wraps them in a new section whose modifier holds the
 * accumulator's index. Setting Comment raises PropertyChanging before the store and
 * PropertyChanged after it. The modifier object is fixed, and only its integer value can change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.MC_CONFIG
{
    internal class MCConfigCommentSection : NotifyPropertyChangedBase, IMCConfigParameter, INotifyPropertyChanging
    {
        string _comment;


        /// <summary>
        /// Comment accumulator object with dependency on index so that the commentsection can own the parent index
        /// </summary>
        /// <param name="index">the index of the parent for this comment section item</param>
        public static CommentAccumulator CreateCommentSection(int index)
        {
            // Sections released by the returned accumulator carry this index as their modifier
            // value.
            return new CommentAccumulator(index);
        }

        public MCConfigCommentSection()
        {
        }

        public MCConfigCommentSection(string comment)
        {
            _comment = comment;
        }

        public MCConfigCommentSection(string comment, string modifier)
        {
            _comment = comment;
            // CommentSectionModifier parses the string with int.Parse, so a null or non-integer
            // modifier throws here.
            Modifier.Value = modifier;
        }

        public string Name => Localizable.Str_CommentSection_;

        /// <summary>
        /// Starts at 1, so a section built without a modifier reports "1".
        /// </summary>
        CommentSectionModifier _modifier = new CommentSectionModifier(1);

        public IMCConfigModifier Modifier
        {
            get => _modifier;
            // Assignment is ignored; callers change the number through Modifier.Value instead of
            // replacing the object.
            set { }
        }

        public string Comment
        {
            get => _comment;
            set
            {
                // Equal text raises no events.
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
            // A comment section carries no parameter value; reads are always empty and writes are
            // dropped.
            get => string.Empty;
            set { }
        }

        public bool IsComplete(IMCConfigParameterValidator validator)
        {
            // The validator is not consulted; a section is complete when it holds any non-blank
            // text.
            return !string.IsNullOrWhiteSpace(Comment);
        }

        public IMCConfigParameter Clone()
        {
            // The modifier is copied through its string form, for example "3", and re-parsed by
            // the new instance.
            return new MCConfigCommentSection(Comment, Modifier.Value);
        }

        public override string ToString()
        {
            string newLine = string.Empty;
            var sb = new StringBuilder();

            // A null or whitespace-only comment renders as an empty string.
            if (!string.IsNullOrWhiteSpace(Comment))
            {
                // Splitting only on '\n' leaves any '\r' on each piece, and the Trim below removes
                // it; for example, "a\r\n b" renders as "'a" CRLF "'b".
                string[] commentLines = Comment.Split('\n');
                foreach (var line in commentLines)
                {
                    sb.Append(newLine);
                    // The separator is set only after the first line is written, so the output has
                    // no leading CRLF.
                    newLine = "\r\n";

                    string temp = line.Trim();
                    temp = "'" + temp;
                    sb.Append(temp);
                }
            }

            return sb.ToString();
        }

        public event PropertyChangingEventHandler PropertyChanging;

        private void NotifyPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        public bool IsCommentSection => true;

        public class CommentAccumulator
        {
            /// <summary>
            /// Lines come out of the stack newest first, so ReleaseAccumulator reverses them.
            /// </summary>
            Stack<string> _commentLines = new Stack<string>();

            int _index = 1;

            internal CommentAccumulator(int index)
            {
                _index = index;
            }

            /// <summary>
            /// Returns a CommentSection and a fullCommentText string
            /// </summary>
            public IMCConfigParameter ReleaseAccumulator(out string fullCommentText)
            {
                fullCommentText = string.Empty;
                var sb = new StringBuilder();
                bool first = true;
                // ToList on a Stack yields pop order; after Reverse, pushes "a" then "b" give
                // ["a","b"] and the text "a\nb".
                List<string> stack = _commentLines.ToList();
                stack.Reverse();
                foreach (var item in stack)
                {
                    if (!first)
                    {
                        sb.Append("\n");
                    }
                    else
                    {
                        first = false;
                    }

                    sb.Append(item);
                }
                // Clearing lets the same accumulator collect the next comment block.
                _commentLines.Clear();
                fullCommentText = sb.ToString();
                // When every pushed line is blank, the result is null, but fullCommentText still
                // holds the joined text.
                if (!string.IsNullOrWhiteSpace(fullCommentText))
                {
                    return new MCConfigCommentSection(fullCommentText, _index.ToString());
                }
                return null;
            }

            public void Push(string comment)
            {
                // Only CR and LF at the ends are stripped, so leading spaces survive until
                // ToString trims them. A null comment throws here.
                comment = comment.Trim(new char[] { '\r', '\n' });
                _commentLines.Push(comment);
            }
        }

        private class CommentSectionModifier : NotifyPropertyChangedBase, IMCConfigModifier
        {
            int _value = 1;

            public CommentSectionModifier(int value)
            {
                _value = value;
            }

            public string Name => string.Empty;

            public string Value
            {
                get => _value.ToString();
                set
                {
                    // A non-numeric string throws FormatException, and the current value is left
                    // unchanged.
                    int temp = int.Parse(value);
                    if (temp != _value)
                    {
                        _value = temp;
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
    }
}
