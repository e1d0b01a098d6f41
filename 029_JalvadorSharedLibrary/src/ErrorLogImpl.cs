/*
 * Keeps a per-source list of log entries and tells bound views when it changes. RaiseError,
 * RemoveError and ClearErrors change the list and then raise PropertyChanged for the properties
 * that are computed from it. IsInError, HasWarning and ErrorString are not stored; each one
 * re-reads the list when asked. Every change notification goes through InvokeEventHandler, which
 * hands each subscriber to its own dispatcher thread when needed. SuspendNotifications groups many
 * changes and raises one set of notifications when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Derived types must supply a source string, which is stamped on every entry this instance
	/// creates.
	/// </summary>
	public class ErrorLogImpl : NotifyPropertyChangedBase, IErrorLog
	{
		public virtual bool IsInError
		{
			// Computed on each read, so it stays correct only because every change to the list
			// raises a notification for it.
			get { return ErrorLog.Any(err => err.MessageType == LogMessageType.Error); }
		}

		public virtual bool HasWarning
		{
			get { return ErrorLog.Any(err => err.MessageType == LogMessageType.Warning); }
		}

		ObservableCollectionEx<ErrorEntry> _errorLog = new ObservableCollectionEx<ErrorEntry>();

		string _source;

		protected ErrorLogImpl(string source)
		{
			_source = source;
		}

		public virtual IEnumerable<ErrorEntry> ErrorLog
		{
			get { return _errorLog; }
		}



		public virtual string ErrorString
		{
			get
			{
				// Joins each entry's Message with Environment.NewLine; an empty log gives whatever
				// Format returns for no items.
				if (_errorLog == null)
					return null;
				else
					return _errorLog.Format(Environment.NewLine, e => e.Message);
			}
		}

		/// <summary>
		/// Calls each delegate in the invocation list one at a time. A handler whose target is a
		/// DispatcherObject owned by another thread is run synchronously on that object's
		/// dispatcher at DataBind priority. Other handlers run on the calling thread. A null event,
		/// or one that is not a MulticastDelegate, does nothing.
		/// </summary>
		private static void InvokeEventHandler<THandler>(THandler eventHandler,
															Action<THandler> invokeHandler
		)
			where THandler : class
		{
			var multicastHandler = eventHandler as MulticastDelegate;

			if (multicastHandler == null)
				return;

			foreach (var handler in multicastHandler.GetInvocationList())
			{
				var targetHandler = handler as THandler;

				if (targetHandler == null)
					continue;

				var dispatchObject = handler.Target as DispatcherObject;

				if ((dispatchObject != null) &&
					!dispatchObject.CheckAccess()
				)
					dispatchObject.Dispatcher.Invoke(
						DispatcherPriority.DataBind,
						invokeHandler,
						targetHandler);
				else
					invokeHandler.Invoke(targetHandler);
			}
		}

		protected override void NotifyPropertyChangedCore(PropertyChangedEventHandler propertyChanged, PropertyChangedEventArgs args)
		{
			InvokeEventHandler(propertyChanged, h => h(this, args));
		}

		/// <summary>
		/// Holds the scope from DisableNotifications. On the first Dispose it ends that scope and,
		/// if notifications are on again, re-raises the four log properties once; a second Dispose
		/// does nothing.
		/// </summary>
		private class NotificationsDisabler : IDisposable
		{
			IDisposable _eventDisabler;
			ErrorLogImpl _log;
			public NotificationsDisabler(ErrorLogImpl log)
			{
				_eventDisabler = log.DisableNotifications();
				_log = log;
			}

			public void Dispose()
			{
				if (_eventDisabler != null)
				{
					_eventDisabler.Dispose();
					_eventDisabler = null;
					if (_log._enableNotifications)
					{
						_log.NotifyPropertyChanged(nameof(IsInError));
						_log.NotifyPropertyChanged(nameof(HasWarning));
						_log.NotifyPropertyChanged(nameof(ErrorLog));
						_log.NotifyPropertyChanged(nameof(ErrorString));
					}
					_log = null;
				}
			}
		}

		public IDisposable SuspendNotifications()
		{
			return new NotificationsDisabler(this);
		}


		public virtual ErrorEntry RaiseError(string message, LogMessageType type, bool canBeCleared)
		{
			// Entries are de-duplicated by type plus message, so raising the same text twice
			// returns the first entry and raises no notifications.
			var entry = _errorLog.FirstOrDefault(e => e.MessageType == type && e.Message == message);
			if (entry == null)
			{
				_errorLog.Add(entry = new ErrorEntry(_source, message, string.Empty, type, canBeCleared));
				NotifyPropertyChanged(nameof(IsInError));
				NotifyPropertyChanged(nameof(HasWarning));
				NotifyPropertyChanged(nameof(ErrorLog));
				NotifyPropertyChanged(nameof(ErrorString));
			}
			return entry;
		}

		public void RemoveError(ErrorEntry error)
		{
			// Notifies only when the entry was actually in the log.
			if (_errorLog.Remove(error))
			{
				NotifyPropertyChanged(nameof(IsInError));
				NotifyPropertyChanged(nameof(HasWarning));
				NotifyPropertyChanged(nameof(ErrorLog));
				NotifyPropertyChanged(nameof(ErrorString));
			}
		}
		public virtual void ClearErrors()
		{
			// Clearing an empty log is a no-op and raises nothing.
			if (_errorLog.Any())
			{
				_errorLog.Clear();
				NotifyPropertyChanged(nameof(IsInError));
				NotifyPropertyChanged(nameof(HasWarning));
				NotifyPropertyChanged(nameof(ErrorString));
			}
		}
	}
}
