/*
 * Hosts a WPF tool window with one tab per controller module whose static data has ControlsDrives
 * set, and lets the user run a wizard that edits the STARTUP program. The nested factory registers
 * the tool's functionality and installs its menu item and toolbar button from a shared resource
 * dictionary. The nested MyTool is the data context: it holds the module view models, the selected
 * one and that module's update lock. While awake, MyTool listens to controller and system-variable
 * changes and keeps a periodic updater running, and each queued update syncs only the selected
 * module. User settings store the last selected slot and each module's own state, matched by slot
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

using Jalvador.CommunicationsLibrary;
using Jalvador.Themes;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;


using Jalvador.MotionPerfect.Themes;
using IconSet = Jalvador.MotionPerfect.Themes.IconSet;

namespace Jalvador.MotionPerfect
{
	public partial class IntelligentDrivesControl : UserControl, IToolControl, IHelp
	{
		#region Constant
		private const string MenuToolIntelligentDrivesKey = "MainWindow.Menu.Tools.IntelligentDrives";
		private const string ToolbarIntelligentDrivesKey = "MainWindow.ToolBar.IntelligentDrives";
		private const string MenuItemResourceKey = "miIntelligentDrives";
		private const string ToolbarButtonResourceKey = "btnIntelligentDrives";
		#endregion

		#region Member
		/// <summary>
		/// Static field initializers run in textual order, so this is assigned before the Factory
		/// initializer below reads it.
		/// </summary>
		private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 460, fheight = 560 };
		private MyTool _tool;
		private bool _globalUseBigImages;
		#endregion

		#region Local Functions
		private static System.Windows.ResourceDictionary MyResources
		{
			get { return IntelligentDrivesResourceDictionary.Instance; }
		}

		/// <summary>
		/// Each creator lambda looks up its resource only when it is invoked, not when it is
		/// registered. The menu item goes under "MainWindow.Menu.Tools" and the button under
		/// "MainWindow.ToolBar".
		/// </summary>
		private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
		{
			Factory.AddUICreator("MainWindow.Menu.Tools", MenuToolIntelligentDrivesKey,
				()=> { return MyResources[MenuItemResourceKey]; }, fConfiguration, settings);

			Factory.AddUICreator("MainWindow.ToolBar", ToolbarIntelligentDrivesKey,
				()=> { return MyResources[ToolbarButtonResourceKey]; }, fConfiguration, settings);
		}
		#endregion

		#region Factory
		public static IntelligentDrivesToolFactory Factory { get; } = new IntelligentDrivesToolFactory(_defaultPosition) { CanOpenOnLayoutRestore = false };

		public class IntelligentDrivesToolFactory : ToolFactory<IntelligentDrivesControl>
		{
			public IntelligentDrivesToolFactory(ToolPositionSettings defaultPosition)
				: base(defaultPosition, KnownFunctionalities.Tools_IntelligentDrives)
			{
				this.RegisterFunctionality(this.CreateToolName(),
					Jalvador.SharedLibrary.Properties.Localizable.FunctionalityPathIntelligentDrives,
					LocalResources.StringTable.StrIntelligentDrives,
					IconSet.IntelligentDrives_16, FunctionalityPath.Tools);
			}

			/// <summary>
			/// When GetFunctionalitySettings returns null for the key, neither the menu item nor
			/// the toolbar button is installed.
			/// </summary>
			protected override void OnApplyConfiguration(string key)
			{
				var configs = this.GetFunctionalitySettings(key);
				if (configs != null)
				{
					InstallUIComponents(configs.Item1, configs.Item2);
				}
			}

			/// <summary>
			/// The toolbar button is given menuItem.Text, so both entries in the description carry
			/// the same text.
			/// </summary>
			protected override FunctionalityItem CreateDescription(string functionalityKey)
			{
				FunctionalityItem desc = base.CreateDescription(functionalityKey);

				var menuItem = desc.AddUIComponent(MenuToolIntelligentDrivesKey, null, MyResources[MenuItemResourceKey] as MenuItem,
					"MainWindow.Menu.Tools");

				desc.AddUIComponent(ToolbarIntelligentDrivesKey, menuItem.Text, MyResources[ToolbarButtonResourceKey] as Button,
					"MainWindow.ToolBar");

				return desc;
			}
		}
		#endregion
		#region IHelp members
		public string HelpKeyword
		{
			get { return "MotionPerfect/Intelligent_Drives"; }
		}
		#endregion
		#region IToolControl members

		public ITool Tool { get { return _tool; } }

		public IInputElement DefaultFocusedElement { get { return null; } }
		#endregion

		#region Constructor
		/// <summary>
		/// The tool becomes the DataContext before InitializeComponent, so bindings in the markup
		/// already resolve against MyTool when it loads.
		/// </summary>
		public IntelligentDrivesControl()
		{
			_tool = new MyTool(this);
			this.DataContext = _tool;
			this.InitializeComponent();
		}
		#endregion

		/// <summary>
		/// SelectionChanged is a bubbling routed event, so selectors nested inside the tabs would
		/// also reach this handler; only events raised by __tabSlots itself are handled.
		/// </summary>
		private void __tabSlots_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.OriginalSource != __tabSlots)
				return;

			// The leaving tab's UseBigImages is remembered and then pushed onto the arriving tab.
			// For example, turning big images on in one slot's tab and switching to another stores
			// true here, and the new tab is set to true.
			if (e.RemovedItems != null && e.RemovedItems.Count == 1)
			{
				IntelligentDeviceModuleViewModel vmRemoved = e.RemovedItems[0] as IntelligentDeviceModuleViewModel;
				if (vmRemoved != null && vmRemoved.DiagramViewModel != null)
					_globalUseBigImages = vmRemoved.DiagramViewModel.UseBigImages;
			}

			if (e.AddedItems != null && e.AddedItems.Count == 1)
			{
				IntelligentDeviceModuleViewModel vmAdded = e.AddedItems[0] as IntelligentDeviceModuleViewModel;

				if (vmAdded != null) //A slot was selected
				{
					if (vmAdded.DiagramViewModel != null)
						vmAdded.DiagramViewModel.UseBigImages = _globalUseBigImages;

					// InitSelectedModule reads _tool.CurrentModuleViewModel rather than vmAdded.
					// Queueing it at Background priority lets pending dispatcher work, such as
					// binding updates, run first.
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(InitSelectedModule));
				}
			}
		}

		/// <summary>
		/// Only a module control that is not yet initialized gets work queued. Initialize runs
		/// through the tool's AsyncHelper with the communications context it supplies.
		/// </summary>
		private void InitSelectedModule()
		{
			IntelligentDeviceModuleViewModel vm = _tool.CurrentModuleViewModel;

			IControllerModuleControl module = vm == null ? null : vm.Control;

			if (module != null && module.IsInitialized == false)
			{
				_tool.AsyncHelper.AddAction((oc) => { module.Initialize(false, false, oc); });
			}
		}

		#region Wizard

		public static readonly RoutedUICommand Cmd_ModifyStartupProgram = new RoutedUICommand(
			LocalResources.StringTable.StrModifySTARTUPProgram, "Cmd_ModifyStartupProgram", typeof(IntelligentDrivesControl)
			);

		/// <summary>
		/// Blocks re-entry while the wizard is open. It is cleared in finally, so a cancel, an
		/// early return or an exception never leaves it set.
		/// </summary>
		bool _startupWizardLock;

		/// <summary>
		/// An unsynchronized controller gets an error box and no wizard. Otherwise a read-write
		/// helper for the basic program section feeds the wizard, and changes are saved only when
		/// the dialog returns true. The using block disposes the helper on every path, and any
		/// exception is reported with its message formatted into the text.
		/// </summary>
		public void Cmd_ModifyStartupProgram_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if(_startupWizardLock)
				return;
			
			MainWindow mw = MainWindow.Instance;

			try
			{
				_startupWizardLock = true;

				if (!_tool.Controller.IsSynchronized)
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Error, mw, LocalResources.StringTable.StrModifySTARTUPProgram,
									  Jalvador.SharedLibrary.Properties.Localizable.ErrCannotOpenProgramWhenNotSynchronized);
					return;
				}

				using (IProgramSectionEditHelper helper = mw.CreateProgramSectionEditHelper(null, ProgramType_t.basic, ProgramSectionAccessMode.ReadWrite))
				{
					WizardDialog wizard = ModifyStartupProgramWizard.CreateWizardDialog(helper, _tool.Controller);

					if (mw.ShowChildDialog(this, wizard, true, Jalvador.Themes.WindowLocation.ParentCenter) != true)
						return;

					helper.SaveChanges();
				}
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(mw, LocalResources.StringTable.StrModifySTARTUPProgram, ex,
												string.Format(LocalResources.StringTable.StrSTARTUPProgramGenerationToolFailed_0_, ex.Message));
			}
			finally
			{
				_startupWizardLock = false;
			}
		}

		/// <summary>
		/// CanModifySTARTUP is re-raised on IsSynchronized and SystemError changes, which lets the
		/// command re-query this.
		/// </summary>
		public void Cmd_ModifyStartupProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _tool.CanModifySTARTUP && !Tool.IsReadOnly;
		}

		/// <summary>
		/// A null module is ignored. A module not among the drive view models yields -1, and
		/// setting SelectedIndex to -1 clears the tab selection.
		/// </summary>
		public void SelectModule(ControllerModule module)
		{
			if (module == null)
				return;

			__tabSlots.SelectedIndex = _tool.IndexOf(module);
		}

		#endregion

		#region Tool
		private class MyTool : ToolWithPeriodicUpdate<IntelligentDrivesControl>
		{
			#region Constants
			/// <summary>
			/// Attribute and element names used by ToXml and FromXML for user settings.
			/// </summary>
			private const string _keySelectedSlot = "SelectedSlot";
			private const string _keySlot = "Slot";
			private const string _keyIndex = "Index";
			#endregion
			#region Fields
			private IntelligentDeviceModuleViewModel _currentModuleViewModel;
			/// <summary>
			/// Token from GetUpdateLock on the selected view model. At most one is held; it is
			/// released when the selection changes or the tool hibernates.
			/// </summary>
			private IDisposable _currentModuleViewModelUpdateLock;

			private IEnumerable<IntelligentDeviceModuleViewModel> _moduleViewModels;

			private IDisposable _updateInfo;
			/// <summary>
			/// Stays -1 until a module is selected, and is written as the SelectedSlot attribute.
			/// </summary>
			private int _lastSelectedSlot = -1;
			#endregion

			#region Constructor
			public MyTool(IntelligentDrivesControl control) : base(control, IntelligentDrivesControl.Factory)
			{
				this.Title = LocalResources.StringTable.StrIntelligentDrives;

				// ToArray fixes the list once, so tab positions match the indexes returned by
				// IndexOf. For example, drive modules in slots 2, 5 and 7 become tabs 0, 1 and 2.
				_moduleViewModels = base.Controller.Modules.Where(cm => cm.StaticData.ControlsDrives).Select(cm => cm.Control.CreateViewModel()).ToArray();

				var factory = IntelligentDrivesControl.Factory;
				this.IsReadOnly = factory.IsSettingsChecked(factory.CreateToolName(), factory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.Tools_IntelligentDrives));
			}
			#endregion
			#region Public members

			/// <summary>
			/// Compares module references in enumeration order. Using the example above, the module
			/// in slot 5 gives 1. It gives -1 for null, for a module that is not found, or after
			/// Dispose has cleared the list.
			/// </summary>
			public int IndexOf(ControllerModule module)
			{
				if (module == null)
					return -1;

				var modules = _moduleViewModels;

				if(modules != null)
				{
					int i = 0;
					foreach(IntelligentDeviceModuleViewModel vm in modules)
					{
						if(vm.Control.Module == module)
							return i;

						i++;
					}
				}

				return -1;
			}

			public IntelligentDeviceModuleViewModel CurrentModuleViewModel
			{
				get { return _currentModuleViewModel; }
				// The previous lock is disposed before switching. Setting null releases the lock
				// without taking a new one and leaves _lastSelectedSlot unchanged.
				set
				{
					if (_currentModuleViewModel != value)
					{
						if (_currentModuleViewModelUpdateLock != null)
						{
							_currentModuleViewModelUpdateLock.Dispose();
							_currentModuleViewModelUpdateLock = null;
						}

						_currentModuleViewModel = value;
						NotifyPropertyChanged("CurrentModuleViewModel");

						if (value != null)
						{
							_lastSelectedSlot = value.Control.Module.Slot;
							_currentModuleViewModelUpdateLock = value.GetUpdateLock();
						}
					}
				}
			}

			public IEnumerable<IntelligentDeviceModuleViewModel> ModuleViewModels
			{
				get { return _moduleViewModels; }
			}
			#endregion
			#region Overridden virtual members

			/// <summary>
			/// Handlers are removed before being added, so repeated wake-ups do not attach them
			/// twice. The updater token is kept so OnHibernate can stop it.
			/// </summary>
			protected override void OnWakeUp()
			{
				base.OnWakeUp();

				base.Controller.PropertyChanged -= OnControllerPropertyChanged;
				base.Controller.PropertyChanged += OnControllerPropertyChanged;

				var sysVars = (System.ComponentModel.INotifyPropertyChanged)base.Controller.SysVars;
				sysVars.PropertyChanged -= OnSysVarsPropertyChanged;
				sysVars.PropertyChanged += OnSysVarsPropertyChanged;

				_updateInfo = base.Controller.PeriodicUpdater.StartUpdate(1000);

				base.Factory.OnFunctionalityConfigurationChanged += new FunctionalityConfigurationChange(FunctionalityConfigurationChangeHandler);
			}

			/// <summary>
			/// Every view model is disposed and the list is cleared, then ModuleViewModels is
			/// raised so bound tabs drop them. Later, IndexOf, settings and visibility checks all
			/// treat the list as empty.
			/// </summary>
			protected override void Dispose()
			{
				base.Dispose();

				var modules = _moduleViewModels;
				if (modules != null)
				{
					foreach (IntelligentDeviceModuleViewModel vm in modules)
					{
						vm.Dispose();
					}

					_moduleViewModels = null;

					NotifyPropertyChanged("ModuleViewModels");
				}

			}

			/// <summary>
			/// Undoes the work of OnWakeUp: it releases the update lock and the updater token and
			/// detaches all three handlers.
			/// </summary>
			protected override void OnHibernate()
			{
				if (_currentModuleViewModelUpdateLock != null)
				{
					_currentModuleViewModelUpdateLock.Dispose();
					_currentModuleViewModelUpdateLock = null;
				}

				if (_updateInfo != null)
				{
					_updateInfo.Dispose();
					_updateInfo = null;
				}

				base.Controller.PropertyChanged -= OnControllerPropertyChanged;
				((System.ComponentModel.INotifyPropertyChanged)base.Controller.SysVars).PropertyChanged -= OnSysVarsPropertyChanged;

				base.OnHibernate();

				base.Factory.OnFunctionalityConfigurationChanged -= FunctionalityConfigurationChangeHandler;
			}

			/// <summary>
			/// Recomputes IsReadOnly from the new accessibility data, using the key built by the
			/// sender; the sender is cast to ToolFactory.
			/// </summary>
			private void FunctionalityConfigurationChangeHandler(object sender, FunctionalityConfigurationEventArgs e)
			{
				var factory = sender as ToolFactory;
				this.IsReadOnly = e.FunctionalityAccessibility.IsFunctionalityAccessible(
					factory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.Tools_IntelligentDrives));
			}

			/// <summary>
			/// With user settings, writes SelectedSlot plus one Slot element per module tagged with
			/// its slot as Index, and reports success. Otherwise it returns the base result
			/// unchanged.
			/// </summary>
			protected override bool ToXml(XElement xeContent, bool userSettings)
			{
				bool ok = base.ToXml(xeContent, userSettings);

				if (userSettings)
				{
					int selectedSlot = _lastSelectedSlot;
					xeContent.Add(new XAttribute(_keySelectedSlot, selectedSlot));

					if (_moduleViewModels != null)
					{
						foreach(IntelligentDeviceModuleViewModel vm in _moduleViewModels)
						{
							XElement xeSlot = vm.ToXml(_keySlot);

							if(xeSlot != null)
								xeSlot.Add(new XAttribute(_keyIndex, vm.Control.Module.Slot));

							xeContent.Add(xeSlot);
						}
					}

					ok = true;
				}

				return ok;
			}

			/// <summary>
			/// A missing SelectedSlot reads as 0. If no module sits in the saved slot, the first
			/// module is selected instead, so a saved 5 with modules in slots 2 and 7 selects slot
			/// 2. Slot elements whose Index matches no module are skipped.
			/// </summary>
			protected override void FromXML(XElement xeToolContent, bool userSettings)
			{
				base.FromXML(xeToolContent, userSettings);

				if (userSettings)
				{
					int selectedSlot = xeToolContent.GetAttributeValueOrDefault(_keySelectedSlot, 0);

					var viewModels = _moduleViewModels;

					if (viewModels != null)
					{
						this.CurrentModuleViewModel = viewModels.FirstOrDefault(m => m.Control.Module.Slot == selectedSlot) ?? viewModels.FirstOrDefault();
					}
					else
					{
						this.CurrentModuleViewModel = null;
					}

					foreach(XElement xeSlot in xeToolContent.Elements(_keySlot))
					{
						int index = xeSlot.GetAttributeValueOrDefault(_keyIndex, -1);
						IntelligentDeviceModuleViewModel vm = _moduleViewModels == null ? null
															: _moduleViewModels.FirstOrDefault(m => m.Control.Module.Slot == index);

						if(vm != null)
							vm.FromXml(xeSlot);
					}
				}
			}
			#endregion

			/// <summary>
			/// Only IsSynchronized is relevant here, because it feeds CanModifySTARTUP.
			/// </summary>
			private void OnControllerPropertyChanged(object sender,System.ComponentModel.PropertyChangedEventArgs e)
			{
				if(e.PropertyName == "IsSynchronized")
				{
					this.NotifyPropertyChanged("CanModifySTARTUP");
				}
			}

			/// <summary>
			/// SystemError drives every visibility property and CanModifySTARTUP through
			/// NoRemoteAxesConfigError.
			/// </summary>
			private void OnSysVarsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				if (e.PropertyName == "SystemError")
				{
					this.NotifyPropertyChanged("NoModulesSupport");
					this.NotifyPropertyChanged("NoDriveModules");
					this.NotifyPropertyChanged("RemoteAxesConfigError");
					this.NotifyPropertyChanged("HasDriveModules");

					this.NotifyPropertyChanged("CanModifySTARTUP");
				}
			}

			#region AsyncUpdate

			public override void AsyncUpdate(bool fullUpdate)
			{
				// A full update is queued with priority 1, ahead of partial updates (priority 0).
				base.AsyncHelper.AddAction((oc) => SyncUpdate(fullUpdate, oc), fullUpdate ? 1 : 0);
			}

			/// <summary>
			/// Only the selected module is refreshed; other tabs are not touched by this update.
			/// </summary>
			private void SyncUpdate(bool fullUpdate, ICommunicationsContext context)
			{
				IntelligentDeviceModuleViewModel vm = CurrentModuleViewModel;

				if (vm != null)
					vm.SyncUpdate(fullUpdate, context);
			}

			#endregion

			/// <summary>
			/// True when SystemError lacks the RemoteAxesConfigurationError flag; every property
			/// below starts from this check.
			/// </summary>
			private bool NoRemoteAxesConfigError
			{
				get { return !base.Controller.SysVars.SystemError.HasFlag(SystemError.RemoteAxesConfigurationError); }
			}

			/// <summary>
			/// The four visibility properties below are mutually exclusive. With the configuration
			/// error, only RemoteAxesConfigError shows. Otherwise, zero comms slots shows
			/// NoModulesSupport, slots with no drive modules show NoDriveModules, and the remaining
			/// case shows HasDriveModules.
			/// </summary>
			public Visibility NoModulesSupport
			{
				get
				{
					return this.NoRemoteAxesConfigError && base.Controller.StaticData.CommsBus.CommsSlots == 0
						? Visibility.Visible
						: Visibility.Collapsed;
				}
			}

			public Visibility NoDriveModules
			{
				get
				{
					return this.NoRemoteAxesConfigError && base.Controller.StaticData.CommsBus.CommsSlots > 0
							&& ! ( _moduleViewModels !=  null && _moduleViewModels.Any())

						? Visibility.Visible
						: Visibility.Collapsed;
				}
			}

			public Visibility RemoteAxesConfigError
			{
				get
				{
					return ! this.NoRemoteAxesConfigError
						? Visibility.Visible
						: Visibility.Collapsed;
				}
			}

			public Visibility HasDriveModules
			{
				get
				{
					return this.NoRemoteAxesConfigError && base.Controller.StaticData.CommsBus.CommsSlots > 0
							&& _moduleViewModels !=  null && _moduleViewModels.Any()

						? Visibility.Visible
						: Visibility.Collapsed;
				}
			}

			/// <summary>
			/// Needs no remote-axes configuration error, a synchronized controller, and at least
			/// one module whose control reports CanModifySTARTUP. It is false once Dispose has
			/// cleared the list.
			/// </summary>
			public Boolean CanModifySTARTUP
 			{
				get
				{
					return this.NoRemoteAxesConfigError
						&& base.Controller.IsSynchronized
						&& _moduleViewModels != null
						&& _moduleViewModels.Any(mv => mv.Control.CanModifySTARTUP);
				}
			}
 		}
		#endregion
	}
}
