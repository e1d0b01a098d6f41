/*
 * Builds a tree of device view items from a drive module. Each module wraps chosen components as
 * view components and recurses into sub-modules marked as used by default, passing the view
 * factory, address, gateway configuration and property provider down the tree. The derived plugin
 * type adds a gateway and a drive. It forwards state changes as property notifications, turns
 * drive alarms into raised errors, and handles restart, firmware update and advanced mode.
 * Disposal runs from the plugin down through children, components and lazily created properties,
 * then releases the drive reference the plugin took.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules.Views;
using Jalvador.Themes;

namespace Jalvador.RemoteDeviceLib.Models
{
	/// <summary>
	/// The address string is passed to the error-log base, and the same property provider is handed
	/// to every child module.
	/// </summary>
	public class RemoteDeviceModule : ErrorLogImpl, IRemoteDeviceModule
	{
		protected readonly string _gatewayConfiguration;
		protected readonly uint _address;
		private Jalvador.DrivesLib.Views.IViewFactory _viewFactory;
		private Module _module;
		List<RemoteDevicePluginComponent> _components = new List<RemoteDevicePluginComponent>();
		List<RemoteDeviceModule> _modules = new List<RemoteDeviceModule>();

		Func<IRemoteDeviceModule, Module, IEnumerable<IIntelligentDeviceProperty>> _propertyProvider;

		public RemoteDeviceModule(string displayName, System.Windows.ResourceKey icon, Module device, Jalvador.DrivesLib.Views.IViewFactory viewFactory, IEnumerable<string> moduleOrder, uint address, string gatewayConfiguration, Func<IRemoteDeviceModule, Module, IEnumerable<IIntelligentDeviceProperty>> properties) :
		base(address.ToString())
		{
			_module = device;
			_propertyProvider = properties;
			_address = address;
			_gatewayConfiguration = gatewayConfiguration;
			DisplayName = displayName;
			Icon = icon;
			_viewFactory = viewFactory;
			// This call runs last because it reads _viewFactory, _address and
			// _gatewayConfiguration, so those fields must be set before it.
			CreateModuleViews(device, moduleOrder);
		}

		public virtual void Dispose()
		{
			_module = null;
			// Properties are disposed only if they were ever read, since _properties stays null
			// until the getter first runs.
			if (_properties != null)
			{
				foreach (var p in _properties)
					p.Dispose();
				_properties = null;
			}
			if (_components != null)
			{
				foreach(var c in _components)
					c.Dispose();
				_components.Clear();
				_components = null;
			}
			foreach (var m in _modules)
				m.Dispose();
			_modules.Clear();
			_viewFactory = null;
		}

		/// <summary>
		/// With an order list, components are added in list order, matched case-insensitively
		/// against each component's runtime type name. For example, "component_alarms" matches a
		/// component of type Component_Alarms. Names with no match are skipped, and components not
		/// named are left out. If two components share a type name, only the first is taken.
		/// Without a list, every component is added in the module's own order. In both cases only
		/// sub-modules with DefaultIsUsed set become children, and they get the same order list.
		/// </summary>
		void CreateModuleViews(Module module, IEnumerable<string> componentOrder)
		{
			if (componentOrder != null)
			{
				foreach (var o in componentOrder)
				{
					string componentNameStr = o.ToString();
					var component = module.Components.FirstOrDefault(m => String.Compare(m.GetType().Name, componentNameStr, true) == 0);
					if (component != null)
					{
						_components.Add(new RemoteDevicePluginComponent(module, component, _viewFactory, _gatewayConfiguration, _address));
					}
				}
				if (module.Modules != null)
				{
					foreach (var mod in module.Modules)
					{
						if (mod.ModuleData.DefaultIsUsed)
						{
							_modules.Add(new RemoteDeviceModule(mod.DisplayName, mod.Icon, mod, _viewFactory, componentOrder, _address, _gatewayConfiguration, _propertyProvider));
						}
					}
				}
			}
			else
			{
				foreach (var component in module.Components)
				{
					_components.Add(new RemoteDevicePluginComponent(module, component, _viewFactory, _gatewayConfiguration, _address));
				}
				if (module.Modules != null)
					foreach (var mod in module.Modules)
					{
						if (mod.ModuleData.DefaultIsUsed)
						{
							_modules.Add(new RemoteDeviceModule(mod.DisplayName, mod.Icon, mod, _viewFactory, componentOrder, _address, _gatewayConfiguration, _propertyProvider));
						}
					}
			}
		}

		public virtual string DisplayName { get; }

		public virtual System.Windows.ResourceKey Icon { get; }

		public virtual IEnumerable<IRemoteDeviceComponent> Components
		{
			get
			{
				return _components;
			}
		}
		public virtual IEnumerable<IRemoteDeviceModule> Children
		{
			get
			{
				return _modules;
			}
		}

		IEnumerable<IIntelligentDeviceProperty> _properties;

		public virtual IEnumerable<IIntelligentDeviceProperty> Properties
		{
			get
			{
				// The value is built once, on first read: the provider's result, or an empty
				// sequence when there is no provider or it returns null. Each property gets one
				// AddRef here, which Dispose matches.
				if (_properties == null)
				{
					if (_propertyProvider != null)
						_properties = _propertyProvider(this, _module);
					if (_properties == null)
						_properties = Enumerable.Empty<IIntelligentDeviceProperty>();
					foreach (var p in _properties)
						p.AddRef();
				}
				return _properties;
			}
		}

		public virtual string HelpKeyword
		{
			get { return "MotionPerfect"; }
		}

		public virtual bool? IsInitialized
		{
			get { return true; }
		}

		public virtual bool SupportRestart { get { return false; } }

		public virtual bool NeedRestart
		{
			get
			{
				return false;
			}
		}

		public bool SupportVisualIdentification
		{
			get
			{
				return false;
			}
		}

		public bool IsVisualIdentificationOn
		{
			get
			{
				return false;
			}
		}

		public bool MotorEnabled
		{
			get
			{
				return false;
			}
		}
		public virtual void IdentifyVisually()
		{
			if (SupportVisualIdentification)
			{
			}
		}

		public virtual void Restart(bool reinitialize, ICommunicationsContext oc)
		{
		}
	}

	/// <summary>
	/// Takes a reference on the drive and subscribes to the state object; Dispose undoes both.
	/// </summary>
	public class RemoteDevicePlugin : RemoteDeviceModule, IRemoteDevice
	{
		private Drive _device;
		private ModuleState _state;
		bool _supportFwUpdate;
		IRemoteDeviceGateway _gateway;
		public RemoteDevicePlugin(IRemoteDeviceGateway gateway, Drive device, ModuleState state, Jalvador.DrivesLib.Views.IViewFactory viewFactory, IEnumerable<string>  moduleOrder, bool supportFwUpdate, string gatewayConfiguration, uint address, Func<IRemoteDeviceModule, Module, IEnumerable<IIntelligentDeviceProperty>> properties, string displayName) :
		base(displayName, device.Icon, device, viewFactory, moduleOrder, address, gatewayConfiguration, properties)
		{
			_gateway = gateway;
			_device = device;
			_device.AddRef();
			_state = state;
			_state.PropertyChanged += OnDeviceStatePropertyChanged;
			_supportFwUpdate = supportFwUpdate;

		}
		/// <summary>
		/// Maps state property names to this object's names: NeedRestart stays NeedRestart,
		/// IsHighAuthority becomes IsAdvancedMode, and CurrentAccessMask becomes AdvancedModeMask.
		/// Any other name is ignored.
		/// </summary>
		private void OnDeviceStatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "NeedRestart")
				this.NotifyPropertyChanged("NeedRestart");
			else if (e.PropertyName == "IsHighAuthority")
				this.NotifyPropertyChanged("IsAdvancedMode");
			else if (e.PropertyName == "CurrentAccessMask")
				this.NotifyPropertyChanged("AdvancedModeMask");
		}

		public Drive Device { get { return _device; } }

		public override ErrorEntry RaiseError(string message, LogMessageType type, bool canBeCleared)
		{
			return base.RaiseError(message, type, canBeCleared);
		}

		void CheckAlarmMessage(LogMessageType errorType)
		{
			CheckAlarmMessage(errorType, _device);
		}

		/// <summary>
		/// Walks the module and all its sub-modules depth first. It raises a clearable error with
		/// the description of every alarm that is set, all at the same severity.
		/// </summary>
		void CheckAlarmMessage(LogMessageType errorType, Module module)
		{
			var alarms = module.GetComponent<Component_Alarms>();
			if (alarms != null && alarms.CurrentAlarms != null)
			{
				foreach (var alarm in alarms.CurrentAlarms)
				{
					if (alarm.IsSet)
					{
						RaiseError(alarm.Description, errorType, true);
					}

				}
			}

			if (module.Modules != null)
			{
				foreach (var subModule in module.Modules)
				{
					CheckAlarmMessage(errorType, subModule);
				}
			}
		}

		/// <summary>
		/// An AlarmState of 1 raises alarms as errors, and 2 or more raises them as fatal; while
		/// alarmed, the connected flag is left unchanged. With no alarm, the connected flag follows
		/// whether the data link's medium is available, and errors are cleared only when it is.
		/// </summary>
		public void UpdateDeviceState(ICommunicationsContext context)
		{
			if (_device.State.AlarmState > 0)
			{
				CheckAlarmMessage(_device.State.AlarmState > 1 ? LogMessageType.Fatal : LogMessageType.Error);
			}
			else if (_device.DataLink.IsMediumAvailable)
			{
				_state.UpdateIsConnected(true);
				ClearErrors();
			}
			else
			{
				_state.UpdateIsConnected(false);
			}
		}

		public override void Dispose()
		{
			// Base disposal runs first, so children and components are disposed before the drive
			// reference is released.
			base.Dispose();
			if (_state != null)
				_state.PropertyChanged -= OnDeviceStatePropertyChanged;
			if (_device != null)
			{
				_device.Release();
				_device = null;
			}
			_state = null;
		}

		public virtual IRemoteDeviceGateway Gateway { get { return _gateway; } }

		public override bool? IsInitialized
		{
			get
			{
				return _gateway.IsInitialized;
			}
		}

		public override bool SupportRestart { get { return _device?.CtrlCanReset ?? false; } }
		public override bool NeedRestart
		{
			get
			{
				// Needs both a drive that can reset and a state reporting NeedRestart; a null
				// state gives false.
				return _device != null && _device.CtrlCanReset && _device?.State?.NeedRestart == true;
			}
		}
		/// <summary>
		/// The reset handle is disposed at once. The gateway is then closed, the thread blocks for
		/// five seconds, and the gateway is reopened with the stored configuration and open set to
		/// true.
		/// </summary>
		public override void Restart(bool reInitialize, ICommunicationsContext oc)
		{
			using ((_device).CtlReset(oc, RemoteDeviceLib.Properties.Resources.StrResettingDevice_)) { }

			_gateway.Close(oc);
			System.Threading.Thread.Sleep(5000);
			_gateway.Open(_gatewayConfiguration, true, oc);
		}
		public virtual bool SupportsFirmwareUpdate
		{
			get { return _supportFwUpdate; }
		}
		public virtual string FirmwareVersion
		{
			// Shows the drive's version only when firmware update is supported and the drive has
			// not been released; otherwise it shows the localized not-available string.
			get { return _supportFwUpdate && _device != null ? _device.FirmwareVersion : Jalvador.SharedLibrary.Properties.Localizable.StrNA; }
		}
		public virtual void UpdateFirmware(System.Windows.FrameworkElement parent, IMainWindow mw)
		{
			if (_supportFwUpdate)
			{
				var adv = _device.GetComponent<Component_Advanced>();
				if (adv != null)
				{
					// The enumerator picks the drives on this gateway that have this plugin's
					// vendor and product ids; the wizard receives its method, not a list.
					var enumerator = new GatewayChildrenEnumerator(_gateway, VendorId, ProductId);
					DrivesLib.Views.FirmwareUpgrade.Wizard.Run(parent, adv.CreateFirmwareUpgrade_DSP(enumerator.EnumSaveDevices), mw);
				}
			}
		}


		public virtual bool SupportsAdvancedMode => _device?.GetComponent<Component_Advanced>() != null;

		public virtual bool IsAdvancedMode => _device?.State?.IsHighAuthority == true;

		/// <summary>
		/// These return 0 after the drive has been released.
		/// </summary>
		public virtual int AdvancedModeMask => _device?.State?.CurrentAccessMask ?? 0;
		public uint VendorId => _device?.DriveData.vendorID ?? 0;
		public uint ProductId => _device?.DriveData.productID ?? 0;

		public uint Address  => _address;

		public virtual void EnterAdvancedMode(System.Windows.FrameworkElement parent,  IMainWindow mw)
		{
			if (_device != null)
			{
				var adv = _device.GetComponent<Component_Advanced>();
				if (adv != null)
				{
					mw.ShowChildDialog(parent, new DrivesLib.Views.EnableAdvancedModeWindow(new DrivesLib.ViewModels.AdvancedViewModel(adv)), true);
				}
			}
		}
	}
}
