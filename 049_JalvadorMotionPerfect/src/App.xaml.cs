using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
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
			RegisterTools();
		}

		/// <summary>
		/// The program's own tool windows (the plug-ins register theirs when they initialise), the
		/// watch window's variable factories, the terminal's desktop handler and the project
		/// encryption tasks: installed as the application of a controller is built, before its
		/// plug-ins load and its main window opens.
		/// </summary>
		private void RegisterTools()
		{
			IFactoryBase[] tools =
			{
				AnalogueIOControl.Factory, AxisParametersControl.Factory, BreakpointsControl.Factory,
				DigitalIOControl.Factory,
				Channel9LogWindow.Factory, ChannelSnifferWindow.Factory, CommunicationsWatchControl.Factory,
				CompileCheckControl.Factory, ControllerDirectoryControl.Factory, ControllerMessagesLogWindow.Factory,
				ControllerProcessesControl.Factory, ControllerTimeControl.Factory, ControllerTreeControl.Factory,
				DeviceParametersTestControl.Factory, Tools.RemoteDevices.DeviceComponentControl.Factory,
				Editor.FindReplaceWindow.Factory, FindInProjectControl.Factory, FindInProjectResultsControl.Factory,
				Tools.GlobalData.GlobalDataTypesEditorControl.Factory, Tools.GlobalData.GlobalVariablesEditorControl.Factory,
				GoToLineWindow.Factory, IntelligentDrivesControl.Factory, OutputWindow.Factory, PRMBLKTestControl.Factory,
				ProcessVariableDbgControl.Factory, ProjectTreeControl.Factory, ReleaseNotesControl.Factory,
				RemoteDeviceControl.Factory, RemoteDeviceTreeControl.Factory, RobotTreeControl.Factory, TempFileViewerControl.Factory,
				TerminalControl.Factory, TicksDisplayControl.Factory, ToolBoxControl.Factory,
				Tools.UnifiedAPIAccessConfiguration.UnifiedAPIAccessConfigurationControl.Factory,
				WatchVariablesControl.Factory, WhatsNewToolControl.Factory,
				NativeProjectItemFactory.Instance, new MinoLinCodeGeneratorFactory(),
				ControllerFunctionalities.Instance, TemplatesFunctionalities.Instance, PackagesFunctionalities.Instance,
			};
			foreach (IFactoryBase tool in tools)
			{
				tool.Register();
			}
			// The update components that the updates window (Help > Check for Updates) checks.
			Updates.SoftwareUpdateAction.Register();
			Updates.PackageUpdateAction.Register();
			Updates.ProjectTemplatesUpdateAction.Register();
			WatchVariablesControl.InstallNativeFactories();
			TerminalControl.Install(this);
			new NativeProjectEncryptorTasks().Install(this);
			MCConfigEditorPage_IPConfig.Install(this);
			MCConfigEditorPage_Keywords.Install(this);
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
		/// The tool factories that ToolFactoryBase installs, found by any tool name they support: a
		/// factory with a parameter (a terminal or sniffer per channel, a viewer per item) answers
		/// for every name its CreateRefName builds, not only for the one it is installed under.
		/// </summary>
		public static IFactoryRegistry<IToolFactory> ToolFactoryRegistry { get; } = new FactoryRegistryBase<IToolFactory>();

		/// <summary>
		/// The project tree's item styles, by project item descriptor (what TreeViewItemStyleFactory installs).
		/// </summary>
		public static ComponentRegistry<Jalvador.SharedLibrary.Interfaces.IItemStyleFactory> TreeViewItemStyleRegistry { get; } =
			new ComponentRegistry<Jalvador.SharedLibrary.Interfaces.IItemStyleFactory>(AppTarget.TreeViewItemStyle);

		/// <summary>
		/// The plug-ins' item encryptors (what they install under AppTarget.ProjectItemProtection), which
		/// protect the items of their input type when a project is encrypted.
		/// </summary>
		public static ProjectEncrytionRegistry ProjectItemEncryptors { get; } = new ProjectEncrytionRegistry();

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
			// another tool factory under the same name gives way to this one
			if (destinationPath == AppTarget.ToolFactory && FindInstalledComponent(destinationPath, key) != component)
			{
				UninstallComponent(destinationPath, key);
			}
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
			// a tool factory is found by the main window through ToolFactoryRegistry, and its
			// functionalities (menus, tool bar buttons, settings) are applied by the functionalities
			// manager with the startup profile
			IToolFactory toolFactory = component as IToolFactory;
			if (destinationPath == AppTarget.ToolFactory && toolFactory != null)
			{
				ToolFactoryRegistry.RegisterFactory(toolFactory);
				AddFunctionalities(toolFactory.Functionalities);
			}
			// the project item types (the program's own and the plug-ins') are found through RegistryProjectItemDescriptors
			IProjectItemDescriptor descriptor = component as IProjectItemDescriptor;
			if (destinationPath == AppTarget.ProjectItemDescriptions && descriptor != null)
			{
				RegistryProjectItemDescriptors.Add(descriptor);
				// so are the item type's switchable capabilities (the profile applies them, and the type's listeners follow)
				IFunctionalityProvider functionalityProvider = descriptor as IFunctionalityProvider;
				if (functionalityProvider != null)
					AddFunctionalities(functionalityProvider.Functionalities);
			}
			// the watch windows construct and recognise their variables through these
			IWatchVariableFactory watchFactory = component as IWatchVariableFactory;
			if (destinationPath == AppTarget.WatchToolFactory && watchFactory != null)
			{
				WatchVariablesControl.FactoryRegisty.RegisterFactory(watchFactory);
			}
			// the editors of the item types (the program's own and the plug-ins') are found through HibernationManagerRegistry
			IHibernationManager hibernator = component as IHibernationManager;
			if (destinationPath == AppTarget.ProjectItemHibernation && hibernator != null)
			{
				HibernationManagerRegistry.Register(key, hibernator);
			}
			IProjectItemEncryptor encryptor = component as IProjectItemEncryptor;
			if (destinationPath == AppTarget.ProjectItemProtection && encryptor != null)
			{
				ProjectItemEncryptors[key] = encryptor;
			}
			// the encryption tasks (the program's own and the plug-ins') are offered by the Project
			// encryption dialog and found by the project-key commands through ProjectEncryptorTaskRegistry
			IEncryptionTask encryptionTask = component as IEncryptionTask;
			if (destinationPath == AppTarget.EncryptionTask && encryptionTask != null)
			{
				Singleton<ProjectEncryptorTaskRegistry>.Instance[key] = encryptionTask;
			}
			// the application components (controller, templates, packages, the plug-ins' own) bring
			// their menus and tool bar buttons through their functionalities
			IFunctionalityProvider generalFunctionality = component as IFunctionalityProvider;
			if (destinationPath == AppTarget.MotionPerfectGeneralFunctionality && generalFunctionality != null)
			{
				AddFunctionalities(generalFunctionality.Functionalities);
			}
			// the drive descriptors of the plug-ins are found by the modules' slaves through
			// IntelligentDeviceExtensionRegistry; their functionalities are the profile's too
			IIntelligentDeviceExtensionDescriptor deviceDescriptor = component as IIntelligentDeviceExtensionDescriptor;
			if (destinationPath == AppTarget.IntelligentDevice && deviceDescriptor != null)
			{
				IntelligentDeviceExtensionRegistry.Register(deviceDescriptor);
				AddFunctionalities(deviceDescriptor.Functionalities);
			}
		}

		private void AddFunctionalities(IEnumerable<IFunctionality> functionalities)
		{
			foreach (IFunctionality functionality in functionalities)
			{
				if (!FunctionalitiesManager.Functionalities.Contains(functionality))
					FunctionalitiesManager.AddFunctionality(functionality);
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
				if (destinationPath == AppTarget.ToolFactory && component is IToolFactory)
				{
					ToolFactoryRegistry.UnregisterFactory((IToolFactory)component);
				}
				if (destinationPath == AppTarget.WatchToolFactory && component is IWatchVariableFactory)
				{
					WatchVariablesControl.FactoryRegisty.UnregisterFactory((IWatchVariableFactory)component);
				}
				if (destinationPath == AppTarget.ProjectItemDescriptions && component is IProjectItemDescriptor)
				{
					RegistryProjectItemDescriptors.Remove((IProjectItemDescriptor)component);
				}
				if (destinationPath == AppTarget.ProjectItemHibernation && component is IHibernationManager)
				{
					HibernationManagerRegistry.Remove(key);
				}
				if (destinationPath == AppTarget.ProjectItemProtection)
				{
					ProjectItemEncryptors.Remove(key);
				}
				if (destinationPath == AppTarget.EncryptionTask && component is IEncryptionTask)
				{
					Singleton<ProjectEncryptorTaskRegistry>.Instance.Remove(key);
				}
				if (destinationPath == AppTarget.IntelligentDevice && component is IIntelligentDeviceExtensionDescriptor)
				{
					IntelligentDeviceExtensionRegistry.Unregister((IIntelligentDeviceExtensionDescriptor)component);
				}
			}
		}

		public object FindInstalledComponent(string destination, object key)
		{
			Dictionary<object, object> components;
			object component;
			if (_components.TryGetValue(destination ?? string.Empty, out components))
			{
				// no key: any component installed there (the IEC plug-in asks so whether a ladder editor is installed)
				if (key == null)
				{
					return components.Values.FirstOrDefault();
				}
				if (components.TryGetValue(key, out component))
				{
					return component;
				}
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
