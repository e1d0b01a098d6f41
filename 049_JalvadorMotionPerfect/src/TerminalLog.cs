using System;
using System.IO;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    using Jalvador.MotionPerfect.LocalResources;

    //---------------------------------------------------------
    /// <summary>
    /// Writes the lines a terminal shows to a log file while one is chosen.
    /// </summary>
    class TerminalLog : NotifyPropertyChangedBase
    {
        /// <summary> Extension and dialog folder key of log files. </summary>
        public const string LogString = "log";

        /// <summary> Log file name; also the name the file dialog proposes. </summary>
        protected string _logFile = string.Empty;

        private StreamWriter _writer;

        //---------------------------------------------------------
        /// <summary>
        /// The open log file, empty when none is open. Setting a name opens it (appending),
        /// setting an empty string closes the log.
        /// </summary>
        public string LogFile
        {
            get { return _writer != null ? _logFile : string.Empty; }
            set
            {
                CloseWriter();
                _logFile = value ?? string.Empty;
                if (!string.IsNullOrEmpty(_logFile))
                {
                    try
                    {
                        _writer = new StreamWriter(_logFile, true);
                        _writer.AutoFlush = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, StringTable.ErrLogFile + " " + ex.Message, ex);
                    }
                }
                NotifyPropertyChanged("LogFile");
            }
        }

        //---------------------------------------------------------
        /// <summary> Asks for a log file and opens it. </summary>
        /// <returns>The file opened, empty when the dialog was cancelled.</returns>
        public string ChooseLogFile(Window parentWindow)
        {
            FileSaveDialog saveDlg = new FileSaveDialog(LogString);
            saveDlg.FileName = _logFile;
            saveDlg.Filter = StringTable.FilterLogFiles + "|" + StringTable.FilterAllFiles;
            saveDlg.DefaultExt = LogString;
            saveDlg.Title = StringTable.TitleSelectLogFile;
            bool? ret = saveDlg.ShowDialog(parentWindow);
            if (ret == true)
            {
                LogFile = saveDlg.FileName;
                return LogFile;
            }
            return string.Empty;
        }

        //---------------------------------------------------------
        /// <summary> Terminal line handler: logs every line the terminal completes. </summary>
        public virtual void LineAdded(object sender, TerminalOutputVT100.LineAddedEventArgs e)
        {
            DoEcho(e.String, true);
        }

        //---------------------------------------------------------
        /// <summary> Closes the log file. </summary>
        public void Close()
        {
            LogFile = string.Empty;
        }

        //---------------------------------------------------------
        /// <summary> Writes text to the log file, if one is open. </summary>
        protected void DoEcho(string text, bool newLine)
        {
            if (_writer == null)
                return;

            try
            {
                if (newLine)
                    _writer.WriteLine(text);
                else
                    _writer.Write(text);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, StringTable.ErrLogFile + " " + ex.Message, ex);
                CloseWriter();
            }
        }

        //---------------------------------------------------------
        private void CloseWriter()
        {
            if (_writer != null)
            {
                _writer.Dispose();
                _writer = null;
            }
        }
    }
}
