/*
 * Supplies one entry of the completion drop-down. The function name serves as both the inserted
 * text and the displayed content, shown with a caller-chosen foreground brush and a settable
 * priority, and with no image or description.
 */
using System;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System.Windows.Media;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// Implements AvalonEdit ICompletionData interface to provide the entries in the
    /// completion drop down.
    /// </summary>
    class FunctionCompletionData : ICompletionData
    {
        private string _function;
        private double _priority;


        public System.Windows.Media.ImageSource Image
        {
            get { return null;}
        }

        public string Text
        {
            get { return _function; }
        }

        // Use this property if you want to show a fancy UIElement in the list.
        public object Description
        {
            get { return null; }
        }

        public object Content
        {
            get {return _function; }
        }

        public double Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        /// <summary>
        /// Selects exactly the segment the completion window passes in and overwrites it with the
        /// name, so text already typed in that segment is replaced rather than appended to.
        /// </summary>
        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Selection = Selection.Create(textArea, completionSegment);
            textArea.Selection.ReplaceSelectionWithText(Text);
        }


        public FunctionCompletionData(string function, System.Windows.Media.Brush color)
        {
            _function = function;
            Foreground = color;
        }

        public System.Windows.Media.Brush Foreground
        {
            get;
            private set;
        }

        /// <summary>
        /// Orders entries by Text using the invariant culture and ignoring case, so "abs" sorts
        /// before "Acos". Its signature matches Comparison&lt;ICompletionData&gt;, so it can be
        /// passed to List.Sort. Null arguments throw.
        /// </summary>
        public static int Compare(ICompletionData a, ICompletionData b)
        {
            if (a == null)
                throw new ArgumentNullException("a");
            if (b == null)
                throw new ArgumentNullException("b");
            return string.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase);
        }



        public override string ToString()
        {
            return _function;
        }
    }
}
