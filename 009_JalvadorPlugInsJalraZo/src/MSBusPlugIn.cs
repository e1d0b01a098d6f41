/*
 * Registers an MSBus module descriptor and a coupler extension component with the host application
 * when the plug-in initializes, and removes both when it is disposed. Drive definitions come from
 * a DriveData\MSBus folder under the XML data folder. They are grouped by vendor ID and then by
 * product ID, and the group for vendor 734, product 659 is passed to the coupler extension
 * descriptor. The single instance is built by a static field, and its constructor hands the theme
 * and the device-control factory to the base class.
 */
using System.Collections.Generic;
using System.IO;
using Jalvador.DrivesLib.Models;
using Jalvador.EtherCATLib;
using Jalvador.PlugIns.JalraZo.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.JalraZo
{
	internal class MSBusPlugIn : PlugInBase
	{
		#region Singleton pattern

		/// <summary>
		/// Created eagerly, so the field initializers below run when the type is first touched.
		/// </summary>
		private static MSBusPlugIn _instance = new MSBusPlugIn();

		/// <summary>
		/// Singleton instance
		/// </summary>
		public static MSBusPlugIn Instance => _instance;

		#endregion

		#region Static fields

		public const int ID = 56;

		#endregion

		#region Fields

		private MSBusDescriptor _moduleDescriptor = new MSBusDescriptor();
		private MSBusCouplerDeviceExtensionDescriptor _couplerExtensionDescriptor;
		/// <summary>
		/// Both folder paths are built from ParameterRepository.FullXMLDataFolder when the
		/// singleton is created, so that value must already be set by then.
		/// </summary>
		private DriveLoader _driveLoader = new DriveLoader(Path.Combine(ParameterRepository.FullXMLDataFolder, @"DriveData\MSBus"));
		private EtherCATSlaveInformationRepository _esiFileRepository = new EtherCATSlaveInformationRepository(Path.Combine(ParameterRepository.FullXMLDataFolder, @"DriveData\MSBus\ESI"), true);


		#endregion

		#region Constructor

		/// <summary>
		/// Singleton constructor
		/// </summary>
		private MSBusPlugIn () : base (new[] { Themes.Theme.Instance }, new IFactoryBase[] { MSBusDeviceControl.Factory }) {
			//  Nop
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Initializes the plug-in as a whole.
		/// </summary>
		protected override void OnInitialize () {
			base.OnInitialize();

			// drive dictionary organizes the drives - big dictionary is first key, smaller dictionary is second key, collection is collection of MSEC drives
			var drivesByVendor = new Dictionary<uint, Dictionary<uint, List<driveData_t>>>();

			// Containers for a new vendor or product are created before the add, and repeated
			// vendor/product pairs are appended to the same list.
			foreach (var drive in _driveLoader.SupportedDrives) {
				if (!drivesByVendor.ContainsKey(drive.vendorID))
					drivesByVendor[drive.vendorID] = new Dictionary<uint, List<driveData_t>>();
				if (!drivesByVendor[drive.vendorID].ContainsKey(drive.productID))
					drivesByVendor[drive.vendorID][drive.productID] = new List<driveData_t>();

				drivesByVendor[drive.vendorID][drive.productID].Add(drive);
			}


			Dictionary<uint, List<driveData_t>> byProductId = null;
			List<driveData_t> msecDrives = null;

			// The short-circuit passes the list only if vendor 734 exists and its product 659
			// holds at least one drive; otherwise the descriptor gets null. Both branches still
			// receive the loader.
			if (drivesByVendor.TryGetValue(734, out byProductId) &&
				byProductId.TryGetValue(659, out msecDrives) && msecDrives.Count > 0)
				_couplerExtensionDescriptor = new JalraZo.MSBusCouplerDeviceExtensionDescriptor(msecDrives, _driveLoader);
			else
				_couplerExtensionDescriptor = new JalraZo.MSBusCouplerDeviceExtensionDescriptor(null, _driveLoader);

			// OnDispose removes these two registrations in the same order.
			ModuleDescriptorRegistry.Add(_moduleDescriptor);
			((IComponentHost)MPSingletons.App).InstallComponent("App.IntelligentDevice", _couplerExtensionDescriptor, _couplerExtensionDescriptor);
		}

		/// <summary>
		/// Disposes resources created by this instance.
		/// </summary>
		protected override void OnDispose () {
			ModuleDescriptorRegistry.Remove(_moduleDescriptor);
			((IComponentHost)MPSingletons.App).UninstallComponent("App.IntelligentDevice", _couplerExtensionDescriptor);

			// Setting the field to null after disposing means a repeated dispose skips the
			// repository.
			if (_esiFileRepository != null) {
				_esiFileRepository.Dispose();
				_esiFileRepository = null;
			}

			// The base cleanup runs last, after this plug-in's registrations are gone.
			base.OnDispose();
		}
		#endregion
	}
}
