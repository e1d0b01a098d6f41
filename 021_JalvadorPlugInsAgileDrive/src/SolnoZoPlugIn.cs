/*
 * Registers servo-drive support with the host application and builds drive objects for EtherCAT,
 * Modbus and offline-file connections. On initialization the plug-in groups the drive definitions
 * found by its DriveLoader by vendor and product ID and installs one EtherCAT descriptor per pair.
 * For the DX5 product it also registers remote-device factories for each gateway kind. Each
 * creation path picks a drive configuration, builds a Drive through a CreateDriveDelegate with a
 * matching component factory, initializes it at its bus address and wraps it in a
 * RemoteDevicePlugin whose properties come from CreateDXProperties. OnDispose undoes what
 * OnInitialize registered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xaml;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Models.Modbus;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Views.Converters;
using Jalvador.ModbusLib.Models;
using Jalvador.ModbusLib.Models.Client;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.PlugIns.AgileDrive.Models;
using Jalvador.PlugIns.AgileDrive.Models.EtherCAT;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.PlugIns.AgileDrive.Views;
using Jalvador.PlugIns.AgileDrive.Views.Converters;
using static Jalvador.SharedLibrary.CancelableOperation;
using Jalvador.RemoteDeviceLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.SharedLibrary.Themes;
using Component_CableBreakProtection = Jalvador.DrivesLib.Models.Component_CableBreakProtection;
using Component_Scope = Jalvador.DrivesLib.Models.Component_Scope;
using Component_State = Jalvador.DrivesLib.Models.Component_State;
using EtherCATSlaveInformationRepository = Jalvador.EtherCATLib.EtherCATSlaveInformationRepository;
using ServoDriveRemoteDevicePlugInFactory = Jalvador.RemoteDeviceLib.Models.RemoteDevicePluginFactory;
// ReSharper disable ArrangeThisQualifier
// ReSharper disable ConvertIfStatementToNullCoalescingAssignment
// ReSharper disable ArrangeAccessorOwnerBody
// ReSharper disable PossibleNullReferenceException
// ReSharper disable UsePatternMatching
// ReSharper disable MemberHidesStaticFromOuterClass
// ReSharper disable PartialTypeWithSinglePart

namespace Jalvador.PlugIns.AgileDrive
{
	#region Main plug-in class

	/// <summary>
	/// Plug-in entry point: holds the drive loader and ESI repository shared by every creation
	/// path, and remembers each descriptor and factory it registers so that OnDispose can remove
	/// exactly those.
	/// </summary>
	public class SolnoZoPlugIn : PlugInBase
	{
		#region PUBLIC DELEGATE

		/// <summary>
		/// Common signature of the drive creators, so that the EtherCAT, Modbus and file plug-in
		/// builders can share one body and differ only in which Drive subclass they construct.
		/// </summary>
		public delegate Drive CreateDriveDelegate(IDataLink dataLink, driveData_t latestDrive, DriveLoader driveLoader, IDriveControl gatewayControl, ModuleState state, IComponentFactory componentFactory,
		                                          string fwVersion);

		#endregion

		#region Inner Class Declarations

		/// <summary>
		/// Drive variant for the FSD product; its only difference from the base Drive is the reset
		/// behaviour handed to the base constructor.
		/// </summary>
		private class SolnoZo_FSD : Drive
		{
			public SolnoZo_FSD(IDataLink connection, driveData_t driveData, DriveLoader driveLoader, IDriveControl master, ModuleState driveState, IComponentFactory componentFactory, Func<module_t, bool> isModuleSupportedCheck, int ioTimeout,
			                          int pollMonitorsTimeoutMs, string fwVersion, string productName)
				: base(connection, driveData, driveLoader, master, driveState, componentFactory, isModuleSupportedCheck, ioTimeout, pollMonitorsTimeoutMs, fwVersion, productName, CreateDX1ResetTimeuotBehaviour())
			{
			}

			/// <summary>
			/// Supplies a DriveResetBehaviourTimeout built with 2000; the Modbus FSD drive inherits
			/// this, while the Modbus DX5 drive passes null instead.
			/// </summary>
			private static IDriveResetBehaviour CreateDX1ResetTimeuotBehaviour() { return new DriveResetBehaviourTimeout(2000); }
		}

		#region SolnoZoComponentFactory_EtherCAT

		/// <summary>
		/// Binds the shared component factory to the EtherCAT scope transfer, which pulls the
		/// capture from the drive as a file.
		/// </summary>
		private class SolnoZoComponentFactory_EtherCAT : SolnoZoComponentsFactory
		{
			#region ctor, dtor

			public SolnoZoComponentFactory_EtherCAT() : base(SolnoZoPlugIn.TransferScopeData_EtherCAT) { }

			#endregion
		}

		/// <summary>
		/// Same binding for the FSD component set, which also uses the EtherCAT file-based scope
		/// transfer.
		/// </summary>
		private class JalvadorDX1DriveComponentFactory_EtherCAT : JalvadorDX1DriveComponentsFactory
		{
			#region ctor, dtor

			public JalvadorDX1DriveComponentFactory_EtherCAT() : base(SolnoZoPlugIn.TransferScopeData_EtherCAT) { }

			#endregion
		}

		/// <summary>
		/// Drive used for DX5 products reached over Modbus; it replaces firmware download,
		/// bootstrap, reconnect and block reads with Modbus register operations.
		/// </summary>
		class SolnoZo_Modbus_DX5 : Drive
		{
			#region ctor, dtor

			public SolnoZo_Modbus_DX5(IDataLink connection, driveData_t driveData, DriveLoader driveLoader, IDriveControl master, ModuleState driveState, IComponentFactory componentFactory, Func<module_t, bool> isModuleSupportedCheck, int ioTimeout
				, int pollMonitorsTimeoutMs, string fwVersion, string productName)
				: base(connection, driveData, driveLoader, master, driveState, componentFactory, isModuleSupportedCheck, ioTimeout, pollMonitorsTimeoutMs, fwVersion, productName, null)
			{
			}

			#endregion

			/// <summary>
			/// The returned file object opens the firmware image right away and keeps it open until
			/// it is disposed.
			/// </summary>
			public override IDriveFirmwareFile CtlLoadFirmware(bool isDSP, string path, ICommunicationsContext context)
			{
				return new SolnoZoFirmwareFile(path, this, DataLink);
			}

			/// <summary>
			/// Only firmware files created by CtlLoadFirmware are accepted; any other
			/// IDriveFirmwareFile raises ArgumentException before anything is sent to the drive.
			/// </summary>
			public override void CtlSendFirmware(IDriveFirmwareFile file, string fileOnDevice, string password, Action loadCompleted, bool deviceNeedsRestart, ICommunicationsContext context)
			{
				var firmwareFile = file as SolnoZoFirmwareFile;
				if (!(file is SolnoZoFirmwareFile)) { throw new ArgumentException("Invalid firmware file specified."); }
				firmwareFile.TransferToDevice(context);
				// loadCompleted runs only after TransferToDevice returns normally; if the transfer
				// throws, the exception propagates and the callback is not called.
				loadCompleted?.Invoke();
			}

			/// <summary>
			/// No bootstrap mode is entered over Modbus, so a do-nothing IDisposable is returned to
			/// let callers keep their using pattern.
			/// </summary>
			public override IDisposable CtlBootstrap(ICommunicationsContext context, string displayText) { return new DummyDisposable(); }

			/// <summary>
			/// Reconnects the underlying Modbus client when the transport is one; the module is
			/// then marked connected whatever the transport type.
			/// </summary>
			public override void CtlReconnect(ICommunicationsContext context)
			{
				using (var transportLayer = DataLink.AcquireTransportLayer())
				{
					if (transportLayer is IModbusClient modbusClient) { modbusClient.Reconnect(context); }
				}
				_state.UpdateIsConnected(true);
			}

			/// <summary>
			/// Returns a stream that reads a sample block through Modbus registers at the given
			/// address; the transport layer is disposed here only on the unsupported path, just
			/// before throwing.
			/// </summary>
			public override Stream CtlBeginReadMemoryBlock(uint address, uint size, uint max_size, ICommunicationsContext context)
			{
				var transportLayer = DataLink.AcquireTransportLayer();
				if (transportLayer is IModbusClient modbusClient) {
					return new ModbusBufferRead(modbusClient, address, size, DX5_SAMPLE_START_OFFSET_ADDR, DX5_SAMPLE_DATANUM_ADDR, DX5_NUM_SAMPLES, context, null, true, reg => { return true;}, true);
				}

				transportLayer?.Dispose();
				throw new NotSupportedException("Protocol does not support transfer of block data.");
			}
			
			#region Dummy Disposable

			/// <summary>
			/// Empty disposable returned by CtlBootstrap.
			/// </summary>
			private class DummyDisposable : IDisposable
			{
				public void Dispose() { }
			}

			#endregion
		}

		/// <summary>
		/// Modbus variant of the FSD drive; it repeats the DX5 Modbus overrides but keeps the timed
		/// reset behaviour from SolnoZo_FSD.
		/// </summary>
		class SolnoZo_Modbus_FSD : SolnoZo_FSD
		{
			#region ctor, dtor

			public SolnoZo_Modbus_FSD(IDataLink connection, driveData_t driveData, DriveLoader driveLoader, IDriveControl master, ModuleState driveState, IComponentFactory componentFactory, Func<module_t, bool> isModuleSupportedCheck, int ioTimeout, int pollMonitorsTimeoutMs, string fwVersion, string productName)
				: base(connection, driveData, driveLoader, master, driveState, componentFactory, isModuleSupportedCheck, ioTimeout, pollMonitorsTimeoutMs, fwVersion, productName)
			{
			}

			#endregion

			/// <summary>
			/// The returned file object opens the firmware image right away and keeps it open until
			/// it is disposed.
			/// </summary>
			public override IDriveFirmwareFile CtlLoadFirmware(bool isDSP, string path, ICommunicationsContext context)
			{
				return new SolnoZoFirmwareFile(path, this, DataLink);
			}

			/// <summary>
			/// Only SolnoZoFirmwareFile instances are accepted; loadCompleted runs only after a
			/// transfer that did not throw.
			/// </summary>
			public override void CtlSendFirmware(IDriveFirmwareFile file, string fileOnDevice, string password, Action loadCompleted, bool deviceNeedsRestart, ICommunicationsContext context)
			{
				var firmwareFile = file as SolnoZoFirmwareFile;
				if (!(file is SolnoZoFirmwareFile)) { throw new ArgumentException("Invalid firmware file specified."); }
				firmwareFile.TransferToDevice(context);
				loadCompleted?.Invoke();
			}

			/// <summary>
			/// Bootstrap is a no-op over Modbus; the empty disposable keeps callers' using blocks
			/// valid.
			/// </summary>
			public override IDisposable CtlBootstrap(ICommunicationsContext context, string displayText) { return new DummyDisposable(); }

			/// <summary>
			/// Reconnects only a Modbus transport, then marks the module connected whatever the
			/// transport type.
			/// </summary>
			public override void CtlReconnect(ICommunicationsContext context)
			{
				using (var transportLayer = DataLink.AcquireTransportLayer())
				{
					if (transportLayer is IModbusClient modbusClient) { modbusClient.Reconnect(context); }
				}
				_state.UpdateIsConnected(true);
			}

			/// <summary>
			/// Builds a register-based block reader with the same sample layout constants as the
			/// DX5 Modbus drive; non-Modbus transports are disposed and rejected.
			/// </summary>
			public override Stream CtlBeginReadMemoryBlock(uint address, uint size, uint max_size, ICommunicationsContext context)
			{
				var transportLayer = DataLink.AcquireTransportLayer();
				if (transportLayer is IModbusClient modbusClient) {
					return new ModbusBufferRead(modbusClient, address, size, DX5_SAMPLE_START_OFFSET_ADDR, DX5_SAMPLE_DATANUM_ADDR, DX5_NUM_SAMPLES, context, null, true, reg => { return true;}, true);
				}

				transportLayer?.Dispose();
				throw new NotSupportedException("Protocol does not support transfer of block data.");
			}
			
			#region Dummy Disposable

			/// <summary>
			/// Empty disposable returned by CtlBootstrap.
			/// </summary>
			private class DummyDisposable : IDisposable
			{
				public void Dispose() { }
			}

			#endregion
		}

		#region SolnoZoFirmwareFile

		/// <summary>
		/// Firmware image that is streamed to the drive through Modbus registers; it owns the
		/// opened file stream, so it must be disposed after use.
		/// </summary>
		private class SolnoZoFirmwareFile : IDriveFirmwareFile, IDisposable
		{
			#region fields

			private Drive _drive;
			private IDataLink _dataLink;
			private Stream _stream;
			private string _path;
			private int _fileSize;

			#endregion

			#region ctor, dtor

			/// <summary>
			/// Opens the file at once, so a missing or unreadable path fails here and not during
			/// the transfer.
			/// </summary>
			public SolnoZoFirmwareFile(string path, Drive drive, IDataLink dataLink)
			{
				_path = path;
				_drive = drive;
				_dataLink = dataLink;
				_stream = File.OpenRead(_path);
				_stream.Seek(0, SeekOrigin.End);
				// The length is taken from the end position and cast to int, and the stream is
				// then rewound so that TransferToDevice starts at byte zero.
				_fileSize = (int)_stream.Position;
				_stream.Seek(0, SeekOrigin.Begin);
			}

			#endregion

			#region methods

			/// <summary>
			/// Checks the drive state, writes the image in 128-byte chunks to the update buffer
			/// register, sends the finish command, then waits for the drive to reset and closes the
			/// client. A transport that is not a Modbus client skips all of this without an error.
			/// </summary>
			public void TransferToDevice(ICommunicationsContext context)
			{
				Progress.LogMessage(Jalvador.DrivesLib.Properties.Localizable.StrSendingToDrive_);
				using (var transportLayer = _dataLink.AcquireTransportLayer())
				{
					if (transportLayer is IModbusClient modbusClient)
					{
						var registers = new ushort[64];
						var buffers = new byte[128];
						// Refuses the update when bit 0x0200 of the status register is set, which
						// the exception message reports as the servo being on.
						modbusClient.ReadHoldingRegisters(DRV_STATUS_ADDR, 1, registers, context);
						if ((registers[0] & (ushort)0x0200) != 0) { throw new InvalidOperationException("Can not update firmware while servo is ON."); }

						// The lowest bit of the update state register, when set, means that an
						// update is already in progress, so a second one is refused.
						modbusClient.ReadHoldingRegisters(DFU_STATE_REG1_ADDR, 1, registers, context);
						if ((registers[0] & (ushort)0x0001) != 0) { throw new InvalidOperationException("Other update process is being executed."); }
						
						
						// The previous progress visibility is saved so that the finally block can
						// restore it even if a chunk write throws.
						var isVisible = Progress.IsVisible;
						Progress.IsVisible = true;
						Progress.IsIndeterminate = false;
						Progress.Percentage = 0;
						_stream.Seek(0, SeekOrigin.Begin);
						// num counts the bytes still to send and cur keeps the total for the
						// percentage; an empty file skips the loop but still sends the finish
						// command.
						var num = _fileSize;
						var cur = num;

						try
						{
							while (num > 0)
							{
								var bytes = Math.Min(128, num);
								FirmwareUpdate.ReadIntoByteBuffer(buffers, _stream, bytes, context);
								FirmwareUpdate.BytesToModbusRegisters(buffers, 0, bytes, registers, 0);
								// The register count is the byte count halved and rounded up, so a
								// 128-byte chunk writes 64 registers to the DFU buffer address.
								modbusClient.WriteMultipleRegisters(DFU_BUFFER_ADDR, (ushort)((bytes + 1) / 2), registers, context);
								num -= bytes;
								// Percentage done is one minus the remaining fraction: for a
								// 300-byte file the first chunk leaves 172, giving about 42.7, and
								// the 44-byte last chunk gives 100.
								var percentage = (1 - (double)num / cur) * 100;
								Progress.Percentage =  percentage;
							}
						}
						finally
						{
							Progress.IsVisible = isVisible;
						}

						isVisible = Progress.IsVisible;
						Progress.IsVisible = true;
						Progress.IsIndeterminate = true; 
						Progress.LogMessage(Jalvador.DrivesLib.Properties.Localizable.StrStoring_);
						// Writing 1 to the finish command register tells the drive that the image
						// is complete; the indeterminate progress covers the storing phase that
						// follows.
						registers[0] = 0x0001;
						modbusClient.WriteMultipleRegisters(DFU_FINISH_CMD_ADDR, 1, registers, context);

						// Blocks until the drive has reset, and the progress visibility is
						// restored even if waiting fails.
						try { using (_drive.WaitForReset(context)) {} } finally { Progress.IsVisible = isVisible; }
						// The connection is closed after the reset and followed by a one-second
						// pause before control returns to the caller.
						modbusClient.Close(context);
						Thread.Sleep(1000);
					}
				}
			}

			/// <summary>
			/// Releases the file stream and drops the references; calling it twice is harmless
			/// because the stream is nulled.
			/// </summary>
			public void Dispose()
			{
				_stream?.Dispose();
				_stream = null;
				_dataLink = null;
				_path = null;
			}

			#endregion
		}

		#endregion

		#region SolnoZoComponentFactory_Modbus

		/// <summary>
		/// Binds the shared component factory to the Modbus scope transfer, which reads samples
		/// from registers; both the DX5 and FSD Modbus paths use it.
		/// </summary>
		private class SolnoZoComponentFactory_Modbus : SolnoZoComponentsFactory
		{
			#region ctor, dtor

			public SolnoZoComponentFactory_Modbus() : base(TransferScopeData_Modbus) { }

			#endregion
		}

		#endregion

		#endregion

		#endregion

		#region constants

		private const int DX5_PRODUCT_ID = 0x00001001;
		private const int FSD_PRODUCT_ID = 0x1100;
		public const int DX5_COE_FW_VER_ADDRESS = 0x100A;
		private const int DX5_DATA1_ADDR = 0x5180;
		private const ushort DX5_SAMPLE_START_OFFSET_ADDR = 0x5241;
		private const ushort DX5_SAMPLE_DATANUM_ADDR = 21058;
		private const int DX5_NUM_SAMPLES = 120;
		private const int DFU_FINISH_CMD_ADDR = 0x509C;
		private const int DRV_STATUS_ADDR = 0x5F01;
		private const ushort SERVO_ON_MASK = 0x0200;
		private const int DFU_STATE_REG1_ADDR = 0x5051;
		private const int DFU_BUFFER_ADDR = 0x5053;
		public const int DX5_MODBUS_FW_VER_ADDRESS = 0x5050;

		#endregion

		#region fields

		private readonly List<IIntelligentDeviceExtensionDescriptor> _registeredDescriptors = new List<IIntelligentDeviceExtensionDescriptor>();
		private readonly List<ServoDriveRemoteDevicePlugInFactory> _registeredRemoteDeviceFactories = new List<ServoDriveRemoteDevicePlugInFactory>();
		/// <summary>
		/// Drive definitions are loaded from the DriveData\Agile folder under the XML data folder;
		/// every creation path picks its configuration from this one loader.
		/// </summary>
		private DriveLoader _driveLoader = new DriveLoader(Path.Combine(ParameterRepository.FullXMLDataFolder, @"DriveData\Agile"));
		/// <summary>
		/// ESI descriptions come from the ESI subfolder; the repository is disposed in OnDispose.
		/// </summary>
		private EtherCATSlaveInformationRepository _esiFileRepository = new EtherCATSlaveInformationRepository(Path.Combine(ParameterRepository.FullXMLDataFolder, @"DriveData\Agile\ESI"), true);

		#endregion

		#region ctor, dtor

		/// <summary>
		/// Passes the plug-in's theme resource dictionary to the base class so that its views can
		/// use those styles.
		/// </summary>
		public SolnoZoPlugIn() : base(new[] { new ResourceDictionary { Source = new Uri("/SolnoZo.MPPlugIn;component/Themes/Generic.xaml", UriKind.RelativeOrAbsolute) } })
		{
		}

		#endregion

		#region methods

		#region Initialization

		/// <summary>
		/// Runs once when the plug-in starts and installs everything that OnDispose later removes.
		/// </summary>
		protected override void OnInitialize()
		{
			base.OnInitialize();

			// Groups the supported drive definitions by vendor ID, then by product ID, so that
			// each distinct product gets exactly one descriptor, however many firmware versions
			// are defined for it.
			var driveModelDic =
				new Dictionary<uint, Dictionary<uint, List<driveData_t>>>();
			foreach (var driveData in _driveLoader.SupportedDrives)
			{
				if (!driveModelDic.ContainsKey(driveData.vendorID))
				{
					driveModelDic[driveData.vendorID] = new Dictionary<uint, List<driveData_t>>();
				}

				if (!driveModelDic[driveData.vendorID].ContainsKey(driveData.productID))
				{
					driveModelDic[driveData.vendorID][driveData.productID] = new List<driveData_t>();
				}
				driveModelDic[driveData.vendorID][driveData.productID].Add(driveData);
			}

			var productName = "Jalvador DX5";
			var imgRes = IconSet.ServoDrive_16;
			foreach (var vendorId in driveModelDic.Keys)
			{
				foreach (var productId in driveModelDic[vendorId].Keys)
				{
					// The descriptor is named after the first definition in the group.
					productName = driveModelDic[vendorId][productId].First().Name;
					var list = driveModelDic[vendorId][productId];
					var driveVendorID = vendorId;
					var driveProductID = productId;
					var name = productName;
					var drivesLoader = _driveLoader;
					// FSD and DX5 products get their matching EtherCAT component factory and drive
					// creator; any other product ID gets null for both.
					var newDescriptor = new SolnoZoExtension_EtherCATDescriptor(list, driveVendorID, driveProductID, name, drivesLoader,
					                                                                   productId == FSD_PRODUCT_ID
						                                                                   ? CreateEtherCATComponentFactory_FSD()
						                                                                   : productId == DX5_PRODUCT_ID
							                                                                   ? CreateEtherCATComponentFactory_DX5()
							                                                                   : null,
					                                                                   productId == FSD_PRODUCT_ID ? CreateDriveFSD : productId == DX5_PRODUCT_ID ? CreateDriveDX5 : (CreateDriveDelegate)null);
					MPSingletons.App.InstallComponent("App.IntelligentDevice", newDescriptor, newDescriptor);
					_registeredDescriptors.Add(newDescriptor);

					// Remote-device factories are registered only for the DX5 product ID, one each
					// for the PC EtherCAT, offline-file and Modbus gateway kinds, and each is kept
					// for unregistering.
					if (productId == DX5_PRODUCT_ID)
					{
						var newRDPluginFactory =
							new RemoteDevicePluginFactoryImpl<RemoteDevicePlugin>(vendorId, productId, productName, imgRes, RemoteDeviceGatewayManager.FactoryPCEcat,
							                                                      productId == FSD_PRODUCT_ID
								                                                      ? (Func<uint, uint, uint, IRemoteDeviceGateway, IDataLink, IDriveControl, ICommunicationsContext, IRemoteDevice>)CreateRemoteDevicePlugin_EtherCAT_FSD
								                                                      : productId == DX5_PRODUCT_ID
									                                                      ? CreateRemoteDevicePlugin_EtherCAT_DX5
									                                                      : (Func<uint, uint, uint, IRemoteDeviceGateway, IDataLink, IDriveControl, ICommunicationsContext, IRemoteDevice>)null);
						RemoteDevicePluginFactoryRegistry.RegisterFactory(newRDPluginFactory);
						_registeredRemoteDeviceFactories.Add(newRDPluginFactory);

						newRDPluginFactory =
							new RemoteDevicePluginFactoryImpl<RemoteDevicePlugin>(vendorId, productId, productName, imgRes, RemoteDeviceGatewayManager.FactoryOfflineFile,
							                                                      productId == FSD_PRODUCT_ID
								                                                      ? (Func<uint, uint, uint, IRemoteDeviceGateway, IDataLink, IDriveControl, ICommunicationsContext, IRemoteDevice>)CreateRemoteDevicePlugin_File_FSD
								                                                      : productId == DX5_PRODUCT_ID
									                                                      ? CreateRemoteDevicePlugin_File_DX5
									                                                      : (Func<uint, uint, uint, IRemoteDeviceGateway, IDataLink, IDriveControl, ICommunicationsContext, IRemoteDevice>)null);
						RemoteDevicePluginFactoryRegistry.RegisterFactory(newRDPluginFactory);
						_registeredRemoteDeviceFactories.Add(newRDPluginFactory);

						newRDPluginFactory =
							new RemoteDevicePluginFactoryImpl<RemoteDevicePlugin>(vendorId, productId, productName, imgRes, RemoteDeviceGatewayManager.FactoryModbus,
							                                                       productId == FSD_PRODUCT_ID
								                                                       ? (Func<uint, uint, uint, IRemoteDeviceGateway, IDataLink, IDriveControl, ICommunicationsContext, IRemoteDevice>)
								                                                       CreateRemoteDevicePlugin_Modbus_FSD
								                                                       : productId == DX5_PRODUCT_ID
									                                                       ? CreateRemoteDevicePlugin_Modbus_DX5
									                                                       : (Func<uint, uint, uint, IRemoteDeviceGateway, IDataLink, IDriveControl, ICommunicationsContext, IRemoteDevice>)null);
						RemoteDevicePluginFactoryRegistry.RegisterFactory(newRDPluginFactory);
						_registeredRemoteDeviceFactories.Add(newRDPluginFactory);
					}
				}
			}
		}

		/// <summary>
		/// Uninstalls the descriptors and unregisters the factories recorded in OnInitialize, then
		/// disposes the ESI repository once, before the base cleanup.
		/// </summary>
		protected override void OnDispose()
		{
			foreach (var descriptor in _registeredDescriptors) { MPSingletons.App.UninstallComponent("App.IntelligentDevice", descriptor); }

			foreach (var factory in _registeredRemoteDeviceFactories) { RemoteDevicePluginFactoryRegistry.UnregisterFactory(factory); }

			if (null != _esiFileRepository)
			{
				_esiFileRepository.Dispose();
				_esiFileRepository = null;
			}
			base.OnDispose();
		}

		#endregion

		#region Remote Device Plug-in Creator

		#region File

		/// <summary>
		/// Offline-file entry point for DX5, wired to the EtherCAT component factory and the plain
		/// Drive creator.
		/// </summary>
		private RemoteDevicePlugin CreateRemoteDevicePlugin_File_DX5(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
		{
			return CreateRemoteDevicePlugin_File(vendorId, productId, address, gateway, dataLink, gatewayControl, CreateEtherCATComponentFactory_DX5(), CreateDriveDX5, oc);
		}

		/// <summary>
		/// Offline-file entry point for FSD, wired to the FSD component factory and the SolnoZo_FSD
		/// creator.
		/// </summary>
		private RemoteDevicePlugin CreateRemoteDevicePlugin_File_FSD(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
		{
			return CreateRemoteDevicePlugin_File(vendorId, productId, address, gateway, dataLink, gatewayControl, CreateEtherCATComponentFactory_FSD(), CreateDriveFSD, oc);
		}

		/// <summary>
		/// With no device to ask, picks the definition with the highest firmware_version for this
		/// vendor and product; with versions 3 and 5 defined, 5 is chosen and passed as the version
		/// string.
		/// </summary>
		private RemoteDevicePlugin CreateRemoteDevicePlugin_File(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, IComponentFactory componentFactory, CreateDriveDelegate createDrive, ICommunicationsContext oc)
		{
			var latestDrive = default(driveData_t);
			foreach (var driveData in _driveLoader.SupportedDrives.Where(d => d.vendorID == vendorId && d.productID == productId))
			{
				if (latestDrive == null || latestDrive.firmware_version < driveData.firmware_version) { latestDrive = driveData; }
			}

			// No matching definition means that the configuration files are not there, so the
			// plug-in cannot be built.
			if (latestDrive == null) { throw new ApplicationException("Configuration file is missing!"); }

			var state = new ModuleState();
			var drive = createDrive(dataLink, latestDrive, _driveLoader, gatewayControl, state, componentFactory, latestDrive.firmware_version.ToString());
			// The drive must be initialized at its address before the plug-in wraps it; only the
			// parameters and scope pages are offered for files.
			drive.CtrlInitialize(oc, address);
			return new RemoteDevicePlugin(gateway, drive, state, ViewFactory.Instance, new[] { "Component_Parameters", "SolnoZoComponent_Scope" },
			                              true, gateway.Configuration, address, CreateDXProperties, drive.ProductName);
		}

		/// <summary>
		/// Top-level drives get drive-level properties, with an enumerator of devices that share
		/// their vendor and product; any other module gets motor-level properties.
		/// </summary>
		private static IEnumerable<IIntelligentDeviceProperty> CreateDXProperties(IRemoteDeviceModule plugin, Module module)
		{
			var properties = new List<IIntelligentDeviceProperty>();
			if (module is Drive drive)
			{
				var childrenEnumerator = new GatewayChildrenEnumerator((plugin as IRemoteDevice)?.Gateway, drive.DriveData.vendorID, drive.DriveData.productID);
				CreateDX5DriveEcatProperties(properties, module, module.AsyncHelper, childrenEnumerator.EnumSaveDevices);
			}
			else
				CreateDX5MotorEcatProperties(properties, module, module.AsyncHelper);
			return properties;
		}
		
		#region property generator

		/// <summary>
		/// Adds motor model, encoder entries looked up by fixed ids, servo-on state and the module
		/// name; each entry is added only when its component or info record exists.
		/// </summary>
		public static void CreateDX5MotorEcatProperties(List<IIntelligentDeviceProperty> properties, Module module, AsyncActionHelper dispatcher)
		{
			var infoModule = module.GetComponent<Component_Info>();
			if (infoModule != null)
			{
				var field = infoModule.GetField(RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR);
				if (field != null) { properties.Add(new DeviceProperty(dispatcher, "Motor Model", Localizable.StrMotorModel, "DeviceInfo", field, module.State, null, refreshValue: oc => infoModule.UpdateOnce())); }
			}

			var encoderModule = module.GetComponent<Component_Encoder>();
			if (encoderModule != null)
			{
				//Encoder
				var encoderInfo = encoderModule.GetEncoderInfos().FirstOrDefault(e => e.Id == 29);
				// Each encoder property refreshes by re-reading the encoder information through
				// the module.
				if (encoderInfo != null) { properties.Add(new DeviceProperty(dispatcher, encoderInfo.DisplayName, encoderInfo.DisplayName, "Encoder", encoderInfo, module.State, null, refreshValue: oc => encoderModule.FillEncoderInformation(oc, 0))); }

				var encoderAlarm = encoderModule.GetEncoderInfos().FirstOrDefault(e => e.Id == 30);
				if (encoderAlarm != null)
				{
					// The alarm reset editor passes an empty confirmation, so DisplayConfirmation
					// runs the clear without asking first.
					properties.Add(new DeviceProperty(
						               dispatcher, encoderAlarm.DisplayName, encoderAlarm.DisplayName, "Encoder", encoderAlarm, module.State, null,
						               editor: new DevicePropertyEditor(
							               Jalvador.DrivesLib.Properties.Localizable.StrAbsoluteEncoderAlarmsResetTitle, Jalvador.DrivesLib.Properties.Localizable.StrClearAllEncoderErrors_, null, (w, fe) => DisplayConfirmation(string.Empty, encoderModule.DescriptionSuccessMessage(), () => encoderModule.ClearEncoderErrors(), fe),
							               () =>
							               {
								               // The validation callback returns the reason why
								               // clearing is not possible, or an empty string to
								               // allow it.
								               if (!encoderModule.CanClearEncoderErrors(out var msg)) { return msg; }
								               return string.Empty;
							               }), refreshValue: oc => encoderModule.FillEncoderInformation(oc, 0)));
				}

				var multiTurnInfo = encoderModule.GetEncoderInfos().FirstOrDefault(e => e.Id == 31);
				if (multiTurnInfo != null)
				{
					// The multi-turn reset asks for confirmation with the encoder's description
					// before clearing.
					properties.Add(new DeviceProperty(dispatcher, multiTurnInfo.DisplayName, multiTurnInfo.DisplayName, "Encoder", multiTurnInfo, module.State, null,
					                                  editor: new DevicePropertyEditor(
						                                  Jalvador.DrivesLib.Properties.Localizable.StrAbsoluteEncoderMultiTurnResetTitle, Jalvador.DrivesLib.Properties.Localizable.StrClearEncoderMulti_turnErrors_, null,
						                                  (w, fe) => DisplayConfirmation(encoderModule.DescriptionClearMultiTurn(), Jalvador.DrivesLib.Properties.Localizable.StrOperationCompletedSuccessfully, () => encoderModule.ClearMultiTurnError(), fe),
						                                  () =>
						                                  {
							                                  if (!encoderModule.CanClearMultiTurnError(out var msg)) { return msg; }
							                                  return string.Empty;
						                                  }), refreshValue: oc => encoderModule.FillEncoderInformation(oc, 0)));
				}

				var biSSIInfo = encoderModule.GetEncoderInfos().FirstOrDefault(e => e.Id == 58);
				if (biSSIInfo != null) { properties.Add(new DeviceProperty(dispatcher, biSSIInfo.DisplayName, biSSIInfo.DisplayName, "Encoder", biSSIInfo, module.State, null, refreshValue: oc => encoderModule.FillEncoderInformation(oc, 0))); }
			}
			properties.Add(new DeviceStateProperty("IsSON", module.State.IsSON, module.State));
			properties.Add(new DeviceExtensionProperty("ModularName", "Modular Name", "DeviceInfo", module.ModuleID, false, false));
		}

		/// <summary>
		/// Asks a yes/no question when a confirmation text is given and returns without acting on
		/// any answer but Yes; it then runs the action and shows the string the action returns.
		/// </summary>
		private static void DisplayConfirmation(string confirmation, string successMessage, Func<string> function, FrameworkElement element)
		{
			if (!string.IsNullOrEmpty(confirmation))
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(element), confirmation, Jalvador.DrivesLib.Properties.Localizable.StrAreYouSureYouWantToContinue, Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.Yes) !=
				    Pelrorix.Windows.Controls.TaskDialogResult.Yes) { return; }
			}

			//request
			var result = function();
			//result handling.
			MPMessageBox.Show(MPMessageBox.Outlook.Information, Window.GetWindow(element), result, successMessage);
		}

		/// <summary>
		/// Adds the serial number, firmware, model and PSU version entries, the per-motor and PSU
		/// status entries and the advanced-mode entry for a drive module.
		/// </summary>
		public static void CreateDX5DriveEcatProperties(List<IIntelligentDeviceProperty> properties, Module module, AsyncActionHelper dispatcher, Func<IEnumerable<Drive>> enumSameDevices)
		{
			properties.Add(new DeviceExtensionProperty("SerialNo", "Serial No.", "DeviceInfo", null, false, true));

			var infoModule = module.GetComponent<Component_Info>();
			var advancedModule = module.GetComponent<Component_Advanced>();
			// Firmware and model entries need both the info and advanced components, because the
			// firmware editor starts an upgrade from the advanced component.
			if (infoModule != null && advancedModule != null)
			{
				IInfoField info = null;

				info = infoModule.GetField(RalvaToInfoConstants.DSP_VER);
				if (info != null)
				{
					properties.Add(new DeviceProperty(dispatcher, "SoftwareVersion", Jalvador.PlugIns.AgileDrive.Properties.Localizable.StrFirmwareVersion, "DeviceInfo", info, module.Drive.State, null,
					                                  editor: new DevicePropertyEditor(
						                                  Jalvador.PlugIns.AgileDrive.Properties.Localizable.StrLoadFirmware_, Jalvador.DrivesLib.Properties.Localizable.StrUpdateDeviceFirmware_, null,
						                                  (w, fe) =>
						                                  {
							                                  // The upgrade wizard gets the same-device enumerator
							                                  // so that it can offer the other devices of this
							                                  // product.
							                                  Jalvador.DrivesLib.Views.FirmwareUpgrade.Wizard.Run(fe, advancedModule.CreateFirmwareUpgrade_DSP(enumSameDevices), w);
						                                  }), refreshValue: oc => infoModule.UpdateOnce()));
				}
				info = infoModule.GetField(RalvaToInfoConstants.DRIVE_MODEL_FIRST_CHAR);
				if (info != null)
				{
					properties.Add(new DeviceProperty(dispatcher, "Servo Model", Jalvador.DrivesLib.Properties.Localizable.StrServoModel, "DeviceInfo", info, module.State, null, refreshValue: oc => infoModule.UpdateOnce()));
				}
				
				var parameterModule = module.GetComponent<Component_Parameters>();
				if (null != parameterModule)
				{
					// The PSU firmware version is read from the parameter whose index matches the
					// DX5 PSU version entry and shown through a dedicated converter.
					var psuVerParam = parameterModule.Parameters.FirstOrDefault(p => (long)p.Index == DX5Parameters.Instance.PSU_FW_VER);
					if(psuVerParam != null)
					{
						properties.Add(new DeviceProperty(dispatcher, "PSU FW VER", "PSU Firmware Version", "DeviceInfo",
						                                  new InfoField(module, psuVerParam, 0), module.State, PSUFirmwareVersionConverter.Instance, null, false,
						                                  oc =>
						                                  {
							                                  // The refresh reads the value only while the
							                                  // communication medium is available, but it reports
							                                  // success either way.
							                                  if (module != null && module.DataLink != null &&  module.DataLink.IsMediumAvailable) { module.DataLink.ReadObjectValue(psuVerParam, oc); }
							                                  return true;
						                                  },
						                                  false));
					}
				}
				
			}

			//drive state properties
			Component_State stateModule = null;

			// The drive's first and second child modules are shown as motor A and motor B; a
			// missing child or state component just leaves its entry out.
			var motorA = module.Modules != null ? module.Modules.ElementAtOrDefault(0) : null;
			if (motorA != null)
			{
				stateModule = motorA.GetComponent<Component_State>();
				if (stateModule != null)
				{
					// With CheckExactValue the whole state value must equal a key, so 5 shows RUN
					// and a value with no key gets no name.
					var converter = new MaskToStringConverter();
					converter.MaskToStringMap[1] = "NRDY";
					converter.MaskToStringMap[2] = "COP";
					converter.MaskToStringMap[3] = "PHP";
					converter.MaskToStringMap[4] = "RDY";
					converter.MaskToStringMap[5] = "RUN";
					converter.MaskToStringMap[6] = "FLT";
					converter.MaskToStringMap[7] = "FLTR";
					converter.CheckExactValue = true;
					properties.Add(new DriveStatusProperty(dispatcher, "StatusA", "Motor A", "DeviceState", stateModule.DriveState, motorA.State, converter));
				}
			}
			var motorB = module.Modules != null ? module.Modules.ElementAtOrDefault(1) : null;
			if (motorB != null)
			{
				stateModule = motorB.GetComponent<Component_State>();
				if (stateModule != null)
				{
					var converter = new MaskToStringConverter();
					converter.MaskToStringMap[1] = "NRDY";
					converter.MaskToStringMap[2] = "COP";
					converter.MaskToStringMap[3] = "PHP";
					converter.MaskToStringMap[4] = "RDY";
					converter.MaskToStringMap[5] = "RUN";
					converter.MaskToStringMap[6] = "FLT";
					converter.MaskToStringMap[7] = "FLTR";
					converter.CheckExactValue = true;
					properties.Add(new DriveStatusProperty(dispatcher, "StatusB", "Motor B", "DeviceState", stateModule.DriveState, motorB.State, converter));
				}
			}

			//PSU Status
			stateModule = module.GetComponent<Component_State>();
			if (stateModule != null && stateModule.DriveState != null)
			{
				var converter = new MaskToStringConverter();
				// Maps each of the 15 low bits to a localized status text: i = 0 gives flag 1 and
				// key StrPSUStatus_1_, and i = 14 gives flag 16384 and key StrPSUStatus_15_.
				for (var i = 0; i < 15; i++)
				{
					var key = $"StrPSUStatus_{i + 1}_";
					var flag = 1 << i;
					converter.MaskToStringMap[flag] = Jalvador.PlugIns.AgileDrive.Properties.Localizable.ResourceManager.GetString(key);
				}
				converter.MaskToStringMap[0] = "OK";
				// A value of 0 shows OK, and CheckMultipleValues lets a value with several bits
				// set show each matching text.
				converter.CheckMultipleValues = true;
				properties.Add(new DeviceProperty(dispatcher, "PSU Status", "PSU Status", "DeviceState", stateModule.DriveState, module.State, converter, null, false));
			}
			// stateModule now holds the drive's own state component, so the advanced-mode entry
			// belongs to the drive and not to a motor.
			if (stateModule != null) { properties.Add(new AdvancedModeProperty(dispatcher, stateModule, advancedModule, module)); }
		}

		#endregion
		#endregion
		#region Factory

		/// <summary>
		/// Component factory for DX5 over EtherCAT or offline files.
		/// </summary>
		public static IComponentFactory CreateEtherCATComponentFactory_DX5() { return new SolnoZoComponentFactory_EtherCAT(); }

		/// <summary>
		/// Component factory for FSD over EtherCAT or offline files.
		/// </summary>
		public static IComponentFactory CreateEtherCATComponentFactory_FSD() { return new JalvadorDX1DriveComponentFactory_EtherCAT(); }

		/// <summary>
		/// Copies the drive's scope capture file into a temporary file and loads it into the scope,
		/// while holding the module lock so that no other user can interfere.
		/// </summary>
		private static void TransferScopeData_EtherCAT(SolnoZoComponent_Scope scope, IScopeFeedback feedback, ICommunicationsContext oc)
		{
			var file = "ASCOPE_data0";
			var tempFile = Path.GetTempFileName();
			try
			{
				var owner = scope.Module.LockedBy;
				// When another component holds the lock, the feedback tells the user which one is
				// being waited for.
				if (owner != null && owner != scope) { feedback.Description = string.Format(Localizable.StrWaitingFor_0_ToComplete_, owner.DisplayName); }

				// Polls for the lock every 100 ms and checks for cancellation each time, so a
				// cancel ends the wait with an exception.
				while (!scope.Module.TryLock(scope))
				{
					Thread.Sleep(100);
					oc.CheckForCancelAndThrow();
				}

				// The capture is fetched and loaded while break protection with a timeout is
				// active.
				using (new Component_CableBreakProtection.BreakProtectionTimeout(scope.Module, oc))
				{
					scope.Module.Drive.CtlTransferFile(file, tempFile, oc);
					scope.OfflineCapture(tempFile);
				}
			}
			finally
			{
				// The temporary file is always deleted, and the lock is released only if this
				// scope owns it, so an early cancel never frees another component's lock.
				if (File.Exists(tempFile)) { File.Delete(tempFile); }
				if (scope.Module.LockedBy == scope) { scope.Module.Unlock(scope); }
			}
		}

		/// <summary>
		/// EtherCAT entry point for DX5, wired to the DX5 component factory and the plain Drive
		/// creator.
		/// </summary>
		private RemoteDevicePlugin CreateRemoteDevicePlugin_EtherCAT_DX5(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
		{
			return CreateRemoteDevicePlugin_EtherCAT(vendorId, productId, address, gateway, dataLink, gatewayControl, CreateEtherCATComponentFactory_DX5(), CreateDriveDX5, oc);
		}

		/// <summary>
		/// EtherCAT entry point for FSD, wired to the FSD component factory and the SolnoZo_FSD
		/// creator.
		/// </summary>
		private RemoteDevicePlugin CreateRemoteDevicePlugin_EtherCAT_FSD(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
		{
			return CreateRemoteDevicePlugin_EtherCAT(vendorId, productId, address, gateway, dataLink, gatewayControl, CreateEtherCATComponentFactory_FSD(), CreateDriveFSD, oc);
		}

		/// <summary>
		/// DX5 over EtherCAT uses the base Drive with an I/O timeout of 500 and no reset behaviour.
		/// </summary>
		private static Drive CreateDriveDX5(IDataLink dataLink, driveData_t latestDrive, DriveLoader driveLoader, IDriveControl gatewayControl, ModuleState state, IComponentFactory componentFactory, string fwVersion)
		{
			return new Drive(dataLink, latestDrive, driveLoader, gatewayControl, state, componentFactory, null, 500, DriveSettings.Default.PollMonitorTimeoutMS, fwVersion, latestDrive.Name, null);
		}

		/// <summary>
		/// FSD over EtherCAT uses SolnoZo_FSD to get its timed reset behaviour.
		/// </summary>
		private static Drive CreateDriveFSD(IDataLink dataLink, driveData_t latestDrive, DriveLoader driveLoader, IDriveControl gatewayControl, ModuleState state, IComponentFactory componentFactory, string fwVersion)
		{
			return new SolnoZo_FSD(dataLink, latestDrive, driveLoader, gatewayControl, state, componentFactory, null, 500, DriveSettings.Default.PollMonitorTimeoutMS, fwVersion, latestDrive.Name);
		}

		/// <summary>
		/// Asks DriveLoader for the configuration, giving it a string parameter at the CoE firmware
		/// version address; the version read back is used both for the drive and in the display
		/// name.
		/// </summary>
		private RemoteDevicePlugin CreateRemoteDevicePlugin_EtherCAT(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, IComponentFactory componentFactory, CreateDriveDelegate createDrive, ICommunicationsContext oc)
		{
			var version = string.Empty;
			var latestDrive = DriveLoader.LoadConfigFile(_driveLoader, vendorId, productId, null, dataLink, new[] { new deviceParameter_t { canOpenAddressInfo = new addressInfo_t { index = DX5_COE_FW_VER_ADDRESS }, dataType = paramDataType_t.TYPE_STRING } }, null, oc, out version);
			
				
			var state = new ModuleState();
			var drive = createDrive(dataLink, latestDrive, _driveLoader, gatewayControl, state, componentFactory, version);
			drive.CtrlInitialize(oc, address);
			// The display name joins product, version and node address, for example "DX5, ver.1.2
			// (node 3)".
			return new RemoteDevicePlugin(gateway, drive, state, ViewFactory.Instance, DeviceExtension_EtherCAT.ConfigPagesFromString(DriveSettings.Default.ConfigPageOrderStr),
			                              true, gateway.Configuration, address, CreateDXProperties, $"{drive.ProductName}, ver.{version} (node {address})");
		}

		/// <summary>
		/// Component factory for DX5 over Modbus.
		/// </summary>
		public static IComponentFactory CreateModbusComponentFactory_DX5() { return new SolnoZoComponentFactory_Modbus(); }

		/// <summary>
		/// Component factory for FSD over Modbus.
		/// </summary>
		public static IComponentFactory CreateModbusComponentFactory_FSD() { return new SolnoZoComponentFactory_Modbus(); }

		/// <summary>
		/// Reads scope samples from drive registers into a temporary file laid out as a header
		/// followed by raw sample bytes, then loads that file into the scope under the module lock.
		/// </summary>
		private static void TransferScopeData_Modbus(SolnoZoComponent_Scope scope, IScopeFeedback feedback, ICommunicationsContext oc)
		{
			var tempFile = Path.GetTempFileName();
			try
			{
				var owner = scope.Module.LockedBy;
				if (owner != null && owner != scope) { feedback.Description = string.Format(Localizable.StrWaitingFor_0_ToComplete_, owner.DisplayName); }

				while (!scope.Module.TryLock(scope))
				{
					Thread.Sleep(100);
					oc.CheckForCancelAndThrow();
				}

				using (new Component_CableBreakProtection.BreakProtectionTimeout(scope.Module, oc))
				{
					using (var stream = File.OpenWrite(tempFile))
					{
						using (var writer = new BinaryWriter(stream))
						{
							var headerRegisters = new ushort[8];
							Component_Scope.DoSaveHeader(scope.Configuration, writer, 8, 125, 4, headerRegisters);

							// Sample bytes are 8000 rounded down to a multiple of the configured
							// channel count, times 4: three channels give 2666 * 3 * 4 = 31992
							// bytes; with no configured channel the division throws
							// DivideByZeroException.
							var num = scope.Configuration.Channels.Count(ch => ch.IsConfigured);
							var all = 8000 / num * num * 4;
							using (var memoryStream = scope.Module.Drive.CtlBeginReadMemoryBlock(DX5_DATA1_ADDR, (uint)all, 20, oc))
							{
								const int bufferSize = 1024;
								var buffer = new byte[bufferSize];
								var size = all;
								while (size > 0)
								{
									var len1 = Math.Min(bufferSize, size);
									// Read may return fewer bytes than requested, so the inner
									// loop repeats until the whole chunk is filled; 31992 bytes
									// take 31 full 1024-byte chunks and one of 248.
									for (var count = 0; count < len1;)
									{
										count += memoryStream.Read(buffer, count, len1 - count);
										oc.CheckForCancelAndThrow();
									}
									writer.BaseStream.Write(buffer, 0, len1);
									size -= len1;
									oc.CheckForCancelAndThrow();
								}
							}
						}
					}
					// OfflineCapture runs after the writer and stream are closed, so the file it
					// reads is complete.
					scope.OfflineCapture(tempFile);
				}
			}
			finally
			{
				// The temporary file is always deleted, and the lock is released only if this
				// scope still owns it.
				if (File.Exists(tempFile)) { File.Delete(tempFile); }
				if (scope.Module.LockedBy == scope) { scope.Module.Unlock(scope); }
			}
		}

		/// <summary>
		/// Modbus entry point for DX5, wired to the Modbus component factory and the DX5 Modbus
		/// drive.
		/// </summary>
		private RemoteDevicePlugin CreateRemoteDevicePlugin_Modbus_DX5(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
		{
			return CreateRemoteDevicePlugin_Modbus(vendorId, productId, address, gateway, dataLink, gatewayControl, CreateModbusComponentFactory_DX5(), CreateDriveModbusDX5, oc);
		}

		/// <summary>
		/// Modbus entry point for FSD, wired to the Modbus component factory and the FSD Modbus
		/// drive.
		/// </summary>
		private RemoteDevicePlugin CreateRemoteDevicePlugin_Modbus_FSD(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, ICommunicationsContext oc)
		{
			return CreateRemoteDevicePlugin_Modbus(vendorId, productId, address, gateway, dataLink, gatewayControl, CreateModbusComponentFactory_FSD(), CreateDriveModbusFSD, oc);
		}

		/// <summary>
		/// Reads the firmware version as a DWORD at the Modbus version address, converted by
		/// ModbusFwVerConverter; when none comes back, the chosen configuration's firmware_version
		/// is used instead.
		/// </summary>
		private RemoteDevicePlugin CreateRemoteDevicePlugin_Modbus(uint vendorId, uint productId, uint address, IRemoteDeviceGateway gateway, IDataLink dataLink, IDriveControl gatewayControl, IComponentFactory componentFactory, CreateDriveDelegate createDrive, ICommunicationsContext oc)
		{
			var version = string.Empty;
			var latestDrive = DriveLoader.LoadConfigFile(_driveLoader, vendorId, productId, null, dataLink, new[] { new deviceParameter_t { modbusAddressInfo = new addressInfo_t { index = DX5_MODBUS_FW_VER_ADDRESS }, dataType = paramDataType_t.TYPE_DWORD } }, ModbusFwVerConverter.Instance, oc, out version);
			
			var state = new ModuleState();
			var drive = createDrive(dataLink, latestDrive, _driveLoader, gatewayControl, state, componentFactory, string.IsNullOrEmpty(version) ? latestDrive.firmware_version.ToString() : version);
			drive.CtrlInitialize(oc, address);
			return new RemoteDevicePlugin(gateway, drive, state, ViewFactory.Instance, DeviceExtension_EtherCAT.ConfigPagesFromString(DriveSettings.Default.ConfigPageOrderStr),
			                              true, gateway.Configuration, address, CreateDXProperties, drive.ProductName);
		}

		/// <summary>
		/// Modbus drives double the configured poll-monitor timeout and fall back to the
		/// configuration's firmware version when fwVersion is empty.
		/// </summary>
		private static Drive CreateDriveModbusDX5(IDataLink dataLink, driveData_t latestDrive, DriveLoader driveLoader, IDriveControl gatewayControl, ModuleState state, IComponentFactory componentFactory, string fwVersion)
		{
			return new SolnoZo_Modbus_DX5(dataLink, latestDrive, driveLoader, gatewayControl, state, componentFactory, null, 500, DriveSettings.Default.PollMonitorTimeoutMS * 2, string.IsNullOrEmpty(fwVersion) ? latestDrive.firmware_version.ToString() : fwVersion, latestDrive.Name);
		}

		/// <summary>
		/// Same settings as the DX5 Modbus drive, but it builds the FSD Modbus class with its timed
		/// reset behaviour.
		/// </summary>
		private static Drive CreateDriveModbusFSD(IDataLink dataLink, driveData_t latestDrive, DriveLoader driveLoader, IDriveControl gatewayControl, ModuleState state, IComponentFactory componentFactory, string fwVersion)
		{
			return new SolnoZo_Modbus_FSD(dataLink, latestDrive, driveLoader, gatewayControl, state, componentFactory, null, 500, DriveSettings.Default.PollMonitorTimeoutMS * 2, string.IsNullOrEmpty(fwVersion) ? latestDrive.firmware_version.ToString() : fwVersion, latestDrive.Name);
		}

		#endregion

		#endregion
		#endregion
	}

	#endregion
}
