/*
 * Sets up a BASIC editor context that formats with a fixed, caller-given set of options instead of
 * options read from settings. The constructor installs a private indentation strategy on the
 * editor's text area. That strategy returns the stored options from CreateFormatOptions whatever
 * flags it is given, so any formatting run through this context uses exactly those options.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// ProgramEditorContext_BAS_FormatOptions
    /// </summary>
    internal class ProgramEditorContext_BAS_FormatOptions : ProgramEditorContext_BAS
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="options"></param>
        public ProgramEditorContext_BAS_FormatOptions(ProgramEditor editor,
                IndentationStrategy_BAS_base.FormatProgramOptions options)
            :
            base(editor, null)
        {
            // Replaces the text area's indentation strategy so that every format request goes
            // through the fixed options.
            _editor.TextArea.IndentationStrategy = new IndentationStrategy_FormatOptions(editor, options);
        }
        private class IndentationStrategy_FormatOptions : IndentationStrategy_BAS
        {
            /// <summary>
            /// Returned as-is on every call; never changed after construction.
            /// </summary>
            private FormatProgramOptions _options;

            public IndentationStrategy_FormatOptions(ProgramEditor editor,
                FormatProgramOptions options)
                :
                base(editor, new IndentationStrategySettings(editor.MaxCharsPerLine))
            {
                _options = options;
            }

            /// <summary>
            /// Both flags are ignored; the options given at construction always win.
            /// </summary>
            public override FormatProgramOptions CreateFormatOptions(bool enableIndentation, bool formatWhiteSpaces)
            {
                return _options;
            }
        }
    }
}
