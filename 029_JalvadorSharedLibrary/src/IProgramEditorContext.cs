/*
 * Language services behind a program editor built on AvalonEdit. It parses one document line or
 * the whole document, checks for unexpected symbols, and finds symbols, words and variables at a
 * location or selection. It formats and comments ranges of lines, reports comment positions and
 * jumps to scope keywords. It supplies the line splitter, folding provider, snippets and alternate
 * editor. It also switches value display in the text, handles drag and drop over the text view,
 * and deals with edit errors for a controller.
 */
using System;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.CommunicationsLibrary;
using System.Windows;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary
{
    public interface IProgramEditorContext : IDisposable
    {
        string InternalID { get; }
        ProgramEditor Editor { get; }
        ILineSplitter LineSplitter { get; }
        bool CanExtractLabels { get; }
        IHibernationManager AlternateEditor { get; }
        FoldingProvider FoldingProvider { get; }
        void ParseLine(ICSharpCode.AvalonEdit.Document.DocumentLine dl);
        void CheckLineForUnexpectedSymbols(ICSharpCode.AvalonEdit.Document.DocumentLine dl);
        void ParseDocument(bool checkForUnexpectedSymbols);
        bool WillGenerateCode(string lineText);
        /// <summary>
        /// Returns the variable text and gives its line, whether it is local or an array, and its
        /// name length through out parameters.
        /// </summary>
        string VariableFromSelection(out int lineNumber, out bool isLocal, out bool isArray, out int nameLength);
        /// <summary>
        /// location is passed by ref, so the call may move it; the symbol text comes back through
        /// the out parameter.
        /// </summary>
        CodeLabel SymbolAtLocation(bool selectionOnly, ref CodeLocation location, out string symbol);
        ICodeElementFilter CreateCodeElementFilter(CodeLocation location);
        void EnableShowValuesInText();
        void DisableShowValuesInText();
        IProgramSectionEditHelper CreateProgramSectionEditHelper();
        /// <summary>
        /// Both take a range given as a start line and a line count; addComment picks adding or
        /// removing comments.
        /// </summary>
        void FormatProgramText(int startLine, int lineCount);
        void CommentProgramText(int startLine, int lineCount, bool addComment);
        bool IsInComment(int pos);
        void JumpToScopeKeyword();
        string ShowHelp();
        void HandleApplyEditsError(Exception ex, IController c);
        /// <summary>
        /// location is passed by ref and may be updated; allowTextInComment decides whether a word
        /// inside a comment counts.
        /// </summary>
        string GetWordAtLocation(bool allowTextInComment, ref TextLocation location);
        bool IsNonAsciiAllowedAtCurrentPos();
        void JumpToPositionRequested(CaretPos targetLine, CodeLocation callerLine);
        void OnTextViewPreviewDragOver(object sender, DragEventArgs e);
        void OnTextViewPreviewDrop(object sender, DragEventArgs e);
        Snippets Snippets { get; }
    }
}
