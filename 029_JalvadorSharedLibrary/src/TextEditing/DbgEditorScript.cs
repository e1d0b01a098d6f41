using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Documents;
using System.Windows.Input;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    ///   Records the editing actions of a program editor into an editor dump script (*.mp4edd) and
    ///   plays typed text back (DebugScriptUI runs the script).
    ///   A script is one command per line:
    ///   @loadProgram ... @endLoadProgram (the document when recording started), @select offset:N length:N,
    ///   @moveCaret line:N col:N, @type:text, @replace offset:N text:T length:N, @Cut, @Copy, @Paste,
    ///   @Undo, @Redo, @drop..., @SyncCheck, @stop; '#' starts a comment.
    ///   Text (in @type and text:) is escaped: \\ \n \r \t \b \u007F, and in text: also \s for a space.
    /// </summary>
    public static class DbgEditorScript
    {
        static StreamWriter _recorder;
        static TextEditor _recordedEditor;
        static TextLocation _lastCaret;

        public static bool IsRecording { get { return _recorder != null; } }

        /// <summary>
        /// Asks for the script file and writes the current document to it. Returns false when the
        /// user cancels or the file cannot be written.
        /// </summary>
        public static bool StartRecording(TextEditor textEditor)
        {
            if (textEditor == null || textEditor.Document == null)
                return false;
            var dlg = new FileSaveDialog("mp4edd");
            dlg.Filter = "Editor Dump Data|*.mp4edd";
            dlg.DefaultExt = "mp4edd";
            if (!dlg.ShowDialog(MPSingletons.MainWindow?.Window).GetValueOrDefault())
                return false;
            return StartRecording(textEditor, dlg.FileName);
        }

        /// <summary>
        /// Starts recording into the given file; a recording already running is stopped first.
        /// </summary>
        public static bool StartRecording(TextEditor textEditor, string scriptFile)
        {
            StopRecording();
            try
            {
                _recorder = new StreamWriter(scriptFile, false, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                _recorder = null;
                return false;
            }
            _recordedEditor = textEditor;
            WriteLine("# editor dump data");
            WriteLine("@loadProgram");
            foreach (var line in textEditor.Document.Lines)
                WriteLine(textEditor.Document.GetText(line.Offset, line.Length));
            WriteLine("@endLoadProgram");
            _lastCaret = textEditor.TextArea.Caret.Location;
            WriteLine(string.Format("@moveCaret line:{0} col:{1}", _lastCaret.Line, _lastCaret.Column));
            return true;
        }

        /// <summary>
        /// Ends the script with a sync check and closes the file.
        /// </summary>
        public static void StopRecording()
        {
            if (_recorder == null)
                return;
            WriteLine("@SyncCheck");
            _recorder.Dispose();
            _recorder = null;
            _recordedEditor = null;
        }

        public static void DumpCut(TextEditor textEditor)
        {
            DumpCommand(textEditor, "@Cut");
        }

        public static void DumpCopy(TextEditor textEditor)
        {
            DumpCommand(textEditor, "@Copy");
        }

        public static void DumpPaste(TextEditor textEditor)
        {
            DumpCommand(textEditor, "@Paste");
        }

        public static void DumpUndo(TextEditor textEditor)
        {
            DumpCommand(textEditor, "@Undo");
        }

        public static void DumpRedo(TextEditor textEditor)
        {
            DumpCommand(textEditor, "@Redo");
        }

        /// <summary>
        /// Drag and drop cannot be played back: it is written as a @drop line that playback skips.
        /// </summary>
        public static void DumpDrag(TextEditor textEditor)
        {
            DumpCommand(textEditor, "@dropDragStart");
        }

        public static void DumpDrop(TextEditor textEditor)
        {
            DumpCommand(textEditor, "@drop");
        }

        /// <summary>
        /// Records typed text, or a key (Return, Delete, Tab, Back) given with its text.
        /// </summary>
        public static void DumpTyped(TextArea textArea, string text)
        {
            if (!IsRecording || _recordedEditor == null || _recordedEditor.TextArea != textArea || string.IsNullOrEmpty(text))
                return;
            DumpPosition(_recordedEditor);
            WriteLine("@type:" + Escape(text));
        }

        /// <summary>
        /// Plays typed text into the text area. With Key.None the (escaped) text is inserted as it
        /// is; Return, Delete, Tab and Back run the editing command of that key.
        /// </summary>
        public static void Send(TextArea textArea, string text, Key key)
        {
            if (textArea == null || textArea.Document == null)
                return;
            RoutedUICommand command = null;
            switch (key)
            {
                case Key.Return: command = EditingCommands.EnterParagraphBreak; break;
                case Key.Delete: command = EditingCommands.Delete; break;
                case Key.Tab: command = EditingCommands.TabForward; break;
                case Key.Back: command = EditingCommands.Backspace; break;
            }
            if (command != null && command.CanExecute(null, textArea))
            {
                command.Execute(null, textArea);
                return;
            }

            var decoded = Unescape(Unquote(text));
            var selection = textArea.Selection;
            if (selection.Length == 0 && (decoded == "\b" || decoded == "\u007F"))
            {
                // a key without a selection removes the character before (Back) or after (Delete) the caret
                int offset = textArea.Caret.Offset;
                if (decoded == "\b" && offset > 0)
                    textArea.Document.Remove(offset - 1, 1);
                else if (decoded == "\u007F" && offset < textArea.Document.TextLength)
                    textArea.Document.Remove(offset, 1);
                return;
            }
            if (decoded == "\b" || decoded == "\u007F")
                decoded = string.Empty;
            else if (decoded == "\n")
                decoded = Environment.NewLine;
            selection.ReplaceSelectionWithText(decoded);
        }

        /// <summary>
        /// A command line split at white space: Strings are all its words, Args the words of the
        /// form key:value.
        /// </summary>
        public class ParsedCmd
        {
            public string[] Strings { get; private set; }
            public string[] Args { get; private set; }

            public static ParsedCmd Parse(string line)
            {
                if (string.IsNullOrWhiteSpace(line))
                    return null;
                var words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                return new ParsedCmd
                {
                    Strings = words,
                    Args = words.Skip(1).Where(w => w.IndexOf(':') > 0).ToArray(),
                };
            }

            /// <summary>
            /// The value of the argument with the given key (such as "offset:"), or null.
            /// </summary>
            public string Arg(string key)
            {
                var arg = Args?.FirstOrDefault(a => a.StartsWith(key, StringComparison.OrdinalIgnoreCase));
                return arg?.Substring(key.Length);
            }

            /// <summary>
            /// The word at the index with its escapes undone; a tagged word (text:...) loses its tag.
            /// </summary>
            public string DecodeString(int index)
            {
                if (Strings == null || index < 0 || index >= Strings.Length)
                    return null;
                var word = Strings[index];
                if (index > 0)
                {
                    int colon = word.IndexOf(':');
                    if (colon > 0)
                        word = word.Substring(colon + 1);
                }
                return Unescape(word);
            }
        }

        static void DumpCommand(TextEditor textEditor, string command)
        {
            if (!IsRecording || textEditor == null || textEditor != _recordedEditor)
                return;
            DumpPosition(textEditor);
            WriteLine(command);
        }

        /// <summary>
        /// Writes the selection, or the caret when it moved since the last recorded action.
        /// </summary>
        static void DumpPosition(TextEditor textEditor)
        {
            var textArea = textEditor.TextArea;
            if (textArea.Selection.Length > 0)
            {
                var segment = textArea.Selection.SurroundingSegment;
                WriteLine(string.Format("@select offset:{0} length:{1}", segment.Offset, segment.Length));
            }
            else if (!textArea.Caret.Location.Equals(_lastCaret))
            {
                WriteLine(string.Format("@moveCaret line:{0} col:{1}", textArea.Caret.Line, textArea.Caret.Column));
            }
            _lastCaret = textArea.Caret.Location;
        }

        static void WriteLine(string line)
        {
            _recorder?.WriteLine(line);
            _recorder?.Flush();
        }

        static string Unquote(string text)
        {
            if (text != null && text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                return text.Substring(1, text.Length - 2);
            return text;
        }

        static string Escape(string text)
        {
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\\"); break;
                    case '\n': sb.Append(@"\n"); break;
                    case '\r': sb.Append(@"\r"); break;
                    case '\t': sb.Append(@"\t"); break;
                    case '\b': sb.Append(@"\b"); break;
                    case '\u007F': sb.Append(@"\u007F"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        static string Unescape(string text)
        {
            if (text == null || text.IndexOf('\\') < 0)
                return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 >= text.Length)
                {
                    sb.Append(c);
                    continue;
                }
                char n = text[++i];
                switch (n)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 's': sb.Append(' '); break;
                    case 'u':
                        if (i + 4 < text.Length && int.TryParse(text.Substring(i + 1, 4), System.Globalization.NumberStyles.HexNumber, null, out int code))
                        {
                            sb.Append((char)code);
                            i += 4;
                        }
                        else
                            sb.Append(n);
                        break;
                    default: sb.Append(n); break;
                }
            }
            return sb.ToString();
        }
    }
}
