using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/*
	This class implements the IDiagnosticEventsLogger interface, which allows constructors of classes that
	don't derive from ViewModelBase enhance the amount of diagnostic event information in Motion Perfect diagnostic
	files.
	It subscribes to notifications about changes in diagnostic settings done through the options dialog
	box, and updates its listeners accordingly.  If the user turned off logging, it will stop any
	diagnostic event logging overhead - event requests will be ignored.
	Otherwise, when an event is requested, the event is queued, and our logger thread is signaled.
	The thread writes the event to all active listeners.
	*/

	/// <summary>
	/// Allows constructors of unrelated classes add information to diagnostic logs
	/// </summary>
	internal class DiagnosticEventsLogger : IDiagnosticEventsLogger
	{
		#region IDiagnosticEventsLogger implementation

		/// <summary>
		/// Asynchronously queues a diagnostic event for logging.  
		/// <paramref name="messageGenerator"/> is delegated only if
		/// diagnostic messages log is enabled.
		/// </summary>
		/// <param name="eventID">Guid of event for reference</param>
		/// <param name="messageGenerator">Delegate to generate message without delay or overhead if logging is turned off</param>
		public void AsyncAddEvent(Guid eventID, Func<string> messageGenerator)
		{
			if (CanSkipEvent(eventID))
				return;

			if (messageGenerator == null)
				return;

			lock (_events)
			{
				// The generator runs on the caller's thread while the queue lock is held, so a
				// slow generator also delays the logger thread.
				_events.Enqueue(new EventInfoWithMessageString(DateTime.Now, messageGenerator()));
			}
			_eventReceived.Set();
		}

		/// <summary>
		/// Queues an event to be added to existing diagnostic event listeners - doesn't wait.
		/// The event is ignored if there are no listeners or the event type is not enabled.
		/// </summary>
		/// <param name="eventID">Guid of event type</param>
		/// <param name="message">Message to include in log</param>
		public void AsyncAddEvent(Guid eventID, string message)
		{
			if (CanSkipEvent(eventID))
				return;

			lock (_events)
			{
				_events.Enqueue(new EventInfoWithMessageString(DateTime.Now, message));
			}
			_eventReceived.Set();
		}

		#endregion IDiagnosticEventsLogger implementation

		#region Construction & Destruction

		/// <summary>
		/// If construction throws, the error is logged and Instance stays null.
		/// </summary>
		static DiagnosticEventsLogger()
		{
			try
			{
				_instance = new DiagnosticEventsLogger();
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error,
								string.Format(StringTable.StrFailureToInitializeDiagnosticEventsLogger_0_, ex.Message),
								ex);
			}
		}

		// This call allows the entire object to be constructed before connecting it to the
		// diagnostic manager
		public void Construct()
		{ }

		protected DiagnosticEventsLogger()
		{
			InitTraceListeners();
			DiagnosticSettings.Default.PropertyChanged += DiagnosticSettingsPropertyChanged;
			var thread = new Thread(() =>
			{
				try
				{
					while (true)
					{
						// The AutoResetEvent merges several Sets made before the thread wakes into
						// one wake-up. The inner loop drains the whole queue, so no queued event
						// is left waiting for the next signal.
						_eventReceived.WaitOne();
						// The queue lock is held only to check Count and dequeue, and is released
						// while listeners are written, so callers queuing events never wait on
						// file I/O. It is taken again before Count is checked once more.
						Monitor.Enter(_events);
						while (_events.Count > 0)
						{
							EventInfoBase nextEvent = _events.Dequeue();
							Monitor.Exit(_events);
							lock (_listenersLock)
							{
								// CanSkipEvent runs without _listenersLock, so listeners can close
								// after an event was queued. Such events are dropped here.
								if (!NoListeners())
								{
									// IncludeTimeStamp is read when the event is written, not when
									// it was queued, but the time shown is the queuing time.
									string message = DiagnosticSettings.Default.IncludeTimeStamp ? nextEvent.MessageWithTime : nextEvent.Message;
									if (_defaultListener != null)
									{
										_defaultListener.WriteLine(message);
									}

									if (_textFileListener != null)
									{
										try
										{
											_textFileListener.WriteLine(message);
											// Flushing after every line keeps the file current with
											// what has been written.
											_textFileListener.Flush();
										}
										catch (Exception)
										{
											// A failed write drops this event only; the thread keeps
											// writing later events.
										}
									}
								}
							}

							Monitor.Enter(_events);
						}
						Monitor.Exit(_events);
					}
				}
				catch (ThreadAbortException)
				{
					// don't throw, we want this thread to exit gracefully after
					// closing listeners
				}
				finally
				{
					/*
					We can get here either due to normal exit procedure, or due to an unhandled exception.
					In the case of normal exit procedure, we need to close our listeners.
					In the case of an unhandled exception, we also need to close our listeners
					in a clean way, allowing the object to be destructed (disposed) properly.
					*/
					lock (_listenersLock)
					{
						CloseListener(ref _defaultListener);
						CloseListener(ref _textFileListener);
					}
				}
			})
			{
				// The loop never returns by itself, and a background thread does not keep the
				// process running.
				IsBackground = true
			};
			thread.Start();
		}

		#endregion Construction & Destruction

		public static DiagnosticEventsLogger Instance
		{
			get { return _instance; }
		}

		#region Implementation

		private void InitTraceListeners()
		{
			try
			{
				lock (_listenersLock)
				{
					DiagnosticSettings dgSettings = DiagnosticSettings.Default;
					if (dgSettings.EnableLogToDebugOutput)
					{
						_defaultListener = new DefaultTraceListener();
					}

					string path = dgSettings.GetDebugLogFilePath();
					if (dgSettings.EnableLogToFile && !string.IsNullOrEmpty(path))
					{
						_textFileListener = new TextWriterTraceListener(path);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error,
					string.Format(StringTable.StrFailedToInitializeTraceListeners_0_, ex.Message),
					ex);
			}
		}

		private void DiagnosticSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			lock (_listenersLock)
			{
				DiagnosticSettings ds = DiagnosticSettings.Default;
				switch (e.PropertyName)
				{
					case nameof(DiagnosticSettings.EnableLogToDebugOutput):
						if (ds.EnableLogToDebugOutput)
						{
							//  Seems transparent but means we will keep same listener every time we enable.
							if (_defaultListener == null)
							{
								_defaultListener = new DefaultTraceListener();
							}
						}
						else
						{
							CloseListener(ref _defaultListener);
						}
						break;

					case nameof(DiagnosticSettings.EnableLogToFile):
						if (ds.EnableLogToFile)
						{
							CreateTextListener();
						}
						else
						{
							CloseListener(ref _textFileListener);
						}
						break;

					case nameof(DiagnosticSettings.LogFilesPathOrDefault):
						if (ds.EnableLogToFile)
						{
							// CreateTextListener does nothing while a listener exists, so the old
							// file must be closed first for the new path to take effect.
							CloseListener(ref _textFileListener);
							CreateTextListener();
						}
						break;

					case nameof(DiagnosticSettings.EnabledEventIDs):
						// The array is replaced whole, so CanSkipEvent, which reads it without a
						// lock, sees either the old list or the new one.
						_enabledEventIDs = ds.EnabledEventsIDsList.ToArray();
						break;
				}
			}
		}

		private void CreateTextListener()
		{
			string path = DiagnosticSettings.Default.GetDebugLogFilePath();
			// Only one file listener exists at a time, so enabling file logging again keeps the
			// current file.
			if (_textFileListener == null && !string.IsNullOrEmpty(path))
			{
				try
				{
					var file = new FileInfo(path);
					// Appends to an existing log and lets other processes read the file while it
					// is being written.
					_textFileListener = new TextWriterTraceListener(file.Open(FileMode.Append, FileAccess.Write, FileShare.Read));
				}
				catch
				{ }
			}
		}

		private void CloseListener(ref TraceListener listener)
		{
			if (listener != null)
			{
				// The field is cleared before Dispose, so a throwing Dispose leaves no disposed
				// listener referenced. Callers hold _listenersLock.
				TraceListener the_listener = listener;
				listener = null;
				the_listener.Dispose();
			}
		}

		private bool NoListeners()
		{
			return (_defaultListener == null && _textFileListener == null);
		}

		private bool CanSkipEvent(Guid eventID)
		{
			return NoListeners() || !_enabledEventIDs.Contains(eventID);
		}

		#endregion Implementation

		#region Implementation Details

		private class EventInfoWithMessageString : EventInfoBase
		{
			private string _message;

			public override string Message
			{
				get { return _message; }
			}

			public EventInfoWithMessageString(DateTime time, string message)
				: base(time)
			{
				_message = message;
			}
		}

		private abstract class EventInfoBase
		{
			private DateTime _time;

			public abstract string Message { get; }

			public string MessageWithTime
			{
				get
				{
					// The month is an abbreviated name in the invariant culture, the clock is
					// 24-hour, and milliseconds are included.
					return _time.ToString("yyyy-MMM-dd @ HH:mm:ss.fff: ", CultureInfo.InvariantCulture) + Message;
				}
			}

			public EventInfoBase(DateTime time)
			{
				_time = time;
			}
		}

		#endregion Implementation Details

		#region Member Data

		private static DiagnosticEventsLogger _instance;

		private TraceListener _defaultListener;
		private TraceListener _textFileListener;

		/*
		_events holds the events waiting to be written by the logger thread.  Each
		event is removed from the queue once it has been written to the active listeners.
		*/
		private Queue<EventInfoBase> _events = new Queue<EventInfoBase>();

		/*
		_eventRecieved is set whenever we push a new event object onto _events.  The
		new event will then be inspected by the thread we start.
		*/
		private AutoResetEvent _eventReceived = new AutoResetEvent(false);

		readonly object _listenersLock = new object();

		/// <summary>
		/// Taken once at construction. After that it changes only when EnabledEventIDs is reported
		/// as changed.
		/// </summary>
		private Guid[] _enabledEventIDs = DiagnosticSettings.Default.EnabledEventsIDsList.ToArray();

		#endregion Member Data
	}
}
