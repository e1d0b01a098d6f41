using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    /// <summary>
    /// The ST editor folds and indents a program by the scopes STTraverser reports (the folding
    /// strategy and the indentation strategy are the editor's listeners; both need the WPF editor,
    /// so the scopes and indents are taken here as they reach them).
    /// </summary>
    public class STEditorTests : ITraverseCode<IDocument>
    {
        private readonly Stack<KeyValuePair<string, int>> _open = new Stack<KeyValuePair<string, int>>();
        private readonly List<string> _folds = new List<string>();
        private readonly SortedDictionary<int, int> _indents = new SortedDictionary<int, int>();

        public bool OnScopeOpen(int line, string text, int indent, string openingTag, int offset, int tabWidth, bool isLabel)
        {
            _open.Push(new KeyValuePair<string, int>(openingTag, line));
            return true;
        }

        public bool OnScopeClosed(int line, int indent, string closingTag)
        {
            var scope = _open.Pop();
            _folds.Add(string.Format("{0} {1}-{2}", scope.Key, scope.Value, line));
            return true;
        }

        public bool OnLineTraversed(IDocument dp, int startLine, int currLine, int indent, int leadingSpaces, int tabWidth, bool currentScopeAffectsIndent, int maxLineLength)
        {
            _indents[currLine] = indent;
            return true;
        }

        public bool OnCommentTraversed(IDocument dp, int line, int startOffset, int endOffset)
        {
            return true;
        }

        private void Traverse(string text)
        {
            var document = new TextDocument { Text = text };
            STTraverser.TraverseCode(document, 1, 0, document.LineCount, 4, this);
        }

        // IF with a nested FOR and an ELSE, then a CASE with its ELSE: each block folds from its
        // opening line to the line that closes or reopens it, and its body goes one level in
        [Fact]
        public void BlocksFoldAndIndentTheirBodies()
        {
            Traverse("IF a > 0 THEN\nb := 1;\nFOR i := 1 TO 10 DO\nc := c + i;\nEND_FOR;\nELSE\nb := 2;\nEND_IF;\n" +
                     "CASE x OF\n1: y := 0;\nELSE\ny := 1;\nEND_CASE;\n");

            Assert.Equal(new[] { "FOR 3-5", "IF 1-6", "ELSE 6-8", "CASE 9-11", "ELSE 11-13" }, _folds);
            Assert.Equal(new[] { 0, 4, 4, 8, 4, 0, 4, 0, 0, 4, 0, 4, 0, 0 }, _indents.Values.ToArray());
        }

        // block words inside a comment or a string literal open nothing
        [Fact]
        public void WordsInCommentsAndStringsOpenNoBlock()
        {
            Traverse("(* IF a THEN *)\nmsg := 'FOR i := 1 TO 2 DO';\nx := 1;\n");

            Assert.Empty(_folds);
            Assert.All(_indents.Values, indent => Assert.Equal(0, indent));
        }
    }
}
