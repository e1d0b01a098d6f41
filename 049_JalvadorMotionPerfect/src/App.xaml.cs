using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Scripting.Models;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// The application of one controller's AppDomain: SolutionItem.Init creates it on the item's
	/// UI thread (and pumps that thread's dispatcher itself). It is the IApplication that plug-ins
	/// and tools reach through MPSingletons.App: the item's controller and main window, the
	/// functionalities, the application-level components, the cross-domain settings.
	/// </summary>
	public partial class App : Application, IApplication
	{
		/// <summary>
		/// Installed components, by destination path and key.
		/// </summary>
		private readonly Dictionary<string, Dictionary<object, object>> _components = new Dictionary<string, Dictionary<object, object>>();
		private FunctionalitiesManager _functionalitiesManager;

		public App()
		{
			// The item's thread ends when its SolutionItem shuts the dispatcher down, not when a
			// window closes.
			ShutdownMode = ShutdownMode.OnExplicitShutdown;
			MPSingletons.App = this;
		}

		/// <summary>
		/// The application of the calling AppDomain.
		/// </summary>
		public static new App Current
		{
			get { return Application.Current as App; }
		}

		/// <summary>
		/// The components of one destination of the calling AppDomain's application, found by key.
		/// </summary>
		public class ComponentRegistry<T> where T : class
		{
			private readonly string _destination;

			internal ComponentRegistry(string destination)
			{
				_destination = destination;
			}

			public T Find(object key)
			{
				App app = Current;
				return (app == null || key == null) ? null : app.FindInstalledComponent(_destination, key) as T;
			}

			public bool HasFactory(string key)
			{
				return Find(key) != null;
			}

			public T GetFactory(string key)
			{
				return Find(key);
			}
		}

		/// <summary>
		/// The tool factories, by tool name (what ToolFactoryBase installs).
		/// </summary>
		public static ComponentRegistry<IToolFactory> ToolFactoryRegistry { get; } = new ComponentRegistry<IToolFactory>(AppTarget.ToolFactory);

		/// <summary>
		/// The project tree's item styles, by project item descriptor (what TreeViewItemStyleFactory installs).
		/// </summary>
		public static ComponentRegistry<Jalvador.SharedLibrary.Interfaces.IItemStyleFactory> TreeViewItemStyleRegistry { get; } =
			new ComponentRegistry<Jalvador.SharedLibrary.Interfaces.IItemStyleFactory>(AppTarget.TreeViewItemStyle);

		#region IApplication
		public IController Controller
		{
			get { return SolutionItem.Instance != null ? SolutionItem.Instance.Controller : null; }
		}

		IMainWindow IApplication.MainWindow
		{
			get { return Jalvador.MotionPerfect.MainWindow.Instance; }
		}

		public bool IsSessionEnding
		{
			get { return Solution.Instance != null && Solution.Instance.IsSessionEnding; }
		}

		public IDiagnosticEventsLogger DiagnosticEventsLogger
		{
			get { return Jalvador.MotionPerfect.DiagnosticEventsLogger.Instance; }
		}

		public void PropagateSettingsChangesCrossDomains<T>() where T : ApplicationSettingsBase
		{
			Solution.PropagateSettingsChangesCrossDomains<T>();
		}

		public void RequestRestart(params string[] commandLineParameters)
		{
			Solution.Instance.RequestRestart(commandLineParameters);
		}

		public void AddResources(ResourceDictionary resourceDictionary)
		{
			Resources.MergedDictionaries.Add(resourceDictionary);
		}

		public void RemoveResources(ResourceDictionary resourceDictionary)
		{
			Resources.MergedDictionaries.Remove(resourceDictionary);
		}

		/// <summary>
		/// The functionalities (tools) and their profiles, from the user's configuration file.
		/// </summary>
		public FunctionalitiesManager FunctionalitiesManager
		{
			get
			{
				if (_functionalitiesManager == null)
				{
					_functionalitiesManager = new FunctionalitiesManager(FunctionalitiesManager.DefaultConfigurationPathName, null);
				}
				return _functionalitiesManager;
			}
		}

		/// <summary>
		/// The context of the script being run (-script), null otherwise.
		/// </summary>
		public Context ScriptingContext { get; set; }

		public IRemoteDeviceManager RemoteDeviceManager
		{
			get { return SolutionItem.Instance != null ? SolutionItem.Instance.RemoteDeviceManager : null; }
		}
		#endregion

		#region IComponentHost
		public void InstallComponent(string destinationPath, object key, object component)
		{
			Dictionary<object, object> components;
			if (!_components.TryGetValue(destinationPath ?? string.Empty, out components))
			{
				components = new Dictionary<object, object>();
				_components[destinationPath ?? string.Empty] = components;
			}
			components[key] = component;
			ResourceDictionary resources = component as ResourceDictionary;
			if (resources != null)
			{
				AddResources(resources);
			}
			// the program generators (one per language) are looked up through CodeGenerationRegistry
			IProgramGeneratorFactory generator = component as IProgramGeneratorFactory;
			if (destinationPath == AppTarget.CodeGeneration && generator != null)
			{
				CodeGenerationRegistry.Register(key.ToString(), generator);
			}
		}

		public void UninstallComponent(string destinationPath, object key)
		{
			Dictionary<object, object> components;
			object component;
			if (_components.TryGetValue(destinationPath ?? string.Empty, out components) && components.TryGetValue(key, out component))
			{
				components.Remove(key);
				ResourceDictionary resources = component as ResourceDictionary;
				if (resources != null)
				{
					RemoveResources(resources);
				}
				if (destinationPath == AppTarget.CodeGeneration && component is IProgramGeneratorFactory)
				{
					CodeGenerationRegistry.Unregister(key.ToString());
				}
			}
		}

		public object FindInstalledComponent(string destination, object key)
		{
			Dictionary<object, object> components;
			object component;
			if (_components.TryGetValue(destination ?? string.Empty, out components) && components.TryGetValue(key, out component))
			{
				return component;
			}
			return null;
		}

		/// <summary>
		/// A snapshot of every component installed under a destination, so the caller may install or
		/// uninstall components while going through them.
		/// </summary>
		internal List<object> FindInstalledComponents(string destination)
		{
			Dictionary<object, object> components;
			return _components.TryGetValue(destination ?? string.Empty, out components) ? new List<object>(components.Values) : new List<object>();
		}
		#endregion

		/// <summary>
		/// Stores the skin (Properties.Settings) and hands it to the skin service.
		/// </summary>
		public void SetSkin(string skinName)
		{
			MotionPerfect.Properties.Settings.Default.SkinId = skinName;
			MotionPerfect.Properties.Settings.Default.Save();
			MotionPerfect.Properties.Settings.Default.PropagateSkinSetting();
			Solution.PropagateSettingsChangesCrossDomains<Properties.Settings>();
		}

		/// <summary>
		/// Releases what the application holds when its solution item is disposed.
		/// </summary>
		public void CleanUp()
		{
			_components.Clear();
			Resources.MergedDictionaries.Clear();
			if (MPSingletons.App == this)
			{
				MPSingletons.App = null;
			}
		}
	}
}
