/*
 * Abstract base that links a set of I/O lines to a controller and an async action queue, and
 * raises property-change notifications when its settings change. The constructor subscribes to the
 * controller's line-change event so subclasses rebuild their lines through InitLines. AsyncUpdate
 * queues SyncUpdate on the helper, and Dispose detaches the event handler.
 */
using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
	public abstract class IOContext : BaseLib.NotifyPropertyChangedBase, IDisposable
	{
		#region Data Members
		private Boolean _isDescriptionVisibilityEnabled = false;
		private IController _controller;
		private AsyncActionHelper _asyncHelper;
		private Boolean _isReadOnly = false;
		#endregion

		#region Abstract Methods
		public abstract void InitLines();
		protected abstract IEnumerable<IIOLine> GetLines();

		public abstract void SyncUpdate(ICommunicationsContext context, Boolean fullUpdate);
		#endregion

		#region Abstract Properties
		public abstract bool HasAnyLinesToDisplay { get; }
		#endregion

		#region Constructor
		public IOContext(IController controller, AsyncActionHelper asyncHelper)
		{
			Controller = controller;
			AsyncHelper = asyncHelper;

			// This requires a non-null controller at construction, and the handler stays attached
			// until Dispose.
			controller.IOLinesChanged += Controller_IOLinesChanged;
		}

		private void Controller_IOLinesChanged(Object sender, EventArgs e)
		{
			InitLines();
		}

		#endregion

		#region Properties
		public Boolean IsDescriptionVisibilityEnabled
		{
			get { return _isDescriptionVisibilityEnabled; }
			set
			{
				_isDescriptionVisibilityEnabled = value;
				NotifyPropertyChanged();
			}
		}

		public IController Controller
		{
			get { return _controller; }
			private set
			{
				if (_controller != value)
				{
					_controller = value;
					NotifyPropertyChanged();
				}
			}
		}

		public AsyncActionHelper AsyncHelper
		{
			get { return _asyncHelper; }
			private set
			{
				if (_asyncHelper != value)
				{
					_asyncHelper = value;
					NotifyPropertyChanged();
				}
			}
		}

		public virtual void AsyncUpdate(Boolean fullUpdate)
		{
			// SyncUpdate is queued on the helper with the same flag, and the third argument is 0
			// for a full update and -1 otherwise.
			AsyncHelper.AddAction(SyncUpdate, fullUpdate, (fullUpdate ? 0 : -1));
		}

		public Boolean IsReadOnly
		{
			get { return _isReadOnly; }
			set
			{
				if (_isReadOnly != value)
				{
					_isReadOnly = value;
					NotifyPropertyChanged();
				}
			}
		}
		#endregion

		#region IDisposable
		public virtual void Dispose()
		{
			IController controller;
			// Keeping a local copy lets Controller be cleared before unsubscribing, and a second
			// Dispose call finds null and does nothing.
			controller = Controller;
			if (controller != null)
			{
				Controller = null;
				controller.IOLinesChanged -= Controller_IOLinesChanged;
			}
		}
		#endregion
	}
}
