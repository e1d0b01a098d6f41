using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Text;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Threading;

using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary {
    /// <summary>
    /// this control is not intended to be used if only specific items are to be added to the log
    /// for that, use a simple textbox
    /// known limitations:
    ///    "\n" are converted into line feeds ("\r\n")
    /// </summary>
    public class LogViewerTextBox : TextBox {
        
        /// <summary>
        /// Routed command bound at class level, so every LogViewerTextBox handles it without
        /// per-instance bindings; XAML can reference it as the clear-all menu command.
        /// </summary>
        public static RoutedUICommand Cmd_ClearAll;

        /// <summary>
        /// Runs once per type, before any instance exists, so the class command bindings below
        /// apply to every LogViewerTextBox.
        /// </summary>
        static LogViewerTextBox() {
            Cmd_ClearAll = new RoutedUICommand(Localizable.CmdClearAll, "Cmd_ClearAll", typeof(LogViewerTextBox));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LogViewerTextBox), new FrameworkPropertyMetadata(typeof(LogViewerTextBox)));
            CommandManager.RegisterClassCommandBinding(typeof(LogViewerTextBox), new CommandBinding(ApplicationCommands.Copy, Copy_Executed,Copy_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(LogViewerTextBox), new CommandBinding(Cmd_ClearAll, ClearAll_Executed, ClearAll_CanExecute));

        }
        static void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            TextBox textBox = sender as TextBox;
            e.CanExecute = (textBox != null) && (!string.IsNullOrEmpty(textBox.SelectedText));
        }


        static void Copy_Executed(object sender, ExecutedRoutedEventArgs e) {
            StringBuilder textToCopy = new StringBuilder((sender as TextBox).SelectedText);
            // The second Replace repairs "\r\n" pairs that the first one turned into "\r\r\n";
            // e.g. "a\r\nb" becomes "a\r\r\nb" and then "a\r\nb" again.
            textToCopy.Replace("\n", "\r\n");
            textToCopy.Replace("\r\r\n","\r\n");// might happen if text already contains "\r\n"
            ClipboardHelper.SafeSetText(textToCopy.ToString());
        }

        static void ClearAll_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            TextBox textBox = sender as TextBox;
            e.CanExecute = (textBox != null) && (!string.IsNullOrEmpty(textBox.Text));
        }

        static void ClearAll_Executed(object sender, ExecutedRoutedEventArgs e) {
            (sender as TextBox).Text = null;
        }

        #region Async Log Append

        /// <summary>
        /// Also serves as the lock object for cross-thread enqueue and UI-thread dequeue.
        /// </summary>
        private Queue<string> _logBuffer = new Queue<string>();
        private bool _noPendingAsyncAppend = true;

        /// <summary>
        /// Adds message to be append at the end of the log, asynchronously 
        /// so that it is less blocking for the caller. Use this function
        /// whenever multiple threads are used or if the function caller is
        /// part of a time sensitive operation or sequence.
        /// </summary>
        /// <param name="message">message to be append to log</param>
        public void AsyncAppendMessage(string message) {
            AsyncAppendMessage(message, DispatcherPriority.Background);
        }
        /// <summary>
        /// Adds message to be append at the end of the log, asynchronously 
        /// so that it is less blocking for the caller.
        /// </summary>
        /// <param name="message">message to be append to log</param>
        public void AsyncAppendMessage(string message, DispatcherPriority priority) {
            bool scheduleAppend;
            lock (_logBuffer) {
                _logBuffer.Enqueue(message);
                scheduleAppend = _noPendingAsyncAppend;
                _noPendingAsyncAppend = false;
            }

            // At most one dispatcher callback is queued at a time; later messages just join the
            // buffer and are drained by that callback.
            if (scheduleAppend) {
                Dispatcher.BeginInvoke(priority, (Action)delegate {
                    bool morePending;
                    do {
                        AppendAsyncMessages();
                        // Reset only after the drain, so messages enqueued while draining are either
                        // picked up by the running loop or trigger a new callback.
                        lock (_logBuffer) {
                            morePending = _logBuffer.Count > 0;
                            _noPendingAsyncAppend = !morePending;
                        }
                    } while (morePending);
                });
            }
        }

        #endregion

        /// <summary>
        /// Adds message to be append at the end of the log.
        /// If the AsyncAppendMessage function was used multile time and asynchronous
        /// log operation is still pending, the call to this function will be blocking 
        /// until the caller can access the object. 
        /// </summary>
        /// <param name="message">message to be append to log</param>
        public void AppendMessage(string message) {
            AppendAndScrollIfNeeded(delegate {
                AppendText(message);
            });
        }

        /// <summary>
        /// Appends all the messages in the _logBuffer queue
        /// </summary>
        private void AppendAsyncMessages() {
            AppendAndScrollIfNeeded(delegate {
                int updateAtInterval = 0;
                // The lock is held only around queue access and released while appending, so
                // producer threads are never blocked by text layout or the nested frame below.
                Monitor.Enter(_logBuffer);
                while (_logBuffer.Count > 0) {
                    string stringToAppend = _logBuffer.Dequeue();
                    Monitor.Exit(_logBuffer);

                    //Append the text
                    AppendText(stringToAppend);

                    // This is a kind of hack to avoid blocking the UI
                    // if the message to be appended is too big
                    // i cannot find a better way to yield to the rendering thread
                    updateAtInterval++;
                    // Every 20 appended messages, a nested dispatcher frame runs until a
                    // Background-priority item is processed, letting rendering and input run
                    // before continuing.
                    if (updateAtInterval == 20) {
                        updateAtInterval = 0;
                        // kind of hack it is...
                        DispatcherFrame df = new DispatcherFrame();
                        Dispatcher.BeginInvoke((Action)delegate {
                            df.Continue = false;
                        }, DispatcherPriority.Background);
                        // Re-entrancy is possible here: other dispatcher work, including another
                        // AppendMessage call, can run inside this frame.
                        Dispatcher.PushFrame(df);
                    }

                    Monitor.Enter(_logBuffer);
                }

                // Balances the Enter at the end of the final loop pass, or the initial Enter when
                // the queue was already empty.
                Monitor.Exit(_logBuffer);
            });
        }

        private void AppendAndScrollIfNeeded(Action appendAction) {
            // Throws when called off the UI thread; cross-thread callers must use
            // AsyncAppendMessage.
            VerifyAccess();

            // store last character index
            int characterLength = Text.Length;

            // store last line index
            int lastLineIndex = characterLength > 0 ? this.GetLineIndexFromCharacterIndex(characterLength - 1) : 0;

            // get the last visible line index
            int lastVisibleLine = GetLastVisibleLineIndex();

            // are we seeing the end        
            bool autoScroll = lastLineIndex <= lastVisibleLine;

            // The visible position is sampled before appending; scrolling follows new text only if
            // the last line was already visible, so a user reading older lines is not yanked to
            // the end.
            appendAction();

            // do the autoscroll if needed
            if (autoScroll) {
                ScrollToEnd();
            }
        }

    }
}
