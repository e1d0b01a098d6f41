/*
 * Keeps named WPF toolbars for one container key and tells a position service whenever any of them
 * moves. Each registered toolbar is wrapped in a ToolBarData that listens to the toolbar's Band
 * and BandIndex properties. When either changes, it asks the service to store positions for the
 * whole container. Unregistering detaches those listeners.
 */
using System;
using System.Collections.Generic;
// Because System.Windows.Controls.ToolBar is also defined elsewhere we need to disambiguate
using ToolBar = System.Windows.Controls.ToolBar;

namespace Jalvador.SharedLibrary
{
	public class ToolBarContainerBase : IToolBarContainer
	{
		public ToolBarContainerBase(string key)
		{
			_key = key;
		}

		public void RegisterToolbar(string name, ToolBar toolbar, IToolBarPositionService toolBarManager)
		{
			// Registering a name that already exists replaces its entry.
			_toolBars[name] = new ToolBarData(toolbar, this, toolBarManager);
		}

		public void UnregisterToolbar(string name)
		{
			// An unknown name is ignored: the KeyNotFoundException is swallowed, and Remove then
			// does nothing.
			try
			{
				_toolBars[name].Dispose();
			}
			catch (KeyNotFoundException)
			{
			}
			_toolBars.Remove(name);
		}

		public string Key => _key;
		public IEnumerable<string> ToolBarNames => _toolBars.Keys;

		public ToolBar this[string toolBarName]
		{
			get
			{
				// Throws KeyNotFoundException for a name that was never registered.
				return _toolBars[toolBarName].Toolbar;
			}
		}

		private string _key;
		private Dictionary<string, ToolBarData> _toolBars = new Dictionary<string, ToolBarData>();

		private class ToolBarData : IDisposable
		{
			public ToolBarData(ToolBar toolbar, ToolBarContainerBase container, IToolBarPositionService toolBarManager)
			{
				Toolbar = toolbar;
				Container = container;
				ToolBarManager = toolBarManager;
				BandListener = new PropertyChangeNotifier(toolbar, nameof(ToolBar.Band));
				BandListener.ValueChanged += OnPropertyChanged;
				BandIndexListener = new PropertyChangeNotifier(toolbar, nameof(ToolBar.BandIndex));
				BandIndexListener.ValueChanged += OnPropertyChanged;
			}

			private void OnPropertyChanged(object sender, EventArgs e)
			{
				// Passes the container rather than the single toolbar, so the service stores the
				// positions of all toolbars under this key.
				ToolBarManager.StoreToolBarPosition(Container);
			}

			public ToolBar Toolbar { get; private set; }

			public void Dispose()
			{
				// The null checks make a second Dispose call do nothing.
				if (BandListener != null)
				{
					BandListener.ValueChanged -= OnPropertyChanged;
					BandListener = null;
				}
				if (BandIndexListener != null)
				{
					BandIndexListener.ValueChanged -= OnPropertyChanged;
					BandIndexListener = null;
				}
			}

			private PropertyChangeNotifier BandListener;
			private PropertyChangeNotifier BandIndexListener;

			private IToolBarPositionService ToolBarManager;
			private ToolBarContainerBase Container;
		}

	}
}
