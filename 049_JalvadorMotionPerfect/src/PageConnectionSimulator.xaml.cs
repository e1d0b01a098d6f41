using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Jalvador.MotionPerfect.Simulator;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// The UI for defining the settings used to establish a connection to a simulator.
	/// </summary>
	public partial class PageConnectionSimulator : ContentControl, IPageConnectionSettings, System.ComponentModel.INotifyPropertyChanged
	{
		private ConnectionSettingsSimulator _settings = null;
		private SimulatorManager _sm = null;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
 

		/// <summary>
		/// Initializes an instance of the page.
		/// </summary>
		public PageConnectionSimulator() 
		{
			InitializeComponent();
			Settings = new ConnectionSettingsSimulator();
		}

		/// <summary>
		/// Retrieves the connection settings.
		/// </summary>
		/// <param name="settings">the connection settings or null if no settings are available or the user input does not comply with proper value using the expected range</param>
		/// <returns>true if the user input complies with the proper settings, false otherwise</returns>
		public bool TryGetSettings(out Dictionary<string, string> settings)
		{
			settings = null;

			try
			{
				if (Settings == null)
					return false;

				settings = Settings.ToDictionary();
			}
			catch (ApplicationException)
			{
				settings = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sets the connection settings.
		/// </summary>
		/// <param name="settings">the connection settings</param>
		/// <returns>True if the settings are succesfully set, else false.</returns>
		/// <remarks>If the settings cannot be set for any reason, settings are discarded and undefined by this function.</remarks>
		public bool TrySetSettings(Dictionary<string, string> settings)
		{
			// Cleared first so that any failure below leaves the page undefined, as the remarks
			// promise.
			Settings = null;

			try
			{
				Settings = ConnectionSettingsSimulator.CreateFrom(settings);

				// A null result is turned into a failure by throwing into the catch below, so the
				// method returns false.
				if (Settings == null)
					throw new ApplicationException(StringTable.StrNoSettings);
				else
					return true;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				// Raised in finally because the setter only notifies on a change, and null to null
				// (a failure with no prior settings) would raise nothing.
				NotifyPropertyChanged("IsDefined");
			}
		}

		/// <summary>
		/// Indicates whether the connection settings are set or not.
		/// </summary>
		public Boolean IsDefined
		{
			get 
			{
				// Both settings and an installed simulator are required. Reading SimulatorManager
				// creates the manager on first use.
				return (Settings != null) && SimulatorManager.HasSimulatorInstalled;
			}
		}

		/// <summary>
		/// Tells whether the settings must define a comms port or allow it to be an empty value.
		/// </summary>
		public bool DefinesCommsPort
		{
			get { return true; }
		}

		/// <summary>
		/// Gets or sets the user description
		/// </summary>
		public string UserDescription
		{
			get
			{
				if (Settings == null)
					return string.Empty;
				
				return Settings.UserDescription;
			}

			set
			{
				// Ignored while no settings exist; the getter then returns an empty string, so an
				// empty value is never stored either.
				if (UserDescription != value && Settings != null)
				{
					Settings.UserDescription = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Simulator manager instance
		/// </summary>
		public Jalvador.MotionPerfect.Simulator.SimulatorManager SimulatorManager
		{
			get
			{
				if (_sm == null)
					_sm = new Jalvador.MotionPerfect.Simulator.SimulatorManager();

				return _sm;
			}
		}

		/// <summary>
		/// Current simulator settings
		/// </summary>
		public ConnectionSettingsSimulator Settings
		{
			get
			{
				return _settings;
			}
			set
			{
				if (_settings != value)
				{
					_settings = value;
					// IsDefined and UserDescription are both derived from Settings, so they are
					// raised with it.
					NotifyPropertyChanged();
					NotifyPropertyChanged("IsDefined");
					NotifyPropertyChanged("UserDescription");
				}
			}
		}

		/// <summary>
		/// Click event handler to launch the simulators manager
		/// </summary>
		private void OnHyperlinkSimulatorsClick(object sender, RoutedEventArgs e)
		{
			SimulatorManagerWindow window = new SimulatorManagerWindow();

			// In the solution domain, or with no main window, the dialog is shown modally with its
			// owner found from this control. The reposition handler is removed in finally so it
			// stays attached only for this one showing.
			if (Solution.IsSolutionDomain || MainWindow.Instance == null)
			{
				window.Owner = Window.GetWindow(this);

				window.Loaded += UIExtensions.OnOneTimeWndLoadedRepositionOnScreen;
				
				try
				{
					window.ShowDialog();
				}
				finally
				{
					window.Loaded -= UIExtensions.OnOneTimeWndLoadedRepositionOnScreen;
				}
			}
			else
			{
				MainWindow.Instance.ShowChildDialog(this, window, false, WindowLocation.DontCare);
			}
		}

		/// <summary>
		/// Click event handler to launch the settings window for the simulator
		/// </summary>
		private void OnHyperlinkSettingsClick(object sender, RoutedEventArgs e)
		{
			SimulatorProperties.RunPopup((ConnectionSettingsSimulator s) =>
			{
				if (Settings == null)
					Settings = new ConnectionSettingsSimulator();

				// The popup result is copied into the existing object. The Settings setter, with
				// its notifications, runs only when no object existed before.
				Settings.CopyFrom(s);
			}, null, Settings, SimulatorManager.InstalledSimulators.ToArray(), SimulatorManager, this, true);
		}
	}
}
