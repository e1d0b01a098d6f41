/*
 * Wraps a text editor in a WPF Grid together with a small toolbar that records editing actions and
 * replays them from a script file. The record button toggles DbgEditorScript recording and hides
 * the playback buttons while recording is on. The play-all and step buttons first load a script
 * through LoadScript when none is pending. They then pass lines to ExecuteScriptLine, which
 * interprets commands such as @replace, @select, @type and @loadProgram against the editor's
 * TextArea. The loaded script and its playback position are static, so every instance shares them
 * and they outlive a recreated UI. After playback, pending edits are applied through
 * ControllerProxy, and a CRC comparison colors the script-line label.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    ///   Attached to the editors margin (for now)
    /// </summary>
    public class DebugScriptUI : Grid
    {
        /// <summary>
        /// Only ExecuteAll reads this; when true, a play-all run ends with a controller/editor CRC
        /// check that colors the label.
        /// </summary>
        public bool UseRealControllerObject { get; set; }
        public bool IsExecutedFromUnitTest { get; set; }

        /// <summary>
        /// Green marks a loaded script or a passed CRC check; tomato marks a CRC mismatch.
        /// </summary>
        static Color _colorOk = Colors.YellowGreen, _colorError = Colors.Tomato;
        /// <summary>
        /// Static, so the script and position are shared by all instances; a position equal to the
        /// line count means playback has finished.
        /// </summary>
        static List<string> _loadedScript = new List<string>();
        static int _currentPlaybackLine = 0;

        /// <summary>
        /// The wrapped editor, which is also the grid's first child; script commands act on its
        /// TextArea and ControllerProxy.
        /// </summary>
        TextProjectItemEditorBase _editor;
        TextBlock _tbScriptLine;
        Button _btnPlayAll;
        Button _btnStep;
        Button _btnRecord;
        AutoGreyableImage _iconRecord;
        StackPanel _panelPlayback;

        public List<string> DbgDummyModeControllerProgramCode { get; set; } = new List<string>();

        /// <summary>
        /// Protected, so instances come from GetOrCreate, which also detaches the editor from its
        /// previous parent.
        /// </summary>
        protected DebugScriptUI(TextProjectItemEditorBase textEditor)
        {
            _editor = textEditor;

            Focusable = false;
            VerticalAlignment = VerticalAlignment.Top;

            // A WPF element can have only one logical parent, so the editor must already be
            // detached when it reaches here; GetOrCreate removes it from its DockPanel first.
            Children.Add(textEditor);

            _tbScriptLine = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                MinWidth = 120,
                Margin = new Thickness(2),
                IsHitTestVisible = false,
                Text = NextPlaybackLine,
            };

            // The shared script state may still hold an unfinished script from an earlier
            // instance; in that case the label starts green.
            if (_loadedScript.Count > 0 && _loadedScript.Count > _currentPlaybackLine)
                _tbScriptLine.Background = new SolidColorBrush(_colorOk);

            _panelPlayback = new StackPanel() { Orientation = Orientation.Horizontal };

            // The button's Tag holds the recording state as the string "ON" or "OFF", and the
            // click handler compares it with Equals.
            _btnRecord = new Button
            {
                Width = 24,
                Height = 24,
                Focusable = false,
                ToolTip = "Start recording editing actions",
                Margin = new Thickness(0, 0, 3, 0),
                Tag = "OFF",
            };

            _iconRecord = new AutoGreyableImage()
            {
                Source = ImageHelper.LoadCurrentImageFromResources(IconSet.Record_16),
            };
            _btnRecord.Content = _iconRecord;

            _btnRecord.Click += (s, e) =>
            {
                if (s is FrameworkElement btn)
                {
                    // The "ON" branch stops recording and shows the playback buttons again.
                    if (Equals(btn.Tag, "ON"))
                    {
                        btn.Tag = "OFF";
                        DbgEditorScript.StopRecording();
                        _btnRecord.ToolTip = "STOP recording editing actions";
                        _iconRecord.Source = ImageHelper.LoadCurrentImageFromResources(IconSet.Record_16);

                        _panelPlayback.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _btnRecord.ToolTip = "Start recording editing actions";
                        _iconRecord.Source = ImageHelper.LoadCurrentImageFromResources(IconSet.StopRecord_16);

                        // Tag switches to "ON" and the playback buttons are hidden only when
                        // StartRecording reports success; otherwise Tag stays "OFF".
                        if (DbgEditorScript.StartRecording(textEditor))
                        {
                            btn.Tag = "ON";
                            _panelPlayback.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            };

            StackPanel spOuter = new StackPanel() { Orientation = Orientation.Horizontal };

            _btnPlayAll = new Button { Width = 24, Height = 24, Focusable = false };
            _btnPlayAll.Content = new AutoGreyableImage() { Source = ImageHelper.LoadCurrentImageFromResources(IconSet.ProgramRunIcon) };
            // When the script is finished or empty, the user is asked for a new file; a cancelled
            // or missing file aborts without running anything.
            _btnPlayAll.Click += (s, e) =>
            {
                if (_currentPlaybackLine >= _loadedScript.Count)
                {
                    if (!LoadScript(null)) return;
                    _tbScriptLine.Background = new SolidColorBrush(_colorOk);
                }
                ExecuteAll();
            };

            _btnStep = new Button { Width = 24, Height = 24, Focusable = false };
            _btnStep.Content = new AutoGreyableImage() { Source = ImageHelper.LoadCurrentImageFromResources(IconSet.ProgramStepIcon) };

            spOuter.Children.Add(_btnRecord);

            _panelPlayback.Children.Add(_btnPlayAll);
            _panelPlayback.Children.Add(_btnStep);
            _panelPlayback.Children.Add(_tbScriptLine);
            spOuter.Children.Add(_panelPlayback);

            _tbScriptLine.Text = NextPlaybackLine;

            // Runs a single command per click. Any false result from ExecuteNextScriptLine ends
            // the script: the shared state is reset, edits are applied once and the CRC result
            // colors the label. Once playback has finished, the next click loads a new script
            // instead.
            _btnStep.Click += (s, e) =>
            {
                if (!HasPlaybackFinished)
                {
                    if (!ExecuteNextScriptLine())
                    {
                        // The script execution has stopped, probably at end-of-script
                        _currentPlaybackLine = 0;
                        // Emptying the script makes HasPlaybackFinished true, so the next step
                        // click opens the file dialog.
                        _loadedScript.Clear();

                        textEditor.ControllerProxy.ApplyEdits();
                        bool ok = textEditor.ControllerProxy.CheckControllerAndEditorCRC();
                        _tbScriptLine.Background = new SolidColorBrush(ok ? _colorOk : _colorError);
                    }
                }
                else
                {
                    if (LoadScript(null))
                        _tbScriptLine.Background = new SolidColorBrush(_colorOk);
                }
                // Refreshed after every click so the label shows the line that will run next.
                _tbScriptLine.Text = NextPlaybackLine;
            };

            // The toolbar is added after the editor; with no rows or columns defined, both share
            // the grid's single cell.
            Children.Add(spOuter);
        }


        /// <summary>
        /// Returns the wrapper for an editor. In a unit test a new wrapper is always built. An
        /// editor already inside a DebugScriptUI returns that parent at once, without the focus
        /// call. An editor in a DockPanel reuses a DebugScriptUI sibling or is moved into a new
        /// one. Any other parent yields null.
        /// </summary>
        public static DebugScriptUI GetOrCreate(TextProjectItemEditorBase textEditor, bool calledFromUnitTest = false)
        {
            DebugScriptUI selfAdded = null;

            // In unit test the created DebugScriptUI will be added to window as a child.
            // Backgroud record/playback will not work as the UI is not visible.
            if (calledFromUnitTest)
            {
                selfAdded = new DebugScriptUI(textEditor);
            }
            else if (textEditor.Parent is DebugScriptUI parent)
            {
                return parent;
            }
            else if (textEditor.Parent is DockPanel parentDockPanel)
            {
                selfAdded = parentDockPanel.Children.OfType<DebugScriptUI>().FirstOrDefault();
                if (selfAdded == null)
                {
                    // Removal must come before the constructor adds the editor to the new grid, or
                    // WPF rejects the second parent.
                    parentDockPanel.Children.Remove(textEditor);

                    selfAdded = new DebugScriptUI(textEditor);

                    parentDockPanel.Children.Add(selfAdded);
                }
            }

            //  release focus from this control back to the editor
            textEditor.SetFocus();
            return selfAdded;
        }

        static bool ExecuteScriptLine(TextProjectItemEditorBase textEditor, List<string> script, ref int line)
        {
            StringBuilder accumulatedData = null;

            while (line < script.Count)
            {
                var oneLine = script[line++];
                // Inside a @loadProgram block, lines are collected verbatim, with no trimming or
                // comment skipping, and joined by Environment.NewLine with no trailing newline.
                // For example, "a" and "b" followed by @endLoadProgram become "a" + NewLine + "b".
                // That text replaces the whole document in one step.
                if (accumulatedData != null)
                {
                    if (accumulatedData != null && oneLine.Trim().Equals("@endLoadProgram", StringComparison.OrdinalIgnoreCase))
                    {
                        textEditor.TextArea.Selection = Selection.Create(textEditor.TextArea, 0, textEditor.TextArea.Document.TextLength);
                        textEditor.TextArea.Selection.ReplaceSelectionWithText(accumulatedData.ToString());
                        // Clearing the undo stack keeps the loaded program from being undone by
                        // later @Undo commands.
                        textEditor.TextArea.Document.UndoStack.ClearAll();
                        accumulatedData = null;
                        return true;
                    }
                    if (accumulatedData.Length > 0)
                        accumulatedData.Append(Environment.NewLine);
                    accumulatedData.Append(oneLine);
                    continue; // NO newline or formfeed after file content!
                }

                var nlTrim = oneLine.TrimStart();
                // Comments starting with '#' and blank lines do not count as a step and are passed
                // over in the same call.
                if (nlTrim.StartsWith("#") || nlTrim.Length == 0)
                    continue;
                if (nlTrim.StartsWith("@replace", StringComparison.OrdinalIgnoreCase))
                {
                    var parsed = DbgEditorScript.ParsedCmd.Parse(nlTrim);
                    // A malformed @replace returns false, which ends playback at this line.
                    if (parsed == null || parsed.Strings == null || parsed.Strings.Length != 4 ||
                        parsed.Args == null || parsed.Args.Length < 2)
                        return false;
                    // The first string of a variable length array is a tag, the second is a key. Then follow variable number of tagged strings/ints
                    // Get the first string's content
                    parsed.DecodeString(0); // this just updates the following args
                    var txt = parsed.DecodeString(2);
                    // TryParse leaves 0 when a value is missing or not numeric. For example,
                    // "offset:10 length:5" replaces characters 10 to 14, while a missing length
                    // inserts txt at the offset.
                    Int32.TryParse(parsed.Arg("offset:"), out int offset);
                    Int32.TryParse(parsed.Arg("length:"), out int length);

                    textEditor.TextArea.Selection = Selection.Create(textEditor.TextArea, offset, offset + length);
                    textEditor.TextArea.Selection.GetText(); // appease the "eats a delete event" bug
                    textEditor.TextArea.Selection.ReplaceSelectionWithText(txt);

                    return true;
                }
                if (nlTrim.StartsWith("@loadProgram", StringComparison.OrdinalIgnoreCase))
                {
                    // loadProgram...endLoadProgram may span many lines
                    accumulatedData = new StringBuilder(16 * 1024);
                    continue;
                }
                // Returns false with no other effect; callers treat it like the end of the script.
                if (nlTrim.Equals("@stop", StringComparison.OrdinalIgnoreCase))
                    return false;
                if (nlTrim.Equals("@SyncCheck", StringComparison.OrdinalIgnoreCase))
                {
                    textEditor.ControllerProxy.CheckControllerAndEditorCRC();
                    return true;
                }
                if (nlTrim.Equals("@Cut", StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationCommands.Cut.Execute(null, textEditor.TextArea);
                    return true;
                }
                if (nlTrim.Equals("@Copy", StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationCommands.Copy.Execute(null, textEditor.TextArea);
                    return true;
                }
                if (nlTrim.Equals("@Paste", StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationCommands.Paste.Execute(null, textEditor.TextArea);
                    return true;
                }
                // Matches "@Undo" alone or followed by whitespace, so "@Undo 3" still undoes once.
                // "@UndoX" is not matched here and goes on to the later checks.
                if (nlTrim.StartsWith("@Undo", StringComparison.OrdinalIgnoreCase))
                {
                    if (nlTrim.Length == 5 || Char.IsWhiteSpace(nlTrim[5]))
                    {
                        ApplicationCommands.Undo.Execute(null, textEditor.TextArea);
                        return true;
                    }
                }
                if (nlTrim.Equals("@Redo", StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationCommands.Redo.Execute(null, textEditor.TextArea);
                    return true;
                }
                //@select offset:272 length:45
                if (nlTrim.StartsWith("@select ", StringComparison.OrdinalIgnoreCase))
                {
                    var parsed = DbgEditorScript.ParsedCmd.Parse(nlTrim);
                    if (parsed == null || parsed.Strings == null || parsed.Strings.Length != 3 ||
                        parsed.Args == null || parsed.Args.Length < 2)
                        return false;
                    // The first string of a variable length array is a tag, the second is a key. Then follow variable number of tagged strings/ints
                    // Get the first string's content
                    parsed.DecodeString(0); // this just updates the following args
                    Int32.TryParse(parsed.Arg("offset:"), out int offset);
                    Int32.TryParse(parsed.Arg("length:"), out int length);
                    int docEnd = textEditor.TextArea.Document.TextLength;
                    if (offset >= 0 && offset < docEnd && offset + length <= docEnd)
                        textEditor.TextArea.Selection = Selection.Create(textEditor.TextArea, offset, offset + length);
                    return true;
                }

                //@moveCaret line:8 col:46
                if (nlTrim.StartsWith("@moveCaret", StringComparison.OrdinalIgnoreCase))
                {
                    var parsed = DbgEditorScript.ParsedCmd.Parse(nlTrim);
                    if (parsed == null || parsed.Strings == null || parsed.Strings.Length != 3 ||
                        parsed.Args == null || parsed.Args.Length < 2)
                        return false;
                    // AvalonEdit's TextLocation is 1-based, so "line:8 col:46" puts the caret on
                    // the eighth line, 46th column; missing values become 0.
                    Int32.TryParse(parsed.Arg("line:"), out int lineIdx);
                    Int32.TryParse(parsed.Arg("col:"), out int colIdx);
                    textEditor.TextArea.Caret.Location = new TextLocation(lineIdx, colIdx);
                    return true;
                }
                if (nlTrim.StartsWith("@type:", StringComparison.OrdinalIgnoreCase))
                {
                    // @type:"blah\nblah\n"
                    var txt = nlTrim.Substring(@"@type:".Length);

                    if (textEditor.DbgScriptUI.IsExecutedFromUnitTest)
                        DbgEditorScript.Send(textEditor.TextArea, txt, Key.None);
                    else if (txt.Equals(@"\n", StringComparison.OrdinalIgnoreCase))
                        DbgEditorScript.Send(textEditor.TextArea, txt, Key.Return);
                    else if (txt.Equals(@"\u007F", StringComparison.OrdinalIgnoreCase))
                        DbgEditorScript.Send(textEditor.TextArea, txt, Key.Delete);
                    else if (txt.Equals(@"\t", StringComparison.OrdinalIgnoreCase))
                        DbgEditorScript.Send(textEditor.TextArea, txt, Key.Tab);
                    else if (txt.Equals(@"\b", StringComparison.OrdinalIgnoreCase))
                        DbgEditorScript.Send(textEditor.TextArea, txt, Key.Back);
                    else
                        DbgEditorScript.Send(textEditor.TextArea, txt, Key.None);

                    return true;
                }
                if (nlTrim.Equals("@dumpEditor", StringComparison.OrdinalIgnoreCase))
                {
                    // Walks the lines without producing output; the command always returns true.
                    foreach (var dl in textEditor.Document.Lines)
                    {
                    }
                    return true;
                }
                if (nlTrim.Equals("@dumpController", StringComparison.OrdinalIgnoreCase))
                {
                    var program = textEditor.Program;
                    var con = program.RemoteState == null ? null : program.RemoteState.Controller;
                    if (con != null)
                    {
                        // The controller copy is written next to the program file with
                        // ".controller" appended and then read to its end.
                        var tmpFile = program.FileNameAndPath + ".controller";
                        try
                        {
                            // Any exception from the transfer or the read is swallowed, so
                            // playback continues and the command returns true.
                            con.TransferFromController(tmpFile, program.RemoteState.ItemName, program.Type, program.Storage);

                            using (var fileStm = new StreamReader(tmpFile))
                            {
                                while (fileStm.ReadLine() != null) { }
                            }
                        }
                        catch (Exception) { }
                    }
                    return true;
                }
                if (nlTrim.Equals("@dumpAccumulator", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (nlTrim.StartsWith("@dumpLength:", StringComparison.OrdinalIgnoreCase))
                {
                    // @dumpLength:646 checks the imported controller source file length (in the test)
                    return true;
                }
                if (nlTrim.Equals("@clearUndo", StringComparison.OrdinalIgnoreCase))
                {
                    textEditor.TextArea.Document.UndoStack.ClearAll();
                    return true;
                }
                // In ExecuteAll this halts the loop with the position just after @pause, so a
                // later play-all resumes there; the step handler treats it like the end of the
                // script.
                if (nlTrim.Equals("@pause", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                // @drop lines are skipped like comments; any other unrecognised line breaks out
                // and returns false.
                if (!nlTrim.StartsWith("@drop", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
            }
            return false; // may be EOF!
        }

        bool ExecuteNextScriptLine()
        {
            return ExecuteScriptLine(_editor, _loadedScript, ref _currentPlaybackLine);
        }

        /// <summary>
        /// A null path opens a file dialog; cancelling returns false and leaves the current script
        /// untouched. With a path, the shared script is emptied before the existence check, so a
        /// missing file leaves no script and returns false.
        /// </summary>
        public bool LoadScript(string scriptFile)
        {
            // http://msdn.microsoft.com/en-us/library/microsoft.win32.openfiledialog.aspx
            if (scriptFile == null)
            {
                var dlg = new FileOpenDialog("mp4edd");

                dlg.Filter = "Editor Dump Data|*.mp4edd";
                dlg.DefaultExt = "mp4edd";
                dlg.Multiselect = false;

                // Show open file dialog box
                if (!dlg.ShowDialog(MPSingletons.MainWindow.Window).GetValueOrDefault())
                    return false;

                // Open document
                scriptFile = dlg.FileName;
            }
            _loadedScript.Clear();
            _currentPlaybackLine = 0;

            if (File.Exists(scriptFile))
            {
                using (var streamReader = new StreamReader(scriptFile))
                {
                    string tmp;
                    while ((tmp = streamReader.ReadLine()) != null)
                        _loadedScript.Add(tmp);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Formats a line for the label with its index left-aligned in two characters; for example,
        /// index 3 with text "abc" gives "3 : abc". An empty script gives an empty string, and a
        /// position past the end gives "&lt;end of script&gt;".
        /// </summary>
        private string ScriptLine(int line)
        {
            if (_loadedScript.Count == 0)
                return string.Empty;

            if (line < _loadedScript.Count)
                return string.Format("{0,-2}: {1}", line, _loadedScript[line]);
            else
                return "<end of script>";
        }
        private string NextPlaybackLine { get { return ScriptLine(_currentPlaybackLine); } }
        private bool HasPlaybackFinished { get { return _currentPlaybackLine >= _loadedScript.Count; } }

        /// <summary>
        /// Runs commands until the first false result or the end of the script, refreshing the
        /// label before each one. It then drains the edit accumulator and, when
        /// UseRealControllerObject is set, colors the label by the CRC check.
        /// </summary>
        public void ExecuteAll()
        {
            while (_currentPlaybackLine < _loadedScript.Count)
            {
                _tbScriptLine.Text = NextPlaybackLine;
                if (!ExecuteNextScriptLine())
                    break;
            }
            _tbScriptLine.Text = NextPlaybackLine;
            // ApplyEdits is called repeatedly until no edits remain; the loop ends only if each
            // call shrinks the Edits list.
            while (_editor.ControllerProxy.DbgEditAccumulator.Edits.Count > 0)
            {
                _editor.ControllerProxy.ApplyEdits();
            }

            if (UseRealControllerObject)
            {
                var ok = _editor.ControllerProxy.CheckControllerAndEditorCRC();
                _tbScriptLine.Background = new SolidColorBrush(ok ? _colorOk : _colorError);
            }
        }

        /// <summary>
        /// Rewrites a line by uppercasing a fixed set of keywords and turning "?" into PRINT; all
        /// other words are kept. Splitting on single spaces keeps empty words, so runs of spaces
        /// survive. For example, "?  x" becomes "PRINT  x" and "if a" becomes "IF a".
        /// </summary>
        internal string DummyChangeLine(string lineText)
        {
            var words = lineText.Replace("\\s+", " ").Split(' ');
            var result = string.Empty;

            for (int wordNr = 0; wordNr < words.Length; wordNr++)
            {
                var word = words[wordNr];
                // use uppercase pretty-ones for the accumulator
                var sep = wordNr == 0 ? "" : " ";
                if (word == "?")
                    result += sep + "PRINT";
                else if (word.Equals("if", StringComparison.OrdinalIgnoreCase))
                    result += sep + "IF";
                else if (word.Equals("ELSE", StringComparison.OrdinalIgnoreCase))
                    result += sep + "ELSE";
                else if (word.Equals("end", StringComparison.OrdinalIgnoreCase))
                    result += sep + "END";
                else if (word.Equals("while", StringComparison.OrdinalIgnoreCase))
                    result += sep + "WHILE";
                else if (word.Equals("wend", StringComparison.OrdinalIgnoreCase))
                    result += sep + "WEND";
                else if (word.Equals("scope", StringComparison.OrdinalIgnoreCase))
                    result += sep + "SCOPE";
                else if (word.Equals("for", StringComparison.OrdinalIgnoreCase))
                    result += sep + "FOR";
                else if (word.Equals("case", StringComparison.OrdinalIgnoreCase))
                    result += sep + "CASE";
                else if (word.Equals("stop", StringComparison.OrdinalIgnoreCase))
                    result += sep + "STOP";
                else if (word.Equals("start", StringComparison.OrdinalIgnoreCase))
                    result += sep + "START";
                else if (word.Equals("function", StringComparison.OrdinalIgnoreCase))
                    result += sep + "FUNCTION";
                else if (word.Equals("open", StringComparison.OrdinalIgnoreCase))
                    result += sep + "OPEN";
                else if (word.Equals("vr", StringComparison.OrdinalIgnoreCase))
                    result += sep + "VR";
                else if (word.Equals("table", StringComparison.OrdinalIgnoreCase))
                    result += sep + "TABLE";
                else if (word.Equals("string", StringComparison.OrdinalIgnoreCase))
                    result += sep + "STRING";
                else if (word.Equals("to", StringComparison.OrdinalIgnoreCase))
                    result += sep + "TO";
                else if (word.Equals("repeat", StringComparison.OrdinalIgnoreCase))
                    result += sep + "REPEAT";
                else
                    result += sep + word;
            }

            return result;
        }
    }
}
