/*
 * Base for MS-Bus slice devices attached to a module control. It holds the device info and the XML
 * device data, and derives the type description, product name and version properties from that
 * info. It loads the tooltip and context menu lazily from a shared resource dictionary and picks
 * icon keys by module family. Subclasses supply the packed address and the IO lines they own. The
 * constructor sets position, then info, then the fallback data read by the static constructor;
 * InitDataAndImages assigns icons from the current Type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.MS_BUS;
using Jalvador.PlugIns.JalraZo.Themes;
using Jalvador.PlugIns.JalraZo.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.JalraZo
{
	abstract class MSBusDeviceBase : IntelligentDeviceBase<IModuleControl, IIntelligentAxis>, IIntelligentIODevice
	{
		#region Properties

		protected abstract MSBusDeviceAddress GetDeviceAddress();

		public abstract IEnumerable<IIOLine> OwnedIOLines(IEnumerable<IIOLine> lines);

		public override bool IsSlice => true;

		private deviceData_t _driveData;
		public deviceData_t DeviceData
		{
			get => _driveData; private set
			{
				// Only a real change notifies and refreshes ConnectorsInfo; a null value or
				// missing geometry sets ConnectorsInfo to null.
				if (_driveData != value)
				{
					_driveData = value;
					NotifyPropertyChanged(nameof(DeviceData));
					ConnectorsInfo = value?.geometry?.Connectors;
				}
			}
		}

		// XML drive data Unknown Axis
		internal static deviceData_t _UnknownData;

		private DeviceInfo_t _deviceInfo;

		public DeviceInfo_t DeviceInfo
		{
			get => _deviceInfo;
			set
			{
				// A change recomputes TypeDescr and ProductName and raises notifications for Type
				// and the version getters, because they read _deviceInfo directly.
				if (_deviceInfo != value)
				{
					_deviceInfo = value;
					NotifyPropertyChanged(nameof(DeviceInfo));

					TypeDescr = GetTypeDescription(_deviceInfo.type);
					ProductName = GetProductName(_deviceInfo.type);

					NotifyPropertyChanged(nameof(Type));
					NotifyPropertyChanged(nameof(TypeDescr));
					NotifyPropertyChanged(nameof(HWVer));
					NotifyPropertyChanged(nameof(FWVer));
					NotifyPropertyChanged(nameof(FPGAVer));
				}
			}
		}

		public static string GetTypeDescription(ModuleType_e type)
		{
			// The module number is zero-padded to three digits, so type 7 gives ModuleDescr_007_d.
			// A missing resource falls back to the unknown-module text.
			var key = string.Format($"ModuleDescr_{(int)type:000}_d");
			return Localizable
					.ResourceManager
					.GetString(key, Localizable.Culture)
				?? Localizable.ModuleDescr_Unknown_d;
		}

		public static string GetProductName(ModuleType_e type)
		{
			// This is the same lookup with the _s suffix, used for the short product name.
			var key = string.Format($"ModuleDescr_{(int)type:000}_s");
			return Localizable
					.ResourceManager
					.GetString(key, Localizable.Culture)
				?? Localizable.ModuleDescr_Unknown_s;
		}

		public ModuleType_e Type => _deviceInfo.type;
		public string TypeDescr { get; private set; }

		public uint HWVer => _deviceInfo.hwVersion;
		public uint FWVer => _deviceInfo.fwVersion;
		public uint FPGAVer => _deviceInfo.fpgaVersion;

		public override string HelpKeyword => "MotionPerfect/Intelligent_Drives_MSBus";

		public override object ToolTip
		{
			get
			{
				// The dictionary value is used only while nothing was assigned, so a value set
				// through the protected setter takes precedence.
				if (base.ToolTip == null)
				{
					base.ToolTip = MSBusResourceDictionary.Instance["DeviceToolTip"];
				}
				return base.ToolTip;
			}
			protected set
			{
				base.ToolTip = value;
			}
		}
		public override object ContextMenu
		{
			get
			{
				if (base.ContextMenu == null)
				{
					base.ContextMenu = MSBusResourceDictionary.Instance["DeviceContextMenu"];
				}
				return base.ContextMenu;
			}
			protected set
			{
				base.ContextMenu = value;
			}
		}

		#endregion Properties

		#region Construction

		/// <summary>
		/// Runs once, before the class is first used. A read failure is swallowed and leaves
		/// _UnknownData null, which the constructor and InitDataAndImages then assign.
		/// </summary>
		static MSBusDeviceBase()
		{
			try
			{
				driveDataHelper.Read("DriveData\\MSBus\\MSBusUnknown.xml", out _UnknownData);
			}
			catch (Exception)
			{
			}
		}

		private HashSet<string> _failedPropertyNames = new HashSet<string>();

		public MSBusDeviceBase(IModuleControl moduleControl, DeviceInfo_t deviceInfo) : base(moduleControl)
		{
			// Position and Address both start as the bus position reported in the info.
			Position = Address = deviceInfo.position;
			DeviceInfo = deviceInfo;
			DeviceData = _UnknownData;
		}

		public void InitDataAndImages()
		{
			// Icons depend on Type, so DeviceInfo must already be set; DeviceData is also reset to
			// the fallback data.
			var type = Type;

			SmallImageKey = GetImageResourceKey(type, false);
			BigImageKey = GetImageResourceKey(type, true);

			DeviceData = _UnknownData;
		}

		public static string ImageNamePrefixFromType(ModuleType_e type)
		{
			switch (type)
			{
				// Any type not listed here, including unknown, maps to the Unknown family.
				default:
				case ModuleType_e.MSBUS_UNKNOWN_MODULE:
					return "Unknown";

				case ModuleType_e.MSBUS_DIGITAL_MODULE_8_8:
				case ModuleType_e.MSBUS_DIGITAL_MODULE_2_16:
				case ModuleType_e.MSBUS_DIGITAL_MODULE_2_16_PLUS:
				case ModuleType_e.MSBUS_DIGITAL_MODULE_12_12:
				case ModuleType_e.MSBUS_DIGITAL_MODULE_4_21_INC_ENCODER:
				case ModuleType_e.MSBUS_DIGITAL_MODULE_8_I:
				case ModuleType_e.MSBUS_DIGITAL_MODULE_8_D:
				case ModuleType_e.MSBUS_DIGITAL_MODULE_16_I:
				case ModuleType_e.MSBUS_DIGITAL_MODULE_16_D:
				case ModuleType_e.MSBUS_DIGITAL_MODULE_3_16_L:
					return "Digital";

				case ModuleType_e.MSBUS_ANALOG_MODULE_2_IN_2_OUT:
				case ModuleType_e.MSBUS_ANALOG_MODULE_4_IN_2_OUT:
				case ModuleType_e.MSBUS_ANALOG_MODULE_2_IN_4_OUT:
				case ModuleType_e.MSBUS_ANALOG_MODULE_2_PWM_OUT:
				case ModuleType_e.MSBUS_ANALOG_MODULE_2_SIN_COS:
					return "Analog";
			}
		}

		private ResourceKey GetImageResourceKey(ModuleType_e type, bool big)
		{
			var bigOrSmall = big ? "big" : "small";
			// This builds a key such as MSBusDevice_Digital_big; if the icon set lacks it, the
			// matching Unknown icon is used.
			var result = IconSet.FindKeyById("MSBusDevice_" + ImageNamePrefixFromType(type) + "_" + bigOrSmall);
			if (result == null)
			{
				result = big ? IconSet.MSBusDevice_Unknown_big : IconSet.MSBusDevice_Unknown_small;
			}
			return result;
		}

		protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
		{
			// A negative module type makes initialization report failure; otherwise nothing
			// further is done here.
			if (Type < 0)
			{
				return false;
			}
			return true;
		}

		#endregion Construction

		#region Methods

		#region IToolingControl

		public override IToolControl OpenToolWindow(FrameworkElement sender)
		{
			var mainWindow = MPSingletons.MainWindow;

			// The same negative-type condition shows an error box and opens no window.
			if (Type < 0)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Error, sender, Localizable.StrUnableToOpenStatusWindow, Localizable.StrMS_BusNotInitializedProperly);
				return null;
			}

			// The tool window is looked up by a reference name derived from the combined address.
			string refName = MSBusDeviceControl.Factory.CreateRefName(GetDeviceAddress().CombinedAddress);
			return mainWindow.OpenToolWindow(refName);
		}

		#endregion

		#endregion
	}
}
