/*
 * Describes the HMI designer plug-in to the host and builds the objects the host registers.
 * HMIDesignerPlugInInfo hands over resources, settings editors and dependent assembly versions,
 * and reaches the plug-in object only through a lambda over HMIDesignerPlugInAccessor.Instance.
 * The accessor's static state holds one factory and one plug-in object. HMIRootFactory backs two
 * item types, designs and libraries, and installs host components when it is registered. Creating
 * either item type runs CheckFirmwareCompatibility against a connected controller and throws on a
 * mismatch. Both types share one import check that rejects page or image name clashes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace Jalvador.PlugIns.HMIDesigner
{
	/// <summary>
	/// Metadata object the host reads for this plug-in; it holds no instance state of its own, and
	/// its dependency list lives in a static cache.
	/// </summary>
	internal class HMIDesignerPlugInInfo : Jalvador.SharedLibrary.PlugInInfoBase
	{
		#region Private Data

		/// <summary>
		/// Static cache shared by every instance; it stays null until DependantAssemblies is first
		/// read, then keeps one or two entries.
		/// </summary>
		private static Jalvador.SharedLibrary.AssemblyInfo[] s_dependantAssemblies;

		#endregion

		#region Constructors

		/// <summary>
		/// The plug-in object is passed as a lambda, so HMIDesignerPlugInAccessor and its static
		/// constructor are not touched until whoever holds the lambda invokes it.
		/// </summary>
		public HMIDesignerPlugInInfo()
			: base(Properties.Localizable.ResourceManager, 
				"FriendlyName", "DescriptionID",
				() => HMIDesignerPlugInAccessor.Instance,
				typeof(PageSettingsEditor), 
				typeof(PageSettingsEditor_FontAndColours),
				Properties.Settings.Default
				)
		{
		}

		#endregion

		#region Private

		/// <summary>
		/// Builds the cache once. The runtime entry comes from the file version info of ECD.DLL in
		/// this assembly's folder, with its linker timestamp. A designer entry is added only when
		/// ClientUpdates.Find returns a match, whose _exe is loaded with Assembly.LoadFile, so the
		/// result is either {designer, runtime} or {runtime}.
		/// </summary>
		private static void UpdateDependantAssemblies()
		{
			if (s_dependantAssemblies == null)
			{
				var runtimeLocation= System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(HMIDesignerPlugInInfo).Assembly.Location), "ECD.DLL");
				var ecd32info = System.Diagnostics.FileVersionInfo.GetVersionInfo(runtimeLocation);
				var hmiruntime = new Jalvador.SharedLibrary.AssemblyInfo(ecd32info.ProductName, ecd32info.FileVersion, Jalvador.SharedLibrary.AssemblyInfo.RetrieveLinkerTimestamp(runtimeLocation), true);
				Jalvador.SharedLibrary.AssemblyInfo clientDesigner = null;
				var hmiDesigner = ClientUpdates.Find(2, null /* any version, use latest whatever it is */, false /* don't create local folders */);

				if (hmiDesigner != null)
				{
					clientDesigner = new Jalvador.SharedLibrary.AssemblyInfo(System.Reflection.Assembly.LoadFile(hmiDesigner._exe), true);
				}

				if (clientDesigner != null)
				{
					s_dependantAssemblies = new Jalvador.SharedLibrary.AssemblyInfo[]{ clientDesigner, hmiruntime };
				}
				else
				{
					s_dependantAssemblies = new Jalvador.SharedLibrary.AssemblyInfo[]{ hmiruntime };
				}
			}
		}

		#endregion

		#region Overrides

		public override IEnumerable<Block> Acknowledgements
		{
			get
			{
				return GetAcknowledgementsFromResources(HMIResourceDictionary.Instance);
			}
		}

		/// <summary>
		/// Every read calls UpdateDependantAssemblies, but only the first does any file work; later
		/// reads return the same cached array.
		/// </summary>
		public override IEnumerable<Jalvador.SharedLibrary.AssemblyInfo> DependantAssemblies
		{
			get
			{
				UpdateDependantAssemblies();
				return s_dependantAssemblies;
			}
		}

		#endregion
	}

	/// <summary>
	/// Owns the plug-in's process-wide singletons and the firmware version rules used when items
	/// are created.
	/// </summary>
	internal static class HMIDesignerPlugInAccessor
	{
		#region Private Data

		// singleton objects
		private static HMIRootFactory _factory = new HMIRootFactory();
		private static SharedLibrary.PlugInBase _plugin = new HMIPlugIn();

		/// <summary>
		/// Minimum controller firmware versions, compared as doubles; library items must also meet
		/// the higher second value.
		/// </summary>
		const double _minFWVersion = 2.0199;
		const double _minFWVersionHMILib = 2.0288;

		#endregion

		#region Accessors

		internal static HMIRootFactory RootItemFactory { get { return _factory; } }
		public static SharedLibrary.PlugInBase Instance { get { return _plugin; } }

		#endregion

		#region Initialization

		/// <summary>
		/// Applies the current SelectionThemeColor to the editor once and then reapplies it
		/// whenever that setting changes. The handler ignores events from other settings objects
		/// and changes to other properties.
		/// </summary>
		static HMIDesignerPlugInAccessor()
		{
			ClientUpdates.Find(2, null, false);
			HMIComponents.Editor.UIElements.ChangeColorSchemeTo(Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.SelectionThemeColor);
			Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.PropertyChanged += delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				if (sender != Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default)
					return;
				if (e.PropertyName == nameof(Jalvador.PlugIns.HMIDesigner.Properties.Settings.SelectionThemeColor))
				{
					HMIComponents.Editor.UIElements.ChangeColorSchemeTo(Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.SelectionThemeColor);
				}
			};
		}

		#endregion

		#region Project Item Definition

		/// <summary>
		/// Item factory for the plug-in's two top-level item types; the base class receives the
		/// design and library descriptors in that order.
		/// </summary>
		internal class HMIRootFactory : SharedLibrary.ItemFactoryBase
		{
			DesignEncryptor _designEncryptor;
			DesignEncryptor _libraryEncryptor;

			/// <summary>
			/// Each descriptor gets its own DesignEncryptor with its own icon key, and both are
			/// installed as protection components in OnRegister.
			/// </summary>
			public HMIRootFactory()
				:base(_designItemDescriptor, _libraryItemDescriptor)
			{
				_designEncryptor = new DesignEncryptor(_designItemDescriptor, RootItem.EncryptedDeviceIconKey);
				_libraryEncryptor = new DesignEncryptor(_libraryItemDescriptor, RootItem.EncryptedLibraryIconKey);
			}

			/// <summary>
			/// The base registration runs first, and then hibernation for "HMIPage", the
			/// main-window hook, both encryptors and the help file with the "tpl" extension are
			/// installed.
			/// </summary>
			protected override void OnRegister()
			{
				base.OnRegister();

				var app = SharedLibrary.MPSingletons.App;
				app.InstallComponent("App.ProjectItemHibernation", "HMIPage", BaseLib.Singleton<PageEditor.HibernationManager>.Instance);
				app.InstallComponent("App.MainWindowOpen", "HMI", (SharedLibrary.MainWindowOpenDelegate)OnMainWindowOpened);
				app.InstallComponent("App.ProjectItemProtection", _designEncryptor, _designEncryptor);
				app.InstallComponent("App.ProjectItemProtection", _libraryEncryptor, _libraryEncryptor);
				SharedLibrary.HelpRegistry.Instance.RegisterHelpFile("HMI", 0, SharedLibrary.Help.DisplayHelp.LocateHelpFile(typeof(HMIDesignerPlugInInfo), "HMIHelp.chm"), new string[]{ "tpl" });
			}

			/// <summary>
			/// Removes the main-window hook, page hibernation and help registration before the base
			/// unregisters, then saves the settings last.
			/// </summary>
			protected override void OnUnregister()
			{
				var app = SharedLibrary.MPSingletons.App;
				app.UninstallComponent("App.MainWindowOpen", "HMI");
				app.UninstallComponent("App.ProjectItemHibernation", "HMIPage");
				SharedLibrary.HelpRegistry.Instance.UnregisterHelpFile("HMI");				
				base.OnUnregister();

				Properties.Settings.Default.Save();
			}

			/// <summary>
			/// When a window opens, the Program menu is added only if CanCompile is enabled. The
			/// edit, tools and help menus, the toolbar button and the controller subscription are
			/// added if CanCompile or any other capability is enabled. On close, the window's
			/// controller is always unsubscribed, whether or not anything was installed.
			/// </summary>
			void OnMainWindowOpened(SharedLibrary.IMainWindow mw, bool open)
			{
				if (open)
				{
					bool enabled = _designItemDescriptor.IsCapabilityEnabled(SharedLibrary.ProjectItemTypeCapabilities.CanCompile);
					if (enabled)
					{
						mw.InstallComponent("MainWindow.Menu.Controller", "HMI", (SharedLibrary.FetchUIObjectDelegate)HMIResourceDictionary.GetMenuItem_Program);
					}
					if (enabled || _designItemDescriptor.IsAnyCapabilityEnabled())
					{
						mw.InstallComponent("MainWindow.Menu.Edit", "HMI", (SharedLibrary.FetchUIObjectDelegate)HMIResourceDictionary.GetMenuItem_Edit);
						mw.InstallComponent("MainWindow.Menu.Tools", "HMI", (SharedLibrary.FetchUIObjectDelegate)HMIResourceDictionary.GetMenuItem_Tools);
						mw.InstallComponent("MainWindow.Menu.Tools", "HMI", (SharedLibrary.FetchUIObjectDelegate)HMIResourceDictionary.GetMenuItem_Tools1);
						mw.InstallComponent("MainWindow.Help.Help", "HMI", (SharedLibrary.FetchUIObjectDelegate)HMIResourceDictionary.GetMenuItem_Help);
						mw.InstallComponent("MainWindow.ToolBar", "HMI", (SharedLibrary.FetchUIObjectDelegate)HMIResourceDictionary.GetLaunchWin32HMIClient_Button);
						RootItem.SubscribeToController(mw.Controller);
					}
				}
				else
				{
					RootItem.UnSubscribeFromController(mw.Controller);
				}
			}

			/// <summary>
			/// Static descriptors, initialized before the first HMIRootFactory is constructed,
			/// since the base constructor call needs them.
			/// </summary>
			internal static DesignItemDescriptor _designItemDescriptor = new DesignItemDescriptor();
			/// <summary>
			/// Designs and libraries each get their own page sub-item descriptor with identical
			/// arguments, returned by their SubItemDescriptors.
			/// </summary>
			internal static PageItemDescriptor _pageInDesignSubItemDescriptor = new PageItemDescriptor(RootItem.PageIconKey, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrHMIPage, true,
				RootItem.CreatePageSubItem, null, null);
			internal static PageItemDescriptor _pageInLibrarySubItemDescriptor = new PageItemDescriptor(RootItem.PageIconKey, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrHMIPage, true,
				RootItem.CreatePageSubItem, null, null);
			internal static LibraryItemDescriptor _libraryItemDescriptor = new LibraryItemDescriptor();

			#region internal class DesignItemDescriptor : SharedLibrary.FixedSuffixItemDescriptor

			/// <summary>
			/// Descriptor for design items: compiled, downloaded and allowed to have child pages,
			/// tagged "HMI".
			/// </summary>
			internal class DesignItemDescriptor : SharedLibrary.FixedSuffixItemDescriptor
			{
				/// <summary>
				/// Declares that design items depend on the global data manager's item type.
				/// </summary>
				internal static SharedLibrary.IItemDescriptorBase[] _dependecyDescriptors = new SharedLibrary.IItemDescriptorBase[]{ SharedLibrary.GlobalDataManager.Descriptor };
				public const string ItemNamePattern = "HMIDESIGN";
				public override IEnumerable<string> Tags
				{
					get { return new string[]{ "HMI" }; }
				}

				public DesignItemDescriptor()
					: base(DesignItem.DesignFileExtension, RootItem.DeviceIconKey,
					Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrHMIDesign,
					true, "HMI",
					Jalvador.CommunicationsLibrary.ProgramType_t.PART_HMI_PACKAGE,
					Jalvador.CommunicationsLibrary.ProgramStorage_t.MIN_PROGRAM_STORAGE, 
					SharedLibrary.ProjectItemTypeCapabilities.CanBePasted|SharedLibrary.ProjectItemTypeCapabilities.CanCompile|SharedLibrary.ProjectItemTypeCapabilities.UserCanRename|SharedLibrary.ProjectItemTypeCapabilities.CanDownload|SharedLibrary.ProjectItemTypeCapabilities.CanBeSaved|SharedLibrary.ProjectItemTypeCapabilities.UserCanDelete|SharedLibrary.ProjectItemTypeCapabilities.UserCanCreate|SharedLibrary.ProjectItemTypeCapabilities.UseFunctionalityConfiguration|SharedLibrary.ProjectItemTypeCapabilities.CanHaveChildren,
					new string[]{DesignItem.DesignFileExtension},
					SharedLibrary.FileTypeDescriptor.UIGroupFromProgramType(Jalvador.CommunicationsLibrary.ProgramType_t.PART_HMI_PACKAGE), null)
				{
				}

				public override IEnumerable<SharedLibrary.IItemDescriptorBase> DependencyTypes
				{
					get { return _dependecyDescriptors; }
				}

				public override IEnumerable<SharedLibrary.IItemDescriptorBase> SubItemDescriptors
				{
					get { yield return _pageInDesignSubItemDescriptor; }
				}

				/// <summary>
				/// Creation runs the descriptor's singleton check against the project, then checks
				/// firmware only when the project's controller (or the global one) is in a state
				/// above Disconnected. An incompatible version throws ApplicationException with the
				/// localized text, and otherwise RootItem.GetOrCreate runs before a non-library
				/// DesignItem is built.
				/// </summary>
				public override SharedLibrary.IProjectItem CreateProjectItem(SharedLibrary.IProject project, string name, Jalvador.CommunicationsLibrary.ProgramStorage_t? storage)
				{
					if (project != null)
						SharedLibrary.ItemDescriptor.ThrowOnSingletoneCheck(this, project);

					var c = project.Controller ?? SharedLibrary.MPSingletons.Controller;
					if (c != null && c.ConnectionState > SharedLibrary.ConnectionState.Disconnected)
					{
						var error = CheckFirmwareCompatibility(c, false);
						if (error != null)
						{
							throw new ApplicationException(error);
						}
					}

					var root = RootItem.GetOrCreate(project);
					return new DesignItem(project, name, storage, false);
				}

				/// <summary>
				/// The base does the load, and FixTGMNameInHMI is then run on the loaded item's
				/// file path; the base's disposable is handed back to the caller unchanged.
				/// </summary>
				public override IDisposable LoadProjectItem(SharedLibrary.IProject project, string name, Jalvador.CommunicationsLibrary.ProgramStorage_t? storage, string fileToLoadFrom, out SharedLibrary.IProjectItem projectItem)
				{
					IDisposable loader = base.LoadProjectItem(project, name, storage, fileToLoadFrom, out projectItem);
					DesignItem.FixTGMNameInHMI(projectItem.FileNameAndPath);
					return loader;
				}

				public override bool IsDescriptorOfItem(string name, Jalvador.CommunicationsLibrary.ProgramType_t? type, Jalvador.CommunicationsLibrary.ProgramStorage_t? storage)
				{
					return base.IsDescriptorOfItem(name, type, storage);
				}

				/// <summary>
				/// The CRC is computed with the design file extension; the library descriptor
				/// passes its own extension instead.
				/// </summary>
				public override byte[] GetSerializedItemCRC(string itemName, System.Xml.XmlElement serializedItem, string projectFolder)
				{
					return DesignItem.GetItemCRC(itemName, DesignItem.DesignFileExtension, serializedItem, projectFolder);
				}

				public override void OnProjectSynchronized(SharedLibrary.IProject p)
				{
				}

				/// <summary>
				/// A blank or whitespace name fails with ErrEmptyName. Otherwise the project's
				/// controller (or the global one) decides, and with no controller any name is
				/// accepted and an empty error is returned.
				/// </summary>
				public override bool CanBeItemName(SharedLibrary.IProject project, SharedLibrary.IItemBase item, string name, out string error)
				{
					if (string.IsNullOrWhiteSpace(name))
					{
						error = SharedLibrary.Properties.Localizable.ErrEmptyName;
						return false;
					}
					var c = project.Controller ?? SharedLibrary.MPSingletons.Controller;
					if (c != null)
						return c.CanBeItemName(name, false, out error);
					error = String.Empty;
					return true;
				}

				public override bool CanImport(SharedLibrary.IProject project, string itemFile, out string error)
				{
					return CanImportCheck(project, itemFile, out error);
				}

				/// <summary>
				/// Shared by both descriptors. Collisions come from comparing the file with the
				/// project's RootItem. If pages "A" and "B" clash and no images do, error is the
				/// page message formatted with "A,B" and the result is false. When both kinds
				/// clash, the two messages are joined by CRLF. With no clash the error is null and
				/// the result is true.
				/// </summary>
				public static bool CanImportCheck(SharedLibrary.IProject project, string itemFile, out string error)
				{
					string errors = string.Empty;

					var root = RootItem.GetOrCreate(project);
					if (DesignItem.CheckTGMForPageCollisions(itemFile, root, out var pageCollisions, out var imageCollisions))
					{
						if (pageCollisions != null)
							errors = string.Format(Properties.Localizable.StrErrorPageNameClashX, string.Join(",", pageCollisions));

						// The CRLF separator is added only when a page message already exists, so
						// an image-only clash has no leading blank line.
						if (imageCollisions != null)
							errors += (!string.IsNullOrEmpty(errors) ? "\r\n" : string.Empty) + string.Format(Properties.Localizable.StrErrorImageNameClashX, string.Join(",", imageCollisions));

						error = errors;
						return false;
					}

					error = null;
					return true;
				}

				/// <summary>
				/// Upload triggers no check for this item type.
				/// </summary>
				public override SharedLibrary.CheckOnUpload ActionOnUpload { get { return SharedLibrary.CheckOnUpload.None; } }

				protected override string GetFunctionalityConfigurationGroupName()
				{
					return Jalvador.PlugIns.HMIDesigner.Properties.Localizable.FunctionalityConfigurationGroupName;
				}

			}

			#endregion

			#region class LibraryItemDescriptor : SharedLibrary.FixedSuffixItemDescriptor

			/// <summary>
			/// Descriptor for library items. Its capabilities exclude compile, download and
			/// children, and it is tagged "HMI" and "LIBRARY".
			/// </summary>
			internal class LibraryItemDescriptor : SharedLibrary.FixedSuffixItemDescriptor
			{
				public const string ItemNamePattern = "HMILIBRARY";
				public override IEnumerable<string> Tags
				{
					get { return new string[]{ "HMI", "LIBRARY" }; }
				}

				public LibraryItemDescriptor()
					: base(DesignItem.LibraryFileExtension, RootItem.LibraryIconKey,
					Jalvador.SharedLibrary.Properties.Localizable.StrHMILibrary,
					false, "HMILIB",
					Jalvador.CommunicationsLibrary.ProgramType_t.PART_HMI_LIBRARY,
					Jalvador.CommunicationsLibrary.ProgramStorage_t.MIN_PROGRAM_STORAGE, 
					SharedLibrary.ProjectItemTypeCapabilities.UserCanCreate|SharedLibrary.ProjectItemTypeCapabilities.UserCanRename|SharedLibrary.ProjectItemTypeCapabilities.CanBeSaved|SharedLibrary.ProjectItemTypeCapabilities.UserCanDelete|SharedLibrary.ProjectItemTypeCapabilities.CanBePasted,
					0,
					new string[]{DesignItem.LibraryFileExtension},
					SharedLibrary.FileTypeDescriptor.UIGroupFromProgramType(Jalvador.CommunicationsLibrary.ProgramType_t.PART_HMI_LIBRARY), null)
				{
				}

				public override IEnumerable<SharedLibrary.IItemDescriptorBase> SubItemDescriptors
				{
					get { yield return _pageInLibrarySubItemDescriptor; }
				}

				/// <summary>
				/// Mirrors design creation without the singleton check, and passes librarySupport
				/// true so the higher firmware minimum also applies.
				/// </summary>
				public override SharedLibrary.IProjectItem CreateProjectItem(SharedLibrary.IProject project, string name, Jalvador.CommunicationsLibrary.ProgramStorage_t? storage)
				{
					var c = project.Controller ?? SharedLibrary.MPSingletons.Controller;
					if (c != null && c.ConnectionState > SharedLibrary.ConnectionState.Disconnected)
					{
						var error = CheckFirmwareCompatibility(c, true);
						if (error != null)
						{
							throw new ApplicationException(error);
						}
					}

					var root = RootItem.GetOrCreate(project);
					return new DesignItem(project, name, storage, true);
				}
				public override IDisposable LoadProjectItem(SharedLibrary.IProject project, string name, Jalvador.CommunicationsLibrary.ProgramStorage_t? storage, string fileToLoadFrom, out SharedLibrary.IProjectItem projectItem)
				{
					IDisposable loader = base.LoadProjectItem(project, name, storage, fileToLoadFrom, out projectItem);
					DesignItem.FixTGMNameInHMI(projectItem.FileNameAndPath);
					return loader;
				}

				public override bool IsDescriptorOfItem(string name, Jalvador.CommunicationsLibrary.ProgramType_t? type, Jalvador.CommunicationsLibrary.ProgramStorage_t? storage)
				{
					return base.IsDescriptorOfItem(name, type, storage);
				}

				public override byte[] GetSerializedItemCRC(string itemName, System.Xml.XmlElement serializedItem, string projectFolder)
				{
					return DesignItem.GetItemCRC(itemName, DesignItem.LibraryFileExtension, serializedItem, projectFolder);
				}

				public override void OnProjectSynchronized(SharedLibrary.IProject p)
				{
				}

				public override bool CanBeItemName(SharedLibrary.IProject project, SharedLibrary.IItemBase item, string name, out string error)
				{
					if (string.IsNullOrWhiteSpace(name))
					{
						error = Jalvador.SharedLibrary.Properties.Localizable.ErrEmptyName;
						return false;
					}
					var c = project.Controller ?? SharedLibrary.MPSingletons.Controller;
					if (c != null)
						return c.CanBeItemName(name, false, out error);
					error = String.Empty;
					return true;
				}

				public override bool CanImport(SharedLibrary.IProject project, string itemFile, out string error)
				{
					return  DesignItemDescriptor.CanImportCheck(project, itemFile, out error);
				}


				public override SharedLibrary.CheckOnUpload ActionOnUpload { get { return SharedLibrary.CheckOnUpload.None; } }

				/// <summary>
				/// Libraries supply no functionality list; capability queries are routed to the
				/// design descriptor below.
				/// </summary>
				protected override List<SharedLibrary.IFunctionality> GetFunctionalities()
				{
					return null;
				}

				public override bool IsCapabilityEnabled(SharedLibrary.ProjectItemTypeCapabilities capability)
				{
					// Use functionality configuration from design item descriptor.
					return _designItemDescriptor.IsCapabilityEnabled(capability);
				}

			}

			#endregion
		}

		#endregion

		#region HMIPlugIn

		/// <summary>
		/// Plug-in object built with the theme dictionary, the root factory, the properties factory
		/// and one tree view style factory for each descriptor, both using the same two styles.
		/// </summary>
		private class HMIPlugIn : Jalvador.SharedLibrary.PlugInBase
		{
			#region Constructors

			public HMIPlugIn()
				:base(
					new System.Windows.ResourceDictionary[]{ Themes.Theme.Instance },
					RootItemFactory,
					PropertiesControl.Factory,
					new Jalvador.SharedLibrary.UI.TreeViewItemStyleFactory(HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor, () => HMIResourceDictionary.RootTreeViewItemStyle, () => HMIResourceDictionary.RootTreeViewItemStyleInPackage),
					new Jalvador.SharedLibrary.UI.TreeViewItemStyleFactory(HMIDesignerPlugInAccessor.HMIRootFactory._libraryItemDescriptor, () => HMIResourceDictionary.RootTreeViewItemStyle, () => HMIResourceDictionary.RootTreeViewItemStyleInPackage)
					)
			{
			}

			#endregion
			/// <summary>
			/// Writes one "Uniplay" line per ClientUpdates entry. It then writes one "Connected"
			/// line per connected device of each design in the open project's RootItem, found under
			/// the "HMI_RootItemObject" attachment. A missing window, project or root item just
			/// ends the output, and DeviceID is blank when a device has no connection.
			/// </summary>
			public override void WriteLogInfo(Jalvador.SharedLibrary.WritePair writer)
			{
				foreach (var info in ClientUpdates.All)
				{
					writer("Uniplay", string.Format("platform({0}),version({1})", info._id, info._version));
				}
				var mw = SharedLibrary.MPSingletons.MainWindow;
				if (mw != null)
				{
					var p = mw.Project;
					if (p != null)
					{
						var root = p.GetAttachedObject("HMI_RootItemObject") as RootItem;
						if (root != null)
						{
							foreach (var design in root.Designs)
							{
								foreach (var device in design.ConnectedDevices)
								{
									writer("Connected", string.Format("IP({0}),version({1}),OS({2}),OSver({3}),DeviceID({4}),Screen({5})", device.ClientIP, device.ClientVer, device.ClientOS, device.ClientOsVer, device.Connection != null ? device.Connection.DeviceID : string.Empty, device.ClientScreen));
								}
							}
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns null when compatible, otherwise a localized message; the checks run in order and
		/// the first failure wins. Product 403 with 2.0193 fails the range check. A version of
		/// 2.0250 passes for a design but fails for a library (below 2.0288), and 2.0100 fails the
		/// general minimum of 2.0199.
		/// </summary>
		public static string CheckFirmwareCompatibility(SharedLibrary.IController c, bool librarySupport)
		{
			if(c == null)
				throw new ArgumentNullException(nameof(c));

			var fwVersion = c.FirmwareVersion;
			if (c.ProductId == 403 || c.ProductId == 405)
			{
				if(fwVersion>=2.0192 && fwVersion <= 2.0195)
					return String.Format(Properties.Localizable.ErrIncompatibleHMIFirmwareVersion0OutOfRange, fwVersion);
			}

			if(fwVersion < _minFWVersion)
			{
				return String.Format(Properties.Localizable.ErrIncompatibleHMIFirmwareVersion0TooLow1, fwVersion, _minFWVersion);
			}
			if(librarySupport && fwVersion < _minFWVersionHMILib)
			{
				return String.Format(Properties.Localizable.ErrIncompatibleHMIFirmwareVersion0TooLow1, fwVersion, _minFWVersionHMILib);
			}
			return null;
		}
	}
}
