using System;
using System.Collections.Generic;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;
using System.IO;
using System.Windows.Threading;
using Pelrorix.Windows.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Security;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.ConstrainedExecution;

namespace Jalvador.SharedLibrary {
	/// <summary>
	/// Thrown when User aborts an operation
	/// </summary>
	public class CancelableOperationException : ApplicationException {
		public CancelableOperationException() : base(Localizable.ErrOperationUserAbort) { }
		public CancelableOperationException(Exception inner) : base(Localizable.ErrOperationUserAbort, inner) { }
	}

	/// <summary>
	/// Facility for running cancelable operation on another thread
	/// allows cancelation from UI threat of execution on other thread
	/// handles all exceptions on any threads and reports it back to UI threat
	/// </summary>
	public static class CancelableOperation 	{
		#region Constants
		/// <summary>
		/// Timeout in milliseconds, 10 seconds.
		/// </summary>
		public const int ABORT_OPERATION_TIMEOUT = 10000;
		#endregion
		#region UI interface
		public interface IUIHelper {
			void ShowUIAndContinue();
		}

		public static IUIHelper UIHelper {
			get {
				lock (_instanceLock) {
					// Without an assigned helper the shared dialog instance is used.
					return _UIHelper ?? CancelableOperationDlg.Instance;
				}
			}
			set {
				lock (_instanceLock) {
					if (value == _UIHelper) return;
					_UIHelper = value;
				}
			}
		}

		private static IUIHelper _UIHelper;
		private static readonly object _instanceLock = new object();
		public static event Action<bool> OperationsCollectionChanged;
		public static event Action CancelAllEvent;
		public static event Action AllActionsExecuted;
		public static IProgressIndicator Progress {
			get {
				lock (_instanceLock) {
					return _progressIndicator ?? _defaultProgressIndicator;
				}
			}
			set {
				lock (_instanceLock) {
					if (_progressIndicator != value) {
						_progressIndicator = value;
					}
				}
			}
		}
		public static bool DisplayReadyAtTheEnd { get; set; }

		/// <summary>
		/// isFirst means the first context was added, or the last one was removed.
		/// </summary>
		private static void OnOperationsCollectionChanged(bool isAdded, bool isFirst) {
			if (isAdded) {
				if (isFirst) Progress.ClearLog();
				// New work stops a pending log clear so messages for the new operation are not
				// wiped.
				_timerDelayedClearLog.Change(Timeout.Infinite, Timeout.Infinite);
				_displayReady = false;
			} else {
				if (isFirst) {
					_timeToDisplayUI = -1;
					Progress.IsVisible = false;
					_displayReady = DisplayReadyAtTheEnd;
					// Shows "ready" after 200 ms when enabled; otherwise the log is cleared after
					// 2 s.
					_timerDelayedClearLog.Change(DisplayReadyAtTheEnd ? 200 : 2000, Timeout.Infinite);
					RaiseAllActionsExecuted();
				}
			}
			Action<bool> handler = OperationsCollectionChanged;
			if (handler != null) handler(isAdded);
		}

		private static void RaiseCancelAll() {
			Action handler = CancelAllEvent;
			if (handler != null) handler();
		}

		private static void RaiseAllActionsExecuted() {
			Action handler = AllActionsExecuted;
			if (handler != null) handler();
		}

		private static void OnDelayedClearLog(object state) {
			// Work started during the delay keeps its log.
			if (_contexts.Count > 0) return;

			if (DisplayReadyAtTheEnd && _displayReady) {
				_displayReady = false;
				Progress.LogMessage(Localizable.StrReady);
				// The ready message stays 1.8 s before the next tick clears the log.
				_timerDelayedClearLog.Change(1800, Timeout.Infinite);
			} else {
				Progress.ClearLog();
				Progress.IsVisible = false;
			}
		}

		static CancelableOperation() {
			_progressIndicator = null;
			_defaultProgressIndicator = new ProgressIndicator();
			_timerDelayedClearLog = new Timer(OnDelayedClearLog);
			_contexts = new List<ICommunicationsContext>();
			_displayReady = false;
			// The static constructor must first run after the WPF Application exists, because the
			// UI dispatcher is captured here. Without WPF (Mono) the dispatcher stays null.
			try {
				_dispatcherController = GetApplicationDispatcher();
			} catch (Exception) {
				_dispatcherController = null;
			}
			_timeToDisplayUI = -1;
			DisplayReadyAtTheEnd = true;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Dispatcher GetApplicationDispatcher() {
			return Application.Current.Dispatcher;
		}
		#endregion
		#region public interface
		public static bool AnyOperationsInProgress {
			get {
				lock (_contexts) {
					return _contexts.Count > 0;
				}
			}
		}
		public static void CancelAllOperations() {
			// Records when cancel was requested, then flags every registered context so running
			// operations can observe it.
			LastCancelTime = DateTime.Now;
			lock (_contexts) {
				foreach (var cc in _contexts) {
					cc.Cancel = true;
				}
			}
			RaiseCancelAll();
		}

		public static bool DisplayMessageIfAnyOperationsInProgress(
			Window owner, string customMessage, Func<bool> anyOperationInProgress, Action cancelOperations) {
			if (anyOperationInProgress()) {
				var tbContent = new TextBlock {
					Text = customMessage ?? Localizable.StrAskCancelAllOperations
				};
				Window wnd = null;
				// Closes the prompt if the owner window is hidden while it is open.
				DependencyPropertyChangedEventHandler ownersVisibilityChangedHandler = (o, e) => {
					if (!owner.IsVisible && wnd != null)
						wnd.Close();
				};
				tbContent.Loaded += (o, e) => {
					wnd = tbContent.FindLogicalParent<Window>();
					owner.IsVisibleChanged += ownersVisibilityChangedHandler;
				};
				tbContent.Unloaded += (o, e) => {
					owner.IsVisibleChanged -= ownersVisibilityChangedHandler;
				};
				var res = MPMessageBox.Show(
					MPMessageBox.Outlook.Warning,
					owner,
					Localizable.StrCancelPendingOperation,
					tbContent,
					TaskDialogButton.YesNoCancel,
					TaskDialogResult.None,
					true);
				// Operations may finish while the prompt is open; then the answer is ignored and
				// false is returned.
				if (anyOperationInProgress()) {
					if (res == TaskDialogResult.Yes)
						cancelOperations();
					// True means work is still running, so the caller should not proceed.
					return anyOperationInProgress();
				}
			}
			return false;
		}
		public static bool DisplayMessageIfAnyOperationsInProgress(Window owner, string customMessage = null) {
			return DisplayMessageIfAnyOperationsInProgress(owner, customMessage, () => AnyOperationsInProgress, CancelAllOperations);
		}

		/// <summary>
		/// Executes cancelable operation inside separate, non GUI thread
		/// Exception, if any are re-thrown on UI thread
		/// </summary>
		/// <typeparam name="TCancelableOperationContext">Class used to pass extra data inside thread</typeparam>
		/// <param name="operation">action to execute in separate thread</param>
		/// <param name="context">used to access extra data, and cancel command on thread</param>
		/// <param name="delayUIforMS">timeout, before forcing to finish call and give control to caller thread</param>
		public static void ExecuteInThread<TCancelableOperationContext>(Action<TCancelableOperationContext> operation, TCancelableOperationContext context, int delayUIforMS = -1)
			where TCancelableOperationContext : ICommunicationsContext {
			ExecuteInThreadCore(() => operation(context), context, delayUIforMS);
		}
		/// <summary>
		/// Executes cancelable operation inside separate, non GUI thread
		/// Exception, if any are re-thrown on UI thread
		/// </summary>
		/// <typeparam name="TCancelableOperationContext">Class used to pass extra data inside thread</typeparam>
		/// <param name="operation">action to execute in separate thread</param>
		/// <param name="context">used to access extra data, and cancel command on thread</param>
		/// <param name="delayUIforMS">timeout, before forcing to finish call and give control to caller thread</param>
		public static TRes ExecuteWithResultInThread<TCancelableOperationContext, TRes>(Func<TCancelableOperationContext, TRes> operation, TCancelableOperationContext context, int delayUIforMS = -1)
			where TCancelableOperationContext : ICommunicationsContext {
			TRes res = default(TRes);
			ExecuteInThreadCore(() => { res = operation(context); }, context, delayUIforMS);
			return res;
		}
		/// <summary>
		/// Executes cancelable operation on UI thread
		/// </summary>
		/// <param name="operation">action to execute</param>
		/// <param name="delayUIforMS">timeout, before forcing to finish call and give control to caller thread</param>
		public static void ExecuteInUIContext(Action<ICommunicationsContext> operation, int delayUIforMS = -1) {
			ExecuteInUIContextCore(oc => operation(oc), delayUIforMS);
		}
		/// <summary>
		/// Executes cancelable operation on UI thread
		/// </summary>
		/// <param name="operation">action to execute</param>
		/// <param name="delayUIforMS">timeout, before forcing to finish call and give control to caller thread</param>
		public static TRes ExecuteWithResultInUIContext<TRes>(Func<ICommunicationsContext, TRes> operation, int delayUIforMS = -1) {
			TRes res = default(TRes);
			ExecuteInUIContextCore(oc => { res = operation(oc); }, delayUIforMS);
			return res;
		}
		/// <summary>
		/// Keeps UI responsive while a cancelable operation is in progress,
		/// once the delay before displaying UI has elapsed
		/// </summary>
		public static void UpdateUI() {
			// TickCount wraps, so the deadline is compared by subtraction to stay correct across
			// the wrap.
			if (_timeToDisplayUI != -1 && _timeToDisplayUI - Environment.TickCount < 0) {
				UIHelper.ShowUIAndContinue();
				// Pumps the dispatcher until idle or for at most 10 ms, so a long UI-thread
				// operation still repaints and handles input.
				var df = new DispatcherFrame();
				var dt = new DispatcherTimer();
				var stopAction = new Action(() => { dt.Stop(); df.Continue = false; });
				dt.Interval = TimeSpan.FromMilliseconds(10);
				dt.Start();
				dt.Tick += (o, e) => stopAction();
				_dispatcherController.BeginInvoke(
					DispatcherPriority.ContextIdle,
					stopAction);
				Dispatcher.PushFrame(df);
			}
		}

		public sealed class UICancelableOperationContext : SimpleCommunicationsContext { }
		#endregion
		#region private
		private static List<ICommunicationsContext> _contexts;
		private static IProgressIndicator _progressIndicator;
		private static IProgressIndicator _defaultProgressIndicator;
		private static Timer _timerDelayedClearLog;
		private static bool _displayReady; //true, when results of all actions are visible
		public static DateTime LastCancelTime = DateTime.MinValue;

		private static Dispatcher _dispatcherController;
		private static int _timeToDisplayUI;

		private static void RaiseCancelableOperationExceptionIfNecessary(Exception exception, ICommunicationsContext context) {
			// A forced cancel becomes CancelableOperationException with the real error inside, and
			// the flag is cleared so the context can be reused.
			if (context.CancelReasons.IsForced()) {
				context.Cancel = false;
				throw new CancelableOperationException(exception);
			}
			if (exception != null) {
				// Other errors are re-thrown on the caller with their original stack kept.
				throw exception.PreserveStack();
			}
		}

		private class ExecutionContext : IDisposable {
			#region public
			public EventWaitHandle FinishEvent {
				get { return _finishEvent; }
			}
			public DispatcherFrame Frame { get; set; }
			/// <summary>
			/// A named event is opened as a second handle so this object can dispose its handle
			/// while the creator still owns its own.
			/// </summary>
			public ExecutionContext(string finishEventName) {
				_finishEvent = EventWaitHandle.OpenExisting(finishEventName);
			}
			~ExecutionContext() {
				Dispose();
			}
			public void Dispose() {
				GC.SuppressFinalize(this);
				var fe = Interlocked.Exchange(ref _finishEvent, null);
				if (fe != null) {
					fe.Dispose();
				}
			}
			#endregion
			#region model data
			EventWaitHandle _finishEvent;
			#endregion
		}

		private static void ExecuteInThreadCore(Action operation, ICommunicationsContext context, int delayUIforMS) {
			ExecutionContext ec = null;
			Exception exception = null;
			Exception exceptionWorker = null;
			Exception exceptionFinally = null;
			try {
				UpdateTimeToDisplayUI(delayUIforMS);
				// A random suffix keeps the event name unique across concurrent operations.
				string eventName = "CancellableOperation_FinishEvent_" + Path.GetRandomFileName();
				using (var finish = new EventWaitHandle(false, EventResetMode.ManualReset, eventName)) {
					var currDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
					ec = new ExecutionContext(eventName);
					// Off the UI thread, the operation runs on the caller and the UI thread only
					// shows the progress dialog once the delay has passed.
					if (currDispatcher != _dispatcherController) {
						// use the fact that BeginInvoke puts action into STA thread task queue preserving the order. 
						_dispatcherController.BeginInvoke(new Action(() => {
							var fe = ec.FinishEvent;
							try {
								// Polls every 10 ms until the work finishes or the display
								// deadline passes.
								while (
									!fe.WaitOne(10) &&
									(_timeToDisplayUI == -1 || Environment.TickCount - _timeToDisplayUI < 0)
									) {
								}
								DispatcherFrame p = null;
								// Checking finish and creating the frame under the same lock as
								// finish.Set ensures the finisher either sees the frame or the
								// frame is never pushed.
								lock (ec) {
									if (!fe.WaitOne(0)) p = ec.Frame = new DispatcherFrame();
								}
								if (p != null) {
									UIHelper.ShowUIAndContinue();
									Dispatcher.PushFrame(p); //CAN THROW
								}
							} finally {
								ec.Dispose();
							}
						}));
						try {
							AddContext(context);
							operation(); //CAN THROW
						} finally {
							try {
								RemoveContext(context);
							} finally {
								DispatcherFrame p = null;
								lock (ec) {
									finish.Set();
									p = ec.Frame;
								}
								if (p != null)
									_dispatcherController.BeginInvoke(DispatcherPriority.Send, new Action(() => p.Continue = false));
							}
						}
					} else {
						// On the UI thread, the work goes to the thread pool and the UI thread
						// waits, then pumps a nested frame so the window stays live.
						ThreadPool.QueueUserWorkItem(_ => {
							try {
								var fe = ec.FinishEvent;
								RuntimeHelpers.PrepareConstrainedRegions();
								try {
									AddContext(context);
									operation(); //CAN THROW
								} catch (Exception ex) {
									// Worker exceptions are captured and re-thrown on the UI
									// thread after the wait.
									exceptionWorker = ex;
								} finally {
									// The context is removed before finish is signalled, so an operation
									// the UI thread starts next keeps its display deadline.
									try {
										RemoveContext(context);
									} finally {
										DispatcherFrame p = null;
										lock (ec) {
											fe.Set();
											p = ec.Frame;
										}
										if (p != null)
											_dispatcherController.BeginInvoke(DispatcherPriority.Send, new Action(() => p.Continue = false));
									}
								}
							} finally {
								ec.Dispose();
							}
						});
						while (
							!finish.WaitOne(10) &&
							(_timeToDisplayUI == -1 || Environment.TickCount - _timeToDisplayUI < 0)
							) {
						}
						DispatcherFrame p = null;
						lock (ec) {
							if (!finish.WaitOne(0)) p = ec.Frame = new DispatcherFrame();
						}
						if (p != null) {
							UIHelper.ShowUIAndContinue();
							Dispatcher.PushFrame(p); //CAN THROW
						}
					}
				}
			} catch (Exception ex) {
				exception = ex;
			} finally {
				if (exception != null) {
					if (exceptionWorker != null)
						exception.Data["CancellerWorkerException"] = exceptionWorker;
					exceptionFinally = exception;
				} else if (exceptionWorker != null) {
					exceptionFinally = exceptionWorker;
				}
			}
			RaiseCancelableOperationExceptionIfNecessary(exceptionFinally, context);
		}

		private static void AddContext(ICommunicationsContext context) {
			bool isFirst;
			lock (_contexts) {
				_contexts.Add(context);
				isFirst = _contexts.Count == 1;
			}
			OnOperationsCollectionChanged(true, isFirst);
		}
		private static void RemoveContext(ICommunicationsContext context) {
			bool isFirst;
			lock (_contexts) {
				_contexts.Remove(context);
				isFirst = _contexts.Count == 0;
			}
			OnOperationsCollectionChanged(false, isFirst);
		}
		private static void UpdateTimeToDisplayUI(int delayUIforMS) {
			if (delayUIforMS != -1) {
				int endTime = Environment.TickCount + delayUIforMS;
				// Only the first nested operation sets the deadline; -1 means none is pending, and
				// a delay of -1 leaves it unchanged.
				Interlocked.CompareExchange(ref _timeToDisplayUI, endTime, -1);
			}
		}
		private static void ExecuteInUIContextCore(Action<ICommunicationsContext> operation, int delayUIforMS) {
			var context = new UICancelableOperationContext();
			Exception exception = null;
			try {
				UpdateTimeToDisplayUI(delayUIforMS);
				AddContext(context);
				// A delay of 0 shows the UI before the operation starts.
				if (delayUIforMS == 0) {
					UIHelper.ShowUIAndContinue();
				}
				_dispatcherController.ExecuteInUIContext(() => operation(context));
			} catch (Exception ex) {
				exception = ex;
			} finally {
				RemoveContext(context);
			}
			RaiseCancelableOperationExceptionIfNecessary(exception, context);
		}
		#endregion
	}
}
