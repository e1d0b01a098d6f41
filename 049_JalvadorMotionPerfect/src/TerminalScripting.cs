/*
 * Runs text script files line by line against a terminal control, sending each line as a command
 * and handling wait, timeout and expected-response lines along the way; it also opens scripts in
 * Notepad for editing. Run drives a synchronous loop of NextLine calls, while Send and WaitFor
 * keep that loop responsive by pumping nested WPF dispatcher frames until a send callback, a
 * prompt, a timeout or a stop request arrives. Terminal output reaches the script through
 * LineAdded, which records the last response that test lines compare against. The shared _continue
 * flag is how Stop ends pending waits and the loop, and Run's finally block resets the per-run
 * state.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    //---------------------------------------------------------
    class TerminalScripting : TerminalLog
    {
        /// <summary>
        /// Modes are compared with &lt; and &gt;= to decide what gets echoed, so their numeric
        /// order matters: Blast shows nothing through Echo, NoLog shows plain messages only, Test
        /// adds test failures and the summary, and Logged adds every terminal line and test passes.
        /// </summary>
        public enum RunMode
        {
            Blast = -1,
            NoLog = 0,
            Test = 1,
            Logged = 2,
        }

        private TerminalControl _control;
        private string _scriptFile = string.Empty;

        private TextReader _scriptReader;
        /// <summary>
        /// Cleared by Stop; the Run loop and every wait condition check it, so a stop request ends
        /// pending waits and no further lines are read.
        /// </summary>
        private bool _continue = true;

        /// <summary>
        /// Counts every line read, including special command lines, so pass and fail messages
        /// report the script's own line number starting at 1.
        /// </summary>
        private uint _currentLine;
        private string _lastCommand = string.Empty;
        /// <summary>
        /// Holds the last terminal line with any leading prompt marker and surrounding whitespace
        /// removed; test lines compare against it.
        /// </summary>
        private string _lastResponce = string.Empty;
        private bool _isStopping;
        private bool _scriptRunning;
        /// <summary>
        /// Stays null until the first test line, so a summary is printed only for scripts that
        /// contain tests.
        /// </summary>
        private TestSummary _testSummary;
        /// <summary>
        /// Bounds both the wait for the send acknowledgement and the wait for the prompt in Send;
        /// ::Timeout changes it, and nothing resets it when a run ends.
        /// </summary>
        private uint _promptWaitTimeout = 10000; //in milliseconds - so's 10 seconds
        private RunMode _runMode;

        public const string TsfString = "tsf";
        //--- Script Commands ---//
        public const string NotWaitSymbol = @"\&";
        public const string CMD_Timeout = "::Timeout";
        public const string CMD_Wait = "::Wait";
        /// <summary>
        /// Lines starting with this character list expected responses separated by '|'.
        /// </summary>
        public const string CMD_TestChar = "^";


        //---------------------------------------------------------
        public TerminalScripting(TerminalControl control)
        {
            _control = control;
        }

        //---------------------------------------------------------
        public string ScriptFile
        {
            get { return _scriptFile; }
            set
            {
                if (_scriptFile != value)
                {
                    _scriptFile = value;
                    NotifyPropertyChanged("ScriptFile");
                }
            }
        }

        //---------------------------------------------------------
        public bool IsScriptRunning
        {
            get { return _scriptRunning; }
            private set
            {
                if (_scriptRunning != value)
                {
                    _scriptRunning = value;
                    NotifyPropertyChanged("IsScriptRunning");
                }
            }
        }

        //---------------------------------------------------------
        public uint PromptWaitTimeout
        {
            get { return _promptWaitTimeout; }
            set
            {
                if (_promptWaitTimeout != value)
                {
                    _promptWaitTimeout = value;
                }
            }
        }

        //---------------------------------------------------------
        public void Edit(Window parentWindow)
        {
            string scriptFile = ChooseScriptFile(parentWindow, false);
            if (!string.IsNullOrEmpty(scriptFile))
            {
                ScriptFile = scriptFile;
                // A missing script is created as an empty file before Notepad is started on it.
                if (!File.Exists(ScriptFile))
                {
                    StreamWriter sr = File.CreateText(ScriptFile);
                    if (sr != null)
                    {
                        sr.Dispose();
                        sr = null;
                    }
                }

                System.Diagnostics.Process.Start("Notepad.exe", ScriptFile);
            }
        }

        //---------------------------------------------------------
        public void Run(Window parentWindow, RunMode runMode)
        {
            // Set first because Echo reads it, including the echoes in the finally block that also
            // run on every early return.
            _runMode = runMode;
            try
            {

                string scriptFile = ChooseScriptFile(parentWindow, true);
                if (string.IsNullOrEmpty(scriptFile))
                    return;

                if (!File.Exists(scriptFile))
                    return;

                _scriptReader = File.OpenText(scriptFile);

                // Test and Logged runs need a log file: the default name is the script path with
                // the log extension, the user may change it in ChooseLogFile, and cancelling ends
                // the run before any line is sent.
                if (_runMode > RunMode.NoLog)
                {
                    string logFile = scriptFile;
                    logFile = Path.ChangeExtension(logFile, LogString);
                    _logFile = logFile;
                    logFile = ChooseLogFile(parentWindow);
                    if (string.IsNullOrEmpty(logFile))
                        return;
                }

                // Subscribed before the first line is sent so its responses update _lastResponce;
                // the finally block removes it again.
                _control.__TerminalOutput.LineAdded += LineAdded;

                _continue = true;
                IsScriptRunning = true;
                _currentLine = 0;
                _lastCommand = string.Empty;
                _lastResponce = string.Empty;
                _testSummary = null;
                Echo(string.Format(LocalResources.StringTable.FormatScriptRunningFile, scriptFile));
                Echo(string.Format(LocalResources.StringTable.FormatScriptStarted, DateTime.Now.ToString()));

                // NextLine returns false at end of file, after a failed send or an exception, and
                // in Blast mode after its single send; Stop clearing _continue ends the loop after
                // the current line.
                while (_continue && NextLine())
                    /* empty loop */;

            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // The summary appears only in Test and Logged runs, and only when at least one
                // test line ran.
                if (_testSummary != null)
                {
                    Echo(string.Format(LocalResources.StringTable.FormatScriptTestSummary,
                                        _testSummary.Successes, _testSummary.Failures), RunMode.Test);
                }

                Echo(string.Format(LocalResources.StringTable.FormatScriptEnded, DateTime.Now.ToString()));

                Close();

                _control.__TerminalOutput.LineAdded -= LineAdded;

                // IsScriptRunning turns false only after the reader is closed and the handler
                // removed, and Stop's wait returns on this change.
                IsScriptRunning = false;
                _continue = false;
            }
        }

        //---------------------------------------------------------
        public override void LineAdded(object sender, TerminalOutputVT100.LineAddedEventArgs e)
        {
            // The leading ">>" marker and surrounding whitespace are removed, so ">> OK\r" is
            // stored as "OK"; the unchanged line is echoed only in Logged mode.
            string line = e.String;
            if (line.StartsWith(">>"))
            {
                line = line.Substring(">>".Length);
            }
            line = line.Trim().Trim('\r');
            _lastResponce = line;

            Echo(e.String, RunMode.Logged);
        }

        //---------------------------------------------------------
        public void Stop()
        {
            // A call made while this one is still pumping the dispatcher inside WaitFor returns at
            // once.
            if (_isStopping)
                return;

            _isStopping = true;

            _continue = false;

            // Waits with no time limit until Run's finally block sets IsScriptRunning to false; a
            // timeout equal to TimeSpan.MaxValue's milliseconds makes WaitFor skip its timeout
            // check.
            WaitConditionDelegate condition = () => { return IsScriptRunning; };
            TimeSpan max = TimeSpan.MaxValue;
            WaitFor(condition, max.TotalMilliseconds);

            _continue = !IsScriptRunning;
            _isStopping = false;
        }

        #region Private methods
        //---------------------------------------------------------
        private string ChooseScriptFile(Window parentWindow, bool openExisting)
        {
            // Returning empty while a script runs keeps both Edit and Run from picking a file
            // during a run.
            if (IsScriptRunning)
            {
                return string.Empty;
            }

            if (openExisting == false)
            {
                // Editing uses a save dialog with the overwrite prompt turned off, so picking an
                // existing script just opens it; running uses an open dialog below.
                FileSaveDialog saveDlg = new FileSaveDialog(TerminalScripting.TsfString);
                saveDlg.FileName = ScriptFile;
                saveDlg.Filter = LocalResources.StringTable.FilterScriptFiles
                                 + "|" + LocalResources.StringTable.FilterAllFiles;

                saveDlg.DefaultExt = TerminalScripting.TsfString;
                saveDlg.OverwritePrompt = false;
                saveDlg.Title = LocalResources.StringTable.TitleCreateScriptFile;
                bool? ret = saveDlg.ShowDialog(parentWindow);
                if (ret == true)
                {
                    return saveDlg.FileName;
                }
            }
            else
            {
                FileOpenDialog chooseScriptDlg = new FileOpenDialog(TerminalScripting.TsfString);
                chooseScriptDlg.FileName = ScriptFile;
                chooseScriptDlg.Filter = LocalResources.StringTable.FilterScriptFiles
                                         + "|" + LocalResources.StringTable.FilterAllFiles;

                chooseScriptDlg.DefaultExt = TerminalScripting.TsfString;
                chooseScriptDlg.Title = LocalResources.StringTable.TitleCreateScriptFile;
                bool? ret = chooseScriptDlg.ShowDialog(parentWindow);
                if (ret == true)
                {
                    return chooseScriptDlg.FileName;
                }
            }

            return string.Empty;
        }

        //---------------------------------------------------------
        private void Echo(string text)
        {
            // NoLog is the minimum, so these messages appear in every mode except Blast.
            Echo(text, RunMode.NoLog);
        }

        //---------------------------------------------------------
        private void Echo(string text, RunMode minimumRunMode)
        {
            // Prints only when the current mode is at least minimumRunMode: in a Test run a
            // message with minimum Logged is dropped and one with minimum Test is printed.
            if (_runMode >= minimumRunMode)
            {
                DoEcho(text, true);
                return;
            }
        }

        //---------------------------------------------------------
        private bool NextLine()
        {
            //send next line using send method

            try
            {
                if (_scriptReader == null)
                    return false;

                // Blast sends the whole remaining file as one command with Windows line breaks
                // turned into carriage returns, does not wait for a prompt, and does not interpret
                // special or test lines; returning false ends the Run loop after this single send.
                if (_runMode == RunMode.Blast)
                {
                    string block = _scriptReader.ReadToEnd();
                    block = block.Replace("\r\n", "\r").Trim();
                    Send(block, false);
                    return false;
                }

                string line = _scriptReader.ReadLine();
                if (line == null) //null means end of file
                    return false;

                _currentLine++;

                // Wait, timeout and test lines are handled here and never sent; returning true
                // moves on to the next line.
                if (CheckSpecialCommand(line))
                    return true;

                bool wait = true;

                /* check if we have '\&' which indicates no waiting
                    * for prompt after this command is sent
                    */
                if (line.EndsWith(NotWaitSymbol))
                {
                    wait = false;
                    line = line.Substring(0, line.Length - NotWaitSymbol.Length);
                }

                // A false result from Send ends the script.
                return Send(line, wait);
            }
            catch (System.Exception ex)
            {
                // Read and send exceptions are echoed and end the script instead of reaching Run.
                Echo(ex.Message);
                return false;
            }
        }

        //---------------------------------------------------------
        private delegate bool WaitConditionDelegate();
        /// <summary>
        /// Blocks the caller while keeping the dispatcher running. Each pass posts a
        /// Background-priority action that ends the frame and then pushes the frame, so
        /// higher-priority work queued meanwhile, such as terminal events setting the flags being
        /// waited on, runs before the condition is checked again. A negative timeout counts as 0,
        /// and a null condition waits only for the timeout.
        /// </summary>
        private void WaitFor(WaitConditionDelegate satisfied, double timeout)
        {
            if (satisfied == null)
                satisfied = () => false;
            if (timeout < 0)
                timeout = 0;

            DispatcherFrame df = new DispatcherFrame();

            //set the timeout if its different to infinitely wait
            int startTime = Environment.TickCount;
            WaitConditionDelegate cond = satisfied;
            TimeSpan max = TimeSpan.MaxValue;
            // Any timeout below the maximum is enforced by wrapping the condition: with startTime
            // 5000 and timeout 10000, the wait ends once Environment.TickCount passes 15000, or
            // earlier when the condition holds.
            if (timeout < max.TotalMilliseconds) // Infinite
                cond = () =>
                {
                    if (satisfied())
                        return true;

                    int endtime = startTime + (int)timeout;
                    return Environment.TickCount > endtime;
                };

            while (!cond())
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { df.Continue = false; }),
                   System.Windows.Threading.DispatcherPriority.Background);
                System.Windows.Threading.Dispatcher.PushFrame(df);
                // Re-armed so the next PushFrame runs until the posted action clears it again.
                df.Continue = true;
            }

            // flush the dispatcher of all pending messages
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { df.Continue = false; }),
               System.Windows.Threading.DispatcherPriority.Background);
            System.Windows.Threading.Dispatcher.PushFrame(df);
        }

        //---------------------------------------------------------
        private bool CheckSpecialCommand(string line)
        {
            //check for wait command
            if (line.ToLower().StartsWith(CMD_Wait.ToLower()))
            {
                // The ::Wait prefix matches in any letter case and takes seconds: "::Wait 2.5"
                // waits 2500 ms and ends early if Stop clears _continue; an unparsable value waits
                // not at all, but the line is still consumed.
                double waitTime = 0; //in seconds*1000 ==> milliseconds

                if (double.TryParse(line.Substring(CMD_Wait.Length).Trim(), out waitTime))
                {
                    WaitConditionDelegate waitCondition = () => { return !_continue; };
                    WaitFor(waitCondition, waitTime * 1000);
                }
                return true;
            }
            else if (line.ToLower().StartsWith(CMD_Timeout.ToLower()))
            {
                // "::Timeout 5" sets PromptWaitTimeout to 5000 ms; if the value does not parse,
                // the timeout is left unchanged.
                double newTimeout = PromptWaitTimeout / 1000.0;
                if (double.TryParse(line.Substring(CMD_Timeout.Length).Trim(), out newTimeout))
                {
                    PromptWaitTimeout = (uint)(newTimeout * 1000);
                }
                return true;
            }
            else if (line.StartsWith(CMD_TestChar))
            {
                // "^OK|DONE" passes when the last response equals "OK" or "DONE" exactly; each
                // alternative is trimmed, and the comparison is case-sensitive.
                string[] expectStrings = line.Substring(1).Split('|');
                bool pass = false;
                foreach (var str in expectStrings)
                {
                    if (string.Compare(str.Trim(), _lastResponce) == 0)
                    {
                        pass = true;
                        break;
                    }
                }

                if (pass)
                {
                    Echo(line, RunMode.Logged);
                    Echo(string.Format(LocalResources.StringTable.FormatScriptTestPass, _currentLine), RunMode.Logged);
                    AddPASS();
                }
                else
                {
                    // Below Logged mode LineAdded did not echo the terminal lines, so the command
                    // and response are echoed here for context; in NoLog mode Echo drops all of
                    // these along with the failure message.
                    if (_runMode < RunMode.Logged)
                    {
                        Echo(_lastCommand, RunMode.Test);
                        Echo(_lastResponce, RunMode.Test);
                        Echo(">>", RunMode.Test);
                    }

                    Echo(line, RunMode.Test);
                    Echo(string.Format(LocalResources.StringTable.FormatScriptTestFail, _currentLine), RunMode.Test);

                    AddFAIL();
                }

                return true;
            }

            return false;
        }

        //---------------------------------------------------------
        private bool Send(string line, bool wait)
        {
            // Sends one line and waits in two stages, first for the control's asynchronous send
            // callback and then, if wait is true, for a prompt; each stage is limited by
            // PromptWaitTimeout and ends early when _continue is cleared.
            bool promptReceived = false;
            EventHandler promptReceivedHandler = (o, e) => { promptReceived = true; };

            bool commandSent = false;
            bool success = false;
            string strError = string.Empty;
            TerminalControl.AsyncSendDelegate send = (res, error) =>
            {
                commandSent = true;
                success = res;
                strError = error;
            };

            _control.PromptReceived += promptReceivedHandler;
            _control.AsyncSendEvent += send;
            try
            {
                _control.SendCommandString(line, true);
                WaitConditionDelegate conditionDelegate = () => { return commandSent || !_continue; };
                WaitFor(conditionDelegate, PromptWaitTimeout);

                // A timeout or stop before the callback leaves success false, so the error text,
                // empty in that case, is echoed and false ends the script.
                if (!success)
                {
                    Echo(strError);
                    return false;
                }

                _lastCommand = line.Trim().Trim('\r');

                // A prompt that does not arrive within the timeout is not treated as a failure;
                // the next line is sent anyway.
                if (wait)
                {
                    conditionDelegate = () => { return promptReceived || !_continue; };
                    WaitFor(conditionDelegate, PromptWaitTimeout);
                }
                return true;
            }
            finally
            {
                // Both handlers are removed on every exit so they do not pile up from line to
                // line.
                _control.AsyncSendEvent -= send;
                _control.PromptReceived -= promptReceivedHandler;
            }
        }

        //---------------------------------------------------------
        private void Close()
        {
            if (_scriptReader != null)
            {
                _scriptReader.Close();
                _scriptReader.Dispose();
                _scriptReader = null;
            }
            // Resets everything a run tracks, then calls the base class Close.
            _lastResponce = _lastCommand = string.Empty;
            _currentLine = 0;
            _testSummary = null;

            base.Close();
        }

        //---------------------------------------------------------
        private void AddPASS()
        {
            // The summary is created by the first test result, pass or fail.
            if (_testSummary == null)
                _testSummary = new TestSummary();

            _testSummary.Successes++;
        }

        //---------------------------------------------------------
        private void AddFAIL()
        {
            if (_testSummary == null)
                _testSummary = new TestSummary();

            _testSummary.Failures++;
        }

        private class TestSummary
        {
            public uint Failures { get; set; }
            public uint Successes { get; set; }

            public TestSummary()
            {
                Failures = 0;
                Successes = 0;
            }
        }
        #endregion
    }
}
