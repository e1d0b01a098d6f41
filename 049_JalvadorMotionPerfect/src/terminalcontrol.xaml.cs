/*
 * Implements a WPF terminal view that links one controller channel to an on-screen terminal
 * output. Keys and text are turned into character strings, and MyTool.AsyncSend queues them in an
 * output buffer whose reader writes them to the controller. Characters from the controller go into
 * an input buffer whose reader calls ReceiveAndDispatch, which checks them against pending typed
 * characters and passes them to the UI thread. MyTool owns the buffers, readers, log, script
 * runner and macro buttons: OnWakeUp starts them and registers with the controller, and
 * OnHibernate undoes this. TerminalToolFactory builds one control per channel and describes its
 * channel 0, 5, 6 and 7 menu and toolbar entries, which InstallUIComponents turns into UI
 * creators.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Jalvador.MotionPerfect
{
    using Jalvador.CommunicationsLibrary;
    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.MotionPerfect.Themes;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Functionalities;
    using Jalvador.SharedLibrary.Interfaces;
    using Jalvador.Themes;
    using IconSet = Jalvador.MotionPerfect.Themes.IconSet;
    using DropDownButton = SharedLibrary.DropDownButton;

    /// <summary> Terminal tool implementation. </summary>
    public partial class TerminalControl : UserControl, IFindReplaceTextProvider, IDocumentContainer, IHelp, IDocumentControl, IToolControl
    {
        #region Delegates

        #region AsyncSendDlg

        /// <summary> Async send result completion notify delagate. </summary>
        public delegate void AsyncSendDelegate(bool success, string errString);

        #endregion

        /// <summary> Raised when the terminal output receives a prompt. </summary>
        public event EventHandler PromptReceived;

        /// <summary> Raised after data was sent to the controller. </summary>
        public event AsyncSendDelegate AsyncSendEvent;

        /// <summary>
        /// Forwards the output control's PromptReceived to this control's subscribers with the
        /// control itself as sender, so listeners need no reference to the inner output. OnWakeUp
        /// subscribes it and OnHibernate unsubscribes it.
        /// </summary>
        private void OnPromptReceived(object sender, EventArgs e)
        {
            PromptReceived?.Invoke(this, e);
        }

        #endregion

        #region Private members

        #region Constants

        /// <summary>
        /// Keys that identify the menu item, toolbar button and drop-down button as UI components,
        /// and the parent keys they are placed under when the functionality description and UI
        /// creators are built.
        /// </summary>
        private const string MenuItemKey = "MainWindow.Menu.Tools.TerminalControl";
        private const string ToolbarButtonKey = "MainWindow.Menu.Tools.TerminalControlButton";
        private const string ToolbarDropDownButtonKey = "MainWindow.Menu.Tools.TerminalControlDdb";

        private const string ToolMenuParentKey = "MainWindow.Menu.Tools";
        private const string ToolBarParentKey = "MainWindow.ToolBar";

        /// <summary>
        /// Keys into the terminal resource dictionary returned by MyResources, from which menu
        /// items, search menus and toolbar buttons are fetched.
        /// </summary>
        private const string MenuItemStaticResourceKey = "miTerminal";
        private const string MenuItemSearchStaticResourceKey = "miSearch";
        private const string MenuItemSearchFindStaticResourceKey = "miSearchFind";
        private const string ButtonStaticResourceKey = "btnTerminal";
        private const string DropDownButtonStaticResourceKey = "ddbTerminal";

        /// <summary>
        /// Setting keys for the four channels offered to users. They are registered in
        /// CreateDescription and checked one by one for accessibility in InstallUIComponents.
        /// </summary>
        private const string FunctionalityChannel0Key = "TerminalControl.Channel.0";
        private const string FunctionalityChannel5Key = "TerminalControl.Channel.5";
        private const string FunctionalityChannel6Key = "TerminalControl.Channel.6";
        private const string FunctionalityChannel7Key = "TerminalControl.Channel.7";

        private const string MenuItemTerminalChannel0 = "miTerminalChannel0";
        private const string MenuItemTerminalChannel5 = "miTerminalChannel5";
        private const string MenuItemTerminalChannel6 = "miTerminalChannel6";
        private const string MenuItemTerminalChannel7 = "miTerminalChannel7";

        /// <summary> Keyword to specify terminal channel for a command. </summary>
        public const string s_kwChannel = "Channel";

        /// <summary> Macro separator elemens don't require spaces. </summary>
        private const string SingleCharTerminalCommandElemens = "()[]{},.\"\'";

        /// <summary> Macro separator elements. </summary>
        private const string SpaceElementsInTerminalCommand = " \t";

        #endregion

        #region Fields

        /// <summary> Characters typed in and awaiting their echo. </summary>
        WaitableBuffer<char> _charsTypedIn = new WaitableBuffer<char>(2048);

        /// <summary>
        /// Gate for all outgoing input: key commands, typed text and pastes are sent only while
        /// this is true. EnableInput and DisableInput switch it, and DisableInput is also reached
        /// from the output reader's callback when a write fails.
        /// </summary>
        private bool _inputEnabled = false;

        /// <summary>
        /// Armed only by the key event for D while the left Ctrl key is down; the very next key
        /// event either uses it (T toggles debug mode) or clears it.
        /// </summary>
        private bool _trackDebugKey = false;
        private bool _debugMode = false;

        /// <summary>
        /// Tool object holding the channel, buffers, readers, log and scripting. It is also the
        /// DataContext, so XAML bindings resolve against it.
        /// </summary>
        private MyTool _tool;

        #endregion

        #region Construction

        /// <summary>
        /// The tool is created and set as DataContext before InitializeComponent, so bindings
        /// declared in XAML have their source when the visual tree is built; UpdateUI then adds
        /// search menus if enabled.
        /// </summary>
        public TerminalControl(int iChannel)
        {
            _tool = new MyTool(this, iChannel);
            DataContext = _tool;
            InitializeComponent();
            UpdateUI();
        }

        /// <summary> Adds search items to the menus when find and replace is enabled. </summary>
        public void UpdateUI()
        {
            // Reads the factory's IsFindReplaceEnable flag at the time of the call. A control
            // built while it is false gets no search items, and each call made while it is true
            // adds another separator and set of items to both menus.
            if (Factory.IsFindReplaceEnable)
            {
                __TerminalOutput.ContextMenu.Items.Add(new Separator());
                __TerminalOutput.ContextMenu.Items.Add(MyResources[MenuItemSearchFindStaticResourceKey]);

                var searchMenu = MyResources[MenuItemSearchStaticResourceKey] as MenuItem;
                searchMenu.Items.Insert(0, MyResources[MenuItemSearchFindStaticResourceKey]);
                __mainMenu.Items.Add(searchMenu);
            }
        }

        #endregion

        #region Terminal controllers

        /// <summary>
        /// Character reception callback.
        /// </summary>
        /// <param name="data">New character array. Value is assigned with a valid data.
        ///                    Use length to get number of characters valid to process.
        ///                    Array stays valid only for the duration of the call. [Required]</param>
        /// <param name="cancelEvent">Cancel event to be triggered when action is caneled.
        ///                           Triggering event must ignore eplaining action. [Required]</param>
        /// <param name="offset">Offset within an array to start processing with.</param>
        /// <param name="length">Number of characters to process from the array.</param>
        void ReceiveAndDispatch(char[] data, int offset, int length, EventWaitHandle cancelEvent)
        {
            bool recordMatch = true;

            // Get rid of unecho characters send earlier.
            // Make sure receive buffer does not contain overwritten typing characters.
            char chRead = '\0';
            int i;
            // Each received character consumes one pending typed character and is compared with
            // it. On the first mismatch all pending typed characters are discarded, and the loop
            // stops early once none remain. The received data itself is not changed here: every
            // character still goes to the output below.
            for (i = 0; i < length; i++)
            {
                if (_charsTypedIn.Read(ref chRead, 0))
                {
                    if (data[offset + i] != chRead)
                    {
                        _charsTypedIn.SetEmpty();
                        recordMatch = false;
                        break;
                    }
                }
                else
                    break;
            }
            recordMatch = recordMatch && i == length;
            
            // Initializing is set by OnWakeUp, so only the first block received after waking is
            // checked. The flag is cleared whether or not a leading line break was found.
            if (_tool.Initializing)
            {
                // Omit new line after "RdKey" answer in a form of '\r\n'.
                if (length > 1 && data[offset] == '\r' && data[offset + 1] == '\n')
                {
                    // Example: a first block "\r\n>" with offset 0 and length 3 becomes offset 2
                    // and length 1, so only ">" reaches the output.
                    offset += 2;
                    length -= 2;
                }
                _tool.Initializing = false;
            }
            
            // De-skewing non-transparent link using kind of ping-pong event. In this case
            // main thread updates views while receive buffer can be further dequeued.
            DispatcherOperation op = Dispatcher.BeginInvoke(
                                         DispatcherPriority.Background,
                                         (Action)delegate
                                         {
                                             __TerminalOutput.OnProcessIncommingData(data, offset, length);
                                             __TerminalOutput.ScrollToTerminalCaret();
                                         }
                                         );
            // The data array is only valid for the duration of this call, so the reader thread
            // must not return until the UI thread has used it. It polls the queued operation in 1
            // ms steps and returns once it has completed or been aborted.
            do
            {
                switch (op.Wait(ts1ms))
                {
                    case DispatcherOperationStatus.Aborted:
                    case DispatcherOperationStatus.Completed:
                        return;
                }
            }
            while (!cancelEvent.WaitOne(0));
            // Reached only when the reader's end-thread event is set before the UI operation ran.
            // Aborting the still-queued operation keeps it from later reading the array after the
            // reader has gone.
            op.Abort();
        }

        /// <summary>
        /// May be called from non-UI threads (the connection-state handler), so the opacity change
        /// is queued to the dispatcher; full opacity marks the terminal as accepting input.
        /// </summary>
        void EnableInput()
        {
            _inputEnabled = true;

            this.Dispatcher.BeginInvoke(
                           (Action)delegate
                           {
                               __TerminalOutput.Opacity = 1.0;
                           }
                           );
        }

        /// <summary>
        /// Clears the input gate at once but dims the output through the dispatcher, because
        /// callers include the output reader's callback after a failed write. The message argument
        /// is not used in this method.
        /// </summary>
        void DisableInput(string message)
        {
            _inputEnabled = false;

            this.Dispatcher.BeginInvoke(
                           (Action)delegate
                           {
                               __TerminalOutput.Opacity = 0.3;
                           }
                           );
        }

        #endregion

        #region UI event handling

        /// <summary>
        /// Only handles keys while the output control has focus and the controller is connected.
        /// Special keys map to controller key sequences; keys with no mapping leave keyCommand null
        /// and send nothing here, since printable characters are handled by Input_PreviewTextInput.
        /// </summary>
        private void Input_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender == __TerminalOutput && Tool.Controller.IsConnected)
            {
                string keyCommand = null;

                switch (e.Key)
                {
                    case System.Windows.Input.Key.Back: // Back Space
                        // With either Ctrl key held, Backspace, Right, Left and Delete send word
                        // or to-end variants instead of the plain single-character sequences.
                        if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                            keyCommand = "\x1b\x17"; // Delete Back Word
                        else
                            keyCommand = "\x1b\x8"; // Delete Left
                        break;

                    case System.Windows.Input.Key.Up:
                        keyCommand = "\x1b[A"; // Recall Prior Line
                        break;

                    case System.Windows.Input.Key.Down:
                        keyCommand = "\x1b[B";// Recall Next Line
                        break;

                    case System.Windows.Input.Key.Right:
                        if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                            keyCommand = "\x1b\x18"; // Jump Forward Word
                        else
                            keyCommand = "\x1b[C"; // Cursor Right
                        break;

                    case System.Windows.Input.Key.Left:
                        if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                            keyCommand = "\x1b\x1a"; // Backup Word
                        else
                            keyCommand = "\x1b[D"; // Cursor Left
                        break;

                    case System.Windows.Input.Key.Delete:
                        if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                            keyCommand = "\x1b\x1"; // Delete To End
                        else
                            keyCommand = "\x1b\x4"; // Delete Right
                        break;

                    case System.Windows.Input.Key.Space:
                        keyCommand = " "; // Space Should be '\x1b ' but controller refuses
                        break;

                    case System.Windows.Input.Key.Return:
                        if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                        {
                            // Ctrl+Enter runs the selection or clipboard instead of sending a
                            // Return; it returns before the debug-key tracking and sending below
                            // run.
                            OnCopyPasteAndRun();
                            return;
                        }
                        else
                            keyCommand = "\r"; // Manual Return
                        break;

                    case System.Windows.Input.Key.T:
                        // Second key of the Ctrl+D, T pair. It toggles the debug toolbar, disarms
                        // tracking and marks the key handled so no T is typed.
                        if (_trackDebugKey)
                        {
                            SwitchToDebugMode(!_debugMode);
                            _trackDebugKey = false;
                            e.Handled = true;
                            return;
                        }
                        break;

                    case System.Windows.Input.Key.Home:
                        keyCommand = "\x1b\x2"; // Beginning Of Line
                        break;

                    case System.Windows.Input.Key.End:
                        keyCommand = "\x1b\x5"; // End Of Line
                        break;

                    case System.Windows.Input.Key.Escape:
                        keyCommand = "\x1b\x3"; // Cancel Line
                        break;

                    case Key.Tab:
                        keyCommand = "\x1b\x9"; // Complete Word
                        break;

                    case System.Windows.Input.Key.Insert:
                        keyCommand = "\x1b\x14"; // Insert State
                        break;

                    case System.Windows.Input.Key.F7:
                        keyCommand = "\x1b\x16"; // VT100 Reset Device
                        break;

                    default:
                        // Any unmapped key disarms the debug pair, though the assignment after the
                        // switch sets the flag again in every case.
                        _trackDebugKey = false;
                        break;
                }
                // Re-arms tracking only for D with the left Ctrl key down; for every other key,
                // including T after use, the flag ends up false.
                _trackDebugKey = e.Key == Key.D && e.KeyboardDevice.IsKeyDown(Key.LeftCtrl);
                // Mapped keys are sent and marked handled only while input is enabled. Otherwise
                // the event is left unhandled for the output control.
                if (!String.IsNullOrEmpty(keyCommand) && _inputEnabled)
                {
                    _tool.AsyncSend(keyCommand);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Text input is always marked handled, so typed characters never enter the output control
        /// directly and appear only when the controller echoes them.
        /// </summary>
        private void Input_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
            if (!_inputEnabled)
                return;
            if (e.Text.Length > 0)
            {
                // Records the first typed character so ReceiveAndDispatch can match its echo. If
                // the pending buffer cannot take it, all pending characters are dropped rather
                // than keeping a stale partial record.
                if (!_charsTypedIn.Write(e.Text[0]))
                    _charsTypedIn.SetEmpty();
                _tool.AsyncSend(e.Text);
            }
        }
        /// <summary>
        /// Debug toolbar buttons inject cursor and erase sequences straight into the output control
        /// as if received, without sending anything to the controller, so the output's handling of
        /// each sequence can be checked locally.
        /// </summary>
        private void Button_UpClick(object sender, RoutedEventArgs e)
        {
            char[] data = new char[3] { (char)0x1b, '[', 'A' };
            __TerminalOutput.OnProcessIncommingData(data, 0, data.Length);
        }

        private void Button_DownClick(object sender, RoutedEventArgs e)
        {
            char[] data = new char[3] { (char)0x1b, '[', 'B' };
            __TerminalOutput.OnProcessIncommingData(data, 0, data.Length);
        }

        private void Button_LeftClick(object sender, RoutedEventArgs e)
        {
            char[] data = new char[3] { (char)0x1b, '[', 'D' };
            __TerminalOutput.OnProcessIncommingData(data, 0, data.Length);
        }

        private void Button_RightClick(object sender, RoutedEventArgs e)
        {
            char[] data = new char[3] { (char)0x1b, '[', 'C' };
            __TerminalOutput.OnProcessIncommingData(data, 0, data.Length);
        }

        private void Button_ClearDownClick(object sender, RoutedEventArgs e)
        {
            // Erase sequences with parameter 0 and 1, the standard VT100 erase below and above the
            // cursor, fed locally like the cursor buttons.
            char[] data = new char[4] { (char)0x1b, '[', '0', 'J' };
            __TerminalOutput.OnProcessIncommingData(data, 0, data.Length);
        }

        private void Button_ClearUpClick(object sender, RoutedEventArgs e)
        {
            char[] data = new char[4] { (char)0x1b, '[', '1', 'J' };
            __TerminalOutput.OnProcessIncommingData(data, 0, data.Length);
        }

        /// <summary>
        /// Feed clipboard text to the terminal output as received data.
        /// </summary>
        private void Button_PasteClick(object sender, RoutedEventArgs e)
        {
            // Clipboard text is shown as if the controller had sent it, not sent to the
            // controller. Clipboard access errors are logged instead of propagating to the button
            // handler.
            try
            {
                if (Clipboard.ContainsText())
                {
                    char[] data = Clipboard.GetText().ToCharArray();
                    __TerminalOutput.OnProcessIncommingData(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Enables or disables debug mode.
        /// </summary>
        /// <param name="enabled">Debug mode on/off.</param>
        void SwitchToDebugMode(bool enabled)
        {
            // Does nothing if the mode is unchanged; otherwise the debug toolbar is shown or
            // collapsed to match.
            if (_debugMode == enabled)
                return;
            _debugMode = enabled;

            if (_debugMode)
            {
                this.__debugToolbar.Visibility = Visibility.Visible;
            }
            else
            {
                this.__debugToolbar.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Context Menu event

        private void Cmd_ClearAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Cmd_ClearAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Clears only the local text. On channel 0 the same line-cancel sequence that OnWakeUp
            // sends at start is sent to the controller as well.
            __TerminalOutput.ClearText();

            if (_tool.Channel == 0)
            {
                _tool.AsyncSend("\x1b\x3"); // Cancel Line
            }
        }

        private void Cmd_CopyPasteAndRun_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            OnCopyPasteAndRun();
            e.Handled = true;
        }

        private void Cmd_CopyPasteAndRun_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Enabled when the output is enabled and there is either a selection or clipboard
                // text. Clipboard queries can throw, and any exception simply disables the
                // command.
                e.CanExecute = __TerminalOutput.IsEnabled &&
                               (__TerminalOutput.SelectionLength > 0 || Clipboard.ContainsText());
            }
            catch (Exception)
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void OnCopyPasteAndRun()
        {
            // A selection is copied to the clipboard first, replacing what the user had there, so
            // the paste below runs the selection; with no selection the current clipboard text is
            // run.
            if (__TerminalOutput.SelectionLength > 0)
            {
                __TerminalOutput.Copy();
            }
            PasteTextFromClipboard(true);
        }

        private void OnCopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = __TerminalOutput.SelectionLength > 0;
        }
        private void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            __TerminalOutput.Copy();
        }

        private void OnPasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Pasting needs input enabled, an enabled output and text on the clipboard, the same
            // conditions PasteTextFromClipboard checks before sending.
            e.CanExecute = _inputEnabled && __TerminalOutput.IsEnabled &&
                           Clipboard.ContainsText();
        }

        private void OnPaste(object sender, ExecutedRoutedEventArgs e)
        {
            PasteTextFromClipboard(false);
            e.Handled = true;
        }

        #endregion

        #region Logging related methods

        private void Cmd_OpenLog_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Lets the log choose a file, using this control's window as owner for any dialog.
            _tool.Log.ChooseLogFile(Window.GetWindow(this));
        }

        private void Cmd_CloseLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Closing is offered only while a log file name is set. Assigning an empty name in
            // Cmd_CloseLog_Execute is what closes it.
            e.CanExecute = !string.IsNullOrEmpty(_tool.Log.LogFile);
        }

        private void Cmd_CloseLog_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _tool.Log.LogFile = string.Empty;
        }

        #endregion

        #region Script related methods

        private void Cmd_EditScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Editing and every run mode are disabled while a script runs, so only one script runs
            // at a time; only Stop is enabled during a run.
            e.CanExecute = !_tool.Script.IsScriptRunning;
        }

        private void Cmd_EditScript_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _tool.Script.Edit(Window.GetWindow(this));
        }

        private void Cmd_RunScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_tool.Script.IsScriptRunning;
        }

        private void Cmd_RunScript_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _tool.Script.Run(Window.GetWindow(this), TerminalScripting.RunMode.NoLog);
        }

        private void Cmd_RunScriptLogged_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_tool.Script.IsScriptRunning;
        }

        private void Cmd_RunScriptLogged_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _tool.Script.Run(Window.GetWindow(this), TerminalScripting.RunMode.Logged);
        }

        private void Cmd_RunTestScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_tool.Script.IsScriptRunning;
        }

        private void Cmd_RunTestScript_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _tool.Script.Run(Window.GetWindow(this), TerminalScripting.RunMode.Test);
        }

        private void Cmd_StopScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _tool.Script.IsScriptRunning;
        }

        private void Cmd_StopScript_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _tool.Script.Stop();
        }

        private void Cmd_BlastScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_tool.Script.IsScriptRunning;
        }

        private void Cmd_BlastScript_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _tool.Script.Run(Window.GetWindow(this), TerminalScripting.RunMode.Blast);
        }

        private void Cmd_Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Closing hibernates the tool, which runs MyTool.OnHibernate and raises Closed.
            Tool?.Hibernate();
        }


        /// <summary>
        /// Sends clipboard text only while input is enabled, with a trailing Return when runCommand
        /// is true. Clipboard errors are logged rather than thrown to the command handlers.
        /// </summary>
        private void PasteTextFromClipboard(bool runCommand)
        {
            try
            {
                if (Clipboard.ContainsText() && _inputEnabled)
                {
                    string text = Clipboard.GetText();
                    SendCommandString(text, runCommand);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Send string to the tool.
        /// </summary>
        /// <param name="command"> A command to send. </param>
        /// <param name="run"> If true send command with Return char to execute command. </param>
        public void SendCommandString(string command, bool run)
        {
            // An empty command only sends Return when it is to be run.
            if (string.IsNullOrEmpty(command))
            {
                // Example: an empty command with run true sends just "\r". With run false nothing
                // is sent, and the method also never indexes an empty string below.
                if (run)
                    command = "\r";
                else
                    return;
            }
            char lastChar = command[command.Length - 1];

            // Example: "abc" with run true becomes "abc\r", while "abc\r" is sent unchanged. Only
            // the last character is checked, so inner Returns in pasted text are sent as they are.
            if (run && lastChar != '\r')
                command = command + "\r";

            _tool.AsyncSend(command);
        }

        #endregion

        #region Channel command buttons

        /// <summary>
        /// The dialog is given the current macro list; only when the main window exists and the
        /// dialog returns true is the list replaced by the dialog's ButtonList.
        /// </summary>
        private void Click_OpenMacroDialogBtn(object sender, RoutedEventArgs e)
        {
            var dlg = new TerminalMacroButtonsWindow(_tool.MacroCommands);

            IMainWindow mw = _tool.MainWindow;
            if (mw != null && mw.ShowChildDialog(this, dlg, true, WindowLocation.FromMouse) == true)
            {
                _tool.SetMacroCommands(dlg.ButtonList);
            }
        }

        private void ButtonToolBar_Click(object sender, RoutedEventArgs e)
        {
            // Each macro toolbar button carries its ButtonData as DataContext. Its command is
            // always sent with a Return so the controller runs it.
            if (sender is Button btn && btn.DataContext is ButtonData bdata)
            {
                SendCommandString(bdata.Command, run: true);
            }
        }
        #endregion

        #endregion

        #region Tool class

        /// <summary>
        /// Per-channel tool state and lifecycle. It owns the two buffer-and-reader pairs that move
        /// characters between the controller and the control, plus the log, script runner and the
        /// observable macro list that the toolbar binds to.
        /// </summary>
        private class MyTool : Tool<TerminalControl>
        {
            #region Serialized content

            /// <summary>
            /// XML element names for the macro toolbar file written by ToXml and read by FromXML;
            /// changing them makes earlier saved files unreadable.
            /// </summary>
            private const string _keyMacroToolbar = "MacroToolbar";
            private const string _keyMacroButtons = "MacroButtons";
            private const string _keyMacro = "Macro";
            private const string _keyTitle = "Title";
            private const string _keyCommand = "Command";
            private const string _keyVisible = "Visible";

            private const string _keyLogFile = "LogFile";

            #endregion

            /// <summary>
            /// Set by OnWakeUp and cleared by the first ReceiveAndDispatch call, which strips a
            /// leading line break while it is set.
            /// </summary>
            internal bool Initializing = false;

            #region Channel command buttons
            public IEnumerable<ButtonData> MacroCommands
            {
                get { return _macroCommands; }
            }

            /// <summary>
            /// Replaces the contents of the same observable collection instead of assigning a new
            /// one, so bindings to MacroCommands keep working. A null source just clears the list.
            /// </summary>
            public void SetMacroCommands(IEnumerable<ButtonData> source)
            {
                _macroCommands.Clear();
                if (source != null)
                {
                    foreach (var button in source)
                        _macroCommands.Add(button);
                }
            }
            #endregion

            public TerminalLog Log
            {
                get { return _log; }
            }

            public TerminalScripting Script
            {
                get { return _script; }
            }

            /// <summary>
            /// The input reader calls OnDataReceived and the output reader calls OnDataSent. Both
            /// readers are only created here and are started later by OnWakeUp or a reconnect.
            /// </summary>
            internal MyTool(TerminalControl control, int iChannel)
                : base(control, TerminalControl.Factory, TerminalControl.Factory.CreateRefName(iChannel))
            {
                _script = new TerminalScripting(control);
                _inBuffer = new TerminalInputBuffer();
                _inReader = new BufferReader(_inBuffer, OnDataReceived);

                _outBuffer = new CharBuffer();
                // Reusable copy target for OnDataSent, sized to the output buffer so one read of
                // that buffer fits in it.
                _outCopyBuffer = new char[_outBuffer.BufferSize];
                _outReader = new BufferReader(_outBuffer, OnDataSent);
                _iChannel = iChannel;
            }

            ~MyTool()
            {
                if (_inReader != null)
                    _inReader.StopReading();

                if (_outReader != null)
                    _outReader.StopReading();
            }

            /// <summary>
            /// Starts both readers, hooks this channel's input buffer and connection events to the
            /// controller, enables input and subscribes log and prompt handlers. On channel 0 it
            /// also sends a line cancel once Initializing is set, so a leading line break in the
            /// first reply is stripped.
            /// </summary>
            override protected void OnWakeUp()
            {
                var controller = Controller as Controller;

                UpdateToolTitle();

                _inReader.StartReading();
                _outReader.StartReading();

                if (controller != null)
                {
                    // If the tool's controller is not a Controller instance, no channel data is
                    // registered and the terminal receives nothing.
                    controller.ConnectionStateChanged += new OnConnectionStateChange(OnControllerConnectedStateChanged);
                    controller.RegisterChannelClient(_iChannel, new DataEventHandler(_inBuffer.PuData));
                }

                _control.EnableInput();

                _control.__TerminalOutput.LineAdded += _log.LineAdded;
                _control.__TerminalOutput.PromptReceived += _control.OnPromptReceived;

                Initializing = true;

                if (_iChannel == 0)
                {
                    AsyncSend("\x1b\x3"); // Cancel Line
                }
            }

            /// <summary>
            /// Undoes OnWakeUp: input is disabled first so no new sends are queued, then the
            /// controller registration and readers are stopped, the log is closed and Closed is
            /// raised to the control's listeners.
            /// </summary>
            override protected void OnHibernate()
            {
                _control.__TerminalOutput.LineAdded -= _log.LineAdded;
                _control.DisableInput(null);

                var controller = Controller as Controller;
                if (controller != null)
                {
                    controller.UnregisterChannelClient(_iChannel, new DataEventHandler(_inBuffer.PuData));
                    // A freshly built delegate removes the earlier subscription because delegates
                    // compare equal by target and method.
                    controller.ConnectionStateChanged -= new OnConnectionStateChange(OnControllerConnectedStateChanged);
                }

                _inReader.StopReading();
                _outReader.StopReading();
                _log.Close();
                _control.__TerminalOutput.PromptReceived -= _control.OnPromptReceived;
                _control.Closed?.Invoke(_control, new EventArgs());
            }

            /// <summary>
            /// Clears the menu items that UpdateUI may have added and disposes the output control
            /// before the base class disposal.
            /// </summary>
            override protected void Dispose()
            {
                _control.__mainMenu.Items.Clear();
                _control.__TerminalOutput.ContextMenu?.Items.Clear();
                _control.__TerminalOutput.Dispose();

                base.Dispose();
            }

            #region Toolbar save/restore related methods

            /// <summary>
            /// A single path with no channel in it, so every terminal instance reads and writes the
            /// same macro file and the last save wins.
            /// </summary>
            static private string GetMacroToolbarPathName()
            {
                return $"{AppFolders.s_AppDataAbsFolder}\\TerminalMacroButtons.def";
            }

            /// <summary>
            /// The base content is written to xeContent as usual; macro buttons are not added to it
            /// but saved to the separate file, and only when userSettings is false. Any failure
            /// while saving is swallowed, so the returned value reflects only the base save.
            /// </summary>
            override protected bool ToXml(XElement xeContent, bool userSettings)
            {
                bool success = base.ToXml(xeContent, userSettings);

                if (!userSettings)
                {
                    try
                    {
                        // Create new toolbar definition and save it.
                        var xeToolbar = new XElement(_keyMacroToolbar);

                        // An empty or missing list still writes an empty MacroButtons element, so
                        // a later load produces an empty macro list rather than leaving an older
                        // one.
                        if (_macroCommands != null && _macroCommands.Count > 0)
                        {
                            var xeMacroButtons = new XElement[_macroCommands.Count];
                            int i = 0;
                            foreach (var button in _macroCommands)
                            {
                                // Each button becomes a Macro element with Title, Command and
                                // Visible children, the names FromXML reads back.
                                xeMacroButtons[i] = new XElement(_keyMacro,
                                                                new XElement(_keyTitle, button.Title),
                                                                new XElement(_keyCommand, button.Command),
                                                                new XElement(_keyVisible, button.IsVisible));
                                i++;
                            }

                            xeToolbar.Add(new XElement(_keyMacroButtons, xeMacroButtons));
                        }
                        else
                            xeToolbar.Add(new XElement(_keyMacroButtons));

                        // Save currently installed toolbar.
                        xeToolbar.Save(GetMacroToolbarPathName());
                    }
                    catch (Exception)
                    {

                    }
                }
                return success;
            }

            /// <summary>
            /// With userSettings false, macros are cleared first, so a missing or unreadable file
            /// leaves no macros, and the log file name is reset so no log from an earlier session
            /// is reopened.
            /// </summary>
            override protected void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);

                if (!userSettings)
                {
                    SetMacroCommands(null);
                    try
                    {
                        // Do not restore log files opened in previous section.
                        Log.LogFile = string.Empty;

                        // If terminal macro buttons available, load it.
                        string fn = GetMacroToolbarPathName();
                        if (File.Exists(fn))
                        {
                            // Load Macro buttons saved in user specific app data definition file.
                            XElement xeToolbar = XElement.Load(fn);

                            // Convert macro button definition XML content to a list
                            // of button definitions.
                            List<ButtonData> macroCommands = null;
                            // A file without a MacroButtons element passes null to
                            // SetMacroCommands, which leaves the list empty.
                            XElement xeMcBtns = xeToolbar.Element(_keyMacroButtons);
                            if (xeMcBtns != null)
                            {
                                // Create new macro buttons list.
                                macroCommands = new List<ButtonData>();

                                // Convert toolbar macro buttons to list of macro buttons.
                                foreach (var macro in xeMcBtns.Elements(_keyMacro))
                                {
                                    // A Macro element with missing parts still yields a button,
                                    // using the defaults "cmd" for title, empty command and not
                                    // visible.
                                    string title = macro.Element(_keyTitle).GetValueOrDefault("cmd");
                                    string cmd = macro.Element(_keyCommand).GetValueOrDefault("");
                                    bool isVisible = macro.Element(_keyVisible).GetValueOrDefault(false);

                                    macroCommands.Add(new ButtonData(title, cmd, isVisible));
                                }
                            }

                            // Set macro commands button toolbar.
                            SetMacroCommands(macroCommands);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            #endregion

            public int Channel
            {
                get { return _iChannel; }
            }

            /// <summary>
            /// The channel number appears in the title only at Connected or any later connection
            /// state; otherwise the generic terminal title is shown.
            /// </summary>
            void UpdateToolTitle()
            {
                // Attach channel number to tool title and bind it to controller connection state.
                if (Controller != null && Controller.ConnectionState >= ConnectionState.Connected)
                {
                    Title = string.Format(StringTable.TitleChannelX, _iChannel);
                }
                else
                    Title = StringTable.TitleTerminal;
            }

            /// <summary>
            /// Only queues characters in the output buffer and returns; the output reader later
            /// writes them on its own thread through OnDataSent.
            /// </summary>
            public void AsyncSend(string strCommand)
            {
                _outBuffer.PuData(strCommand.ToCharArray(), 0, strCommand.Length);
            }

            /// <summary>
            /// Terminal channel receive data handler delegate.
            /// </summary>
            /// <param name="data">Array containing new data. Array remains valid only
            ///                    for the duration of the call. [Required]</param>
            /// <param name="offset">Offset within the array to start processing with.</param>
            /// <param name="length">Number of characters staring from an 'offset' that
            ///                      are to be processed.</param>
            void OnDataReceived(char[] data, int offset, int length)
            {
                // Passes the input reader's end-thread event so ReceiveAndDispatch can stop
                // waiting on the UI thread when the reader is being stopped.
                _control.ReceiveAndDispatch(data, offset, length, _inReader._endThread);
            }

            /// <summary> Called once character needs to be send to controller. </summary>
            void OnDataSent(char[] data, int offset, int length)
            {
                // The data is copied into the reused buffer before writing. ConstrainedCopy throws
                // if length exceeds that buffer's size.
                Array.ConstrainedCopy(data, offset, _outCopyBuffer, 0, length);
                string strError;

                // Each write is given a 100 timeout context. The success flag and error text are
                // reported to AsyncSendEvent subscribers, read into a local first so a subscriber
                // removed meanwhile is not invoked on null.
                bool success = (Controller as Controller).WriteDirect(_iChannel, _outCopyBuffer, length, out strError, 
                                                                      new TimeoutCommunicationsContext(100));
                AsyncSendDelegate asyncSendEvent = _control.AsyncSendEvent;
                asyncSendEvent?.Invoke(success, strError);

                // A failed write turns input off and dims the view until a connection-state change
                // enables it again.
                if (!success)
                    _control.DisableInput(strError);
            }

            /// <summary>
            /// Reacts only to events from this tool's own controller: readers and input follow the
            /// connection state. The title is refreshed for every event.
            /// </summary>
            void OnControllerConnectedStateChanged(object sender, ConnectionStateChangeArgs e)
            {
                var controller = sender as Controller;
                if (controller == Controller)
                {
                    if (controller.IsConnected)
                    {
                        _inReader.StartReading();
                        _outReader.StartReading();
                        _control.EnableInput();
                    }
                    else
                    {
                        _inReader.StopReading();
                        _outReader.StopReading();
                        _control.DisableInput(StringTable.ErrNoConnection);
                    }
                }
                UpdateToolTitle();
            }

            TerminalLog _log = new TerminalLog();

            TerminalScripting _script;

            /// <summary>
            /// Input side: the controller writes channel data into this buffer, and its reader
            /// hands the data to OnDataReceived.
            /// </summary>
            TerminalInputBuffer _inBuffer;
            BufferReader _inReader;

            /// <summary>
            /// Output side: AsyncSend writes into this buffer, and its reader hands queued
            /// characters to OnDataSent.
            /// </summary>
            CharBuffer _outBuffer;
            char[] _outCopyBuffer;
            BufferReader _outReader;

            /// <summary>
            /// Channel number fixed at construction; it selects the controller channel, the title
            /// text and the channel-0-only line cancels.
            /// </summary>
            readonly private int _iChannel;

            // List macro buttons.
            private ObservableCollection<ButtonData> _macroCommands = new ObservableCollection<ButtonData>();
        }

        #endregion // TerminalControl.MyTool class

        #region Terminal Tool Factory

        /// <summary>
        /// Builds a TerminalControl per channel number through the lambda given to the base class,
        /// and describes the terminal functionality, its four channel settings and its UI
        /// components.
        /// </summary>
        public class TerminalToolFactory : ToolFactoryWithParam<TerminalControl, int>
        {
            /// <summary>
            /// Set when the find-and-replace configuration changes and read by each control's
            /// UpdateUI when the control is built.
            /// </summary>
            internal bool IsFindReplaceEnable { get; set; }
            public TerminalToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition, (int ch) => { return new TerminalControl(ch); })
            {
                // Register functionality to be accessible via UI components.
                base.RegisterFunctionality(_toolNameBase, StringTable.TitleTerminal, StringTable.TitleTerminal, IconSet.Terminal_16,
                                           FunctionalityPath.Tools);

                // Declares that this tool takes part in the global find-and-replace functionality,
                // whose configuration changes arrive in FunctionalityConfigurationChanged.
                base.SupportedGlobalFunctionalities = new string[] { "FindAndReplace" };
            }

            /// <summary>
            /// When settings exist for the key, menu and toolbar creators are rebuilt from its
            /// configuration and accessibility check; otherwise nothing is installed.
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                var item = base.GetFunctionalitySettings(key);
                if (item != null)
                {
                    InstallUIComponents(item.Item1, item.Item2);
                }
            }

            public override void FunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e)
            {
                base.FunctionalityConfigurationChanged(sender, e);

                if (e.FunctionalityConfiguration.Key == "FindAndReplace")
                {
                    // Enabled only when the find-and-replace configuration is on and quick find is
                    // also accessible; it has no effect on controls already built.
                    IsFindReplaceEnable = e.FunctionalityConfiguration.Enabled && e.FunctionalityAccessibility.IsFunctionalityAccessible("QuickFind");
                }
            }

            /// <summary>
            /// Lists the four channel settings and three UI components: the menu and the drop-down
            /// both cover all four channels, while the toolbar button is tied to channel 0 only.
            /// </summary>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                // create functionality for terminals
                var functionality = new FunctionalityItem();

                functionality.AddSetting(new FunctionalitySettingItem(FunctionalityChannel0Key, StringTable.StrChannel0,
                                                                      StringTable.ttOpenTerminalToChannel0));
                functionality.AddSetting(new FunctionalitySettingItem(FunctionalityChannel5Key, StringTable.StrChannel5,
                                                                      StringTable.ttOpenTerminalToChannel5));
                functionality.AddSetting(new FunctionalitySettingItem(FunctionalityChannel6Key, StringTable.StrChannel6,
                                                                      StringTable.ttOpenTerminalToChannel6));
                functionality.AddSetting(new FunctionalitySettingItem(FunctionalityChannel7Key, StringTable.StrChannel7,
                                                                      StringTable.ttOpenTerminalToChannel7));

                // All sub items of this functionality scans via setting item and put into one dropdown menu
                var subItems = new string[] { FunctionalityChannel0Key, FunctionalityChannel5Key, FunctionalityChannel6Key, FunctionalityChannel7Key };

                // Add UI components
                var mi = MyResources[MenuItemStaticResourceKey] as MenuItem;
                functionality.AddUIComponent(MenuItemKey, null, mi, ToolMenuParentKey, subItems, true);
                var btn = MyResources[ButtonStaticResourceKey] as Button;
                functionality.AddUIComponent(ToolbarButtonKey, StringTable.StrChannel0, btn, ToolBarParentKey,
                                             new string[] { FunctionalityChannel0Key }, true);

                var ddbtn = MyResources[DropDownButtonStaticResourceKey] as Button; // DropDownButton
                functionality.AddUIComponent(ToolbarDropDownButtonKey, StringTable.TitleTerminal, ddbtn, ToolBarParentKey,
                                             subItems, true);

                return functionality;
            }

            /// <summary>
            /// Example: a tool name that parses to channel 5 requires ConnTool, while channel 0
            /// only requires Disconnected, so a channel 0 terminal can open without a tool
            /// connection.
            /// </summary>
            public override ConnectionState GetRequiredState(string toolName)
            {
                CheckToolName(toolName);

                ParseToolName(toolName, out int channel);
                return channel != 0 ? ConnectionState.ConnTool : ConnectionState.Disconnected;
            }

            public override void OnUninstall()
            {
                base.OnUninstall();
            }
        }

        #endregion // TerminalControl.TerminalToolFactory class

        #region Public members

        #region Terminal Tool Factory

        /// <summary>
        /// Default placement for new terminal windows, as a tabbed document; passed to the factory
        /// at creation.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.TabbedDocument);

        /// <summary>
        /// Single factory instance shared by all terminals; constructed with the static fields
        /// above it, which are initialised first in textual order.
        /// </summary>
        public static TerminalToolFactory Factory { get; } = new TerminalToolFactory(_defaultPosition);

        #endregion

        #endregion

        #region Private members

        #region Fields

        #region Function What to Handle for events

        /// <summary>
        /// Held in a static field so the same delegate instance passed to the host in Install stays
        /// alive.
        /// </summary>
        static private MainWindowOpenDelegate mainWindowOpen = new MainWindowOpenDelegate(OnMainWindowOpen);

        #endregion

        #region Time span

        /// <summary>
        /// 0x2710 is 10000 ticks of 100 ns each, one millisecond, the polling step used while
        /// waiting for the UI thread in ReceiveAndDispatch.
        /// </summary>
        static private readonly TimeSpan ts1ms = new TimeSpan(0x2710);

        #endregion

        #endregion

        #region Functions

        #region Terminal abstraction

        #region Terminal support actions

        /// <summary> "Clear all" action command. </summary>
        public static RoutedUICommand Cmd_ClearAll =
            new RoutedUICommand(StringTable.CmdClearAll, "Cmd_ClearAll", typeof(TerminalControl));
        /// <summary>
        /// "Copy and paste to command line and execute" action has option only through
        /// acceleration key combination.
        /// </summary>
        public static RoutedUICommand Cmd_CopyPasteAndRun =
            new RoutedUICommand(StringTable.CmdCopyPasteRun, "Cmd_CopyPasteAndRun", typeof(TerminalControl));
        /// <summary> "Open log file" action command. </summary>
        public static RoutedUICommand Cmd_OpenLog =
            new RoutedUICommand(StringTable.CmdOpenLog, "Cmd_OpenLog", typeof(TerminalControl));
        /// <summary> "Close log file" action command. </summary>
        public static RoutedUICommand Cmd_CloseLog =
            new RoutedUICommand(StringTable.CmdCloseLog, "Cmd_CloseLog", typeof(TerminalControl));

        /// <summary> "Edit script file" action has option only through acceleration key combination. </summary>
        public static RoutedUICommand Cmd_EditScript =
            new RoutedUICommand(StringTable.CmdEditScript, "Cmd_EditScript", typeof(TerminalControl));
        /// <summary> "Run script" action command. </summary>
        public static RoutedUICommand Cmd_RunScript =
            new RoutedUICommand(StringTable.CmdRunScript, "Cmd_RunScript", typeof(TerminalControl));
        /// <summary> "Run scipt logged" action command. </summary>
        public static RoutedUICommand Cmd_RunScriptLogged =
            new RoutedUICommand(StringTable.CmdRunScriptLogged, "Cmd_RunScriptLogged", typeof(TerminalControl));
        /// <summary> "Run test script" action command. </summary>
        public static RoutedUICommand Cmd_RunTestScript =
            new RoutedUICommand(StringTable.CmdRunTestScript, "Cmd_RunTestScript", typeof(TerminalControl));
        /// <summary> "Stop script" action command. </summary>
        public static RoutedUICommand Cmd_StopScript =
            new RoutedUICommand(StringTable.CmdStopScript, "Cmd_StopScript", typeof(TerminalControl));
        /// <summary> "Blast script" action command. </summary>
        public static RoutedUICommand Cmd_BlastScript =
            new RoutedUICommand(StringTable.CmdBlastScript, "Cmd_BlastScript", typeof(TerminalControl));

        /// <summary>
        /// "Close Terminal" action has option only through acceleration key combination.
        /// </summary>
        public static RoutedUICommand Cmd_Close =
            new RoutedUICommand(StringTable.StrClose, "Cmd_Close", typeof(TerminalControl));

        #endregion

        /// <summary>
        /// All terminal resources come from one dictionary instance, so the menus and buttons
        /// created here are taken from the same source.
        /// </summary>
        private static ResourceDictionary MyResources
        {
            get { return TerminalResourceDictionary.Instance; }
        }

        /// <summary>
        /// Registers OnMainWindowOpen with the host, which subscribes to desktop resets when the
        /// main window opens.
        /// </summary>
        public static void Install(IComponentHost host)
        {
            host.InstallComponent("App.MainWindowOpen", "MainWindowHandler_TerminalControl", mainWindowOpen);
        }

        /// <summary> Installs terminal menu, toolbar button and drop-down button creators. </summary>
        private static void InstallUIComponents(IFunctionalityConfiguration configuration, IFunctionalityAccessibilityCheck settings)
        {
            // A null settings object means no accessibility check, so every element and channel
            // counts as accessible as long as the configuration is enabled.
            bool menuAccessible = configuration.Enabled &&
                                  (settings == null || settings.IsUIElementAccessible(MenuItemKey));
            bool dropDownAccessible = configuration.Enabled &&
                                      (settings == null || settings.IsUIElementAccessible(ToolbarDropDownButtonKey));

            // Channel entries shared by the menu and the drop-down button.
            var menuItems = new List<stMenuItemData>();
            // One list of channel entries is built and shared by the menu and the drop-down, so
            // both show the same channels. It stays empty when neither is accessible.
            if (menuAccessible || dropDownAccessible)
            {
                // Each channel is added only if accessible. Example: if only channels 0 and 6
                // pass, both menus list two entries with command parameters "0" and "6".
                if (settings == null || settings.IsFunctionalityAccessible(FunctionalityChannel0Key))
                {
                    menuItems.Add(new stMenuItemData
                    {
                        Header = StringTable.StrChannel0,
                        CommandParameter = "0",
                        ToolTip = StringTable.ttOpenTerminalToChannel0,
                        ImageSourceKey = IconSet.Terminal0_16,
                        Command = MainWindow.Cmd_Terminal
                    });
                }
                if (settings == null || settings.IsFunctionalityAccessible(FunctionalityChannel5Key))
                {
                    menuItems.Add(new stMenuItemData
                    {
                        Header = StringTable.StrChannel5,
                        CommandParameter = "5",
                        ToolTip = StringTable.ttOpenTerminalToChannel5,
                        ImageSourceKey = IconSet.Terminal5_16,
                        Command = MainWindow.Cmd_Terminal
                    });
                }
                if (settings == null || settings.IsFunctionalityAccessible(FunctionalityChannel6Key))
                {
                    menuItems.Add(new stMenuItemData
                    {
                        Header = StringTable.StrChannel6,
                        CommandParameter = "6",
                        ToolTip = StringTable.ttOpenTerminalToChannel6,
                        ImageSourceKey = IconSet.Terminal6_16,
                        Command = MainWindow.Cmd_Terminal
                    });
                }
                if (settings == null || settings.IsFunctionalityAccessible(FunctionalityChannel7Key))
                {
                    menuItems.Add(new stMenuItemData
                    {
                        Header = StringTable.StrChannel7,
                        CommandParameter = "7",
                        ToolTip = StringTable.ttOpenTerminalToChannel7,
                        ImageSourceKey = IconSet.Terminal7_16,
                        Command = MainWindow.Cmd_Terminal
                    });
                }
            }

            // The menu creator is installed only when the menu is accessible and has at least one
            // channel; otherwise any earlier creator is removed, so an empty submenu is never
            // shown.
            if (menuAccessible && menuItems.Count > 0)
            {
                Factory.AddUICreator(ToolMenuParentKey, MenuItemKey, () =>
                {
                    var mi = MyResources[MenuItemStaticResourceKey] as MenuItem;
                    mi.ItemsSource = menuItems;
                    return mi;
                });
            }
            else
                Factory.RemoveUICreator(ToolMenuParentKey, MenuItemKey);

            // The toolbar button uses the overload that takes configuration and settings, leaving
            // its accessibility check to the factory.
            Factory.AddUICreator(ToolBarParentKey, ToolbarButtonKey, () => MyResources[ButtonStaticResourceKey],
                                 configuration, settings);

            // The drop-down creator depends only on its own accessibility, so it can be installed
            // with an empty channel list.
            if (dropDownAccessible)
            {
                Factory.AddUICreator(ToolBarParentKey, ToolbarDropDownButtonKey, () =>
                {
                    var ddb = MyResources[DropDownButtonStaticResourceKey] as DropDownButton;
                    ddb.ContextMenu.ItemsSource = menuItems;
                    return ddb;
                });
            }
            else
                Factory.RemoveUICreator(ToolBarParentKey, ToolbarDropDownButtonKey);
        }

        /// <summary>
        /// Removes the components from the main window and the drop-down creator; the menu creator
        /// is left to the component removal.
        /// </summary>
        private static void UninstallUIComponents()
        {
            Factory.RemoveUIComponents(MPSingletons.MainWindow);
            Factory.RemoveUICreator(ToolBarParentKey, ToolbarDropDownButtonKey);
        }

        #endregion

        #region Event handlers


        /// <summary>
        /// Subscribes to desktop resets while the main window is open and unsubscribes when it
        /// closes, so the static handler does not keep a closed window's event.
        /// </summary>
        static void OnMainWindowOpen(IMainWindow mw, bool opened)
        {
            if (opened)
            {
                mw.DesktopResetting += OnDesktopReset;
            }
            else
            {
                mw.DesktopResetting -= OnDesktopReset;
            }
        }

        /// <summary> Reset desktop event handler. Reset subsystems installed to a desktop. </summary>
        /// <param name="sender"> Expected 'IMainWindow' interface but accepts '(object)null'. </param>
        /// <param name="e"> Reset parameters. </param>
        static void OnDesktopReset(object sender, DesktopResetEventArgs e)
        {
            // Only resets that include tool settings matter; a sender that is not a main window is
            // ignored.
            if (e.ResetToolSettings)
            {
                var mw = sender as IMainWindow;
                if (mw != null)
                {
                    // Every open terminal tool in the registry loses its macro buttons, whatever
                    // its channel.
                    foreach (var iTool in mw.ToolsRegistry)
                    {
                        if (iTool is TerminalControl.MyTool)
                        {
                            (iTool as TerminalControl.MyTool).SetMacroCommands(null);
                        }
                    }
                }
            }
        }

        #endregion

        #region Interfaces

        #region ITool

        /// <summary>
        /// The control acts as its own document content; assigned values are ignored.
        /// </summary>
        IDocumentControl IDocumentContainer.Content
        {
            get
            {
                return this;
            }
            set
            {

            }
        }

        /// <summary>
        /// Exposes the private MyTool through the ITool interface, for example for the connection
        /// check in the key handler and for Hibernate.
        /// </summary>
        public ITool Tool
        {
            get {
                return _tool;
            }
        }
        #endregion

        #region IFindReplaceTextProvider

        /// <summary>
        /// Find and replace operations go to the terminal output, which is also the element that
        /// gets focus by default.
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get
            {
                return __TerminalOutput;
            }
        }

        public string NewLineSeparator
        {
            get { return __TerminalOutput.NewLineSeparator; }
        }

        public bool FindNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround = true)
        {
            return __TerminalOutput.FindNext(search, forward, out result, wrapAround);
        }

        public bool ReplaceNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround = true)
        {
            return __TerminalOutput.ReplaceNext(search, forward, out result, true);
        }

        public int ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> results)
        {
            return __TerminalOutput.ReplaceAll(search, results);
        }

        public bool CanReplace => false;

        public bool CanSearchBackwards
        {
            get { return __TerminalOutput.CanSearchBackwards; }
        }

        public IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes
        {
            get { return __TerminalOutput.SupportedScopes; }
        }

        public IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes
        {
            get { return __TerminalOutput.SupportedContentScopes; }

        }

        public string SelectedText
        {
            get
            {
                return __TerminalOutput.SelectedText;
            }
        }

        public void ActivateSearch(IFindReplaceTextParams search)
        {
            __TerminalOutput.ActivateSearch(search);
        }

        public void DeactivateSearch()
        {
            __TerminalOutput.DeactivateSearch();
        }
        #endregion

        #region IDocumentContainer

        /// <summary>
        /// The document container always reports the application-wide main window, not a window
        /// found from this control.
        /// </summary>
        IMainWindow IDocumentContainer.MainWindow
        {
            get { return MPSingletons.MainWindow; }
        }

        /// <summary> Request if document can be closed (without any validation). </summary>
        public bool CanClose { get; set; }


        /// <summary> Document requests to be closed. </summary>
        public event EventHandler<CancelEventArgs> Closing;

        /// <summary> Document has been closed. </summary>
        public event EventHandler Closed;

        public void Install()
        {
        }

        public void Close()
        {
        }
        public void Activate()
        {

        }

        /// <summary> Raised after content was changed. </summary>
        public event EventHandler ContentChanged;

        /// <summary> Hibernated content. </summary>
        public IHibernatedContent HibernatedContent
        {
            // A terminal keeps no hibernated content, so nothing is restored from it.
            get { return null; }
        }

        /// <summary> Default title of the document. </summary>
        public string Title
        {
            get { return _tool.Title; }
            // The title always comes from the tool, which builds it from the channel and
            // connection state in UpdateToolTitle.
            set { /* Terminal title can not be changed. */ }
        }

        public void SetTitleBinding(BindingBase binding)
        {
            // Title of terminal tools is non-changebale binding. 
            // Keep binding as is.
        }

        public void BeginNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
        {
            // Nothing to do.
        }

        public void StopNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
        {
            // Nothing to do.
        }

        public bool IsActiveContent
        {
            get;
        }

        public event EventHandler IsActiveContentChanged;


        public bool IsSelected
        {
            get;
        }

        public event EventHandler IsSelectedChanged;

        /// <summary> Is document locked (prevent document to be reopened). </summary>
        public bool IsLocked { get; set; }

        /// <summary> Document container. </summary>
        public IDocumentContainer Container
        {
            get { return this; }
        }

        /// <summary> Toolbars to be used with document view. </summary>
        public IToolBarContainer ToolBars
        {
            get;
        }

        /// <summary> Document settings. </summary>
        public IDocumentControlSettings Settings
        {
            get;
        }

        /// <summary> Reference path for hibernated content extraction. </summary>
        public System.Collections.IEnumerable DataPath
        {
            get;
        }

        object IDocumentContainer.DataContext { get => DataContext; set => DataContext = value; }

        #endregion

        #region IHelp

        /// <summary>
        /// Help keyword passed to the help system for this view.
        /// </summary>
        public string HelpKeyword => "MotionPerfect/Terminal";

        #endregion

        #endregion

        #endregion

        #endregion
    }
}
