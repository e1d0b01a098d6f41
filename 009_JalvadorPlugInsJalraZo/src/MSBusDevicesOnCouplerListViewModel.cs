/*
 * List view model of the MS-Bus devices that are children of a coupler's device. It stays current
 * by watching that device's Children property. The constructor subscribes and fills Devices and
 * Title. DisposeCore unsubscribes, clears Devices and drops the extension before the base cleanup.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using MyView = Jalvador.PlugIns.JalraZo.MSBusDevicesListView;

namespace Jalvador.PlugIns.JalraZo
{
	class MSBusDevicesOnCouplerListViewModel : IntelligentDevicesListViewModel<MyView, MSBusDeviceBase>
	{
		private MSBusCouplerDeviceExtension _couplerExtension;

		#region Construction

		public MSBusDevicesOnCouplerListViewModel(MSBusCouplerDeviceExtension couplerExtension) : base(couplerExtension.Device)
		{
			_couplerExtension = couplerExtension ?? throw new ArgumentNullException(nameof(couplerExtension));

			// Removing before adding keeps a single subscription even if the handler was already
			// attached.
			_couplerExtension.Device.PropertyChanged -= OnDevice_PropertyChanged;
			_couplerExtension.Device.PropertyChanged += OnDevice_PropertyChanged;
			// Only children of type MSBusDeviceBase are listed; a null Children leaves Devices
			// null.
			Devices = _couplerExtension.Device.Children?.OfType<MSBusDeviceBase>();
			Title = $"{Localizable.StrOtherDevices} - {couplerExtension.Device.ProductName} #{couplerExtension.Device.Address}";
		}

		#endregion

		#region Event Handlers

		private void OnDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Senders that are not module controls are ignored, and only a Children change
			// refilters the list.
			if (!(sender is IModuleControl moduleControl))
				return;

			if (e.PropertyName == nameof(moduleControl.Children))
			{
				Devices = moduleControl.Children?.OfType<MSBusDeviceBase>();
			}
		}

		#endregion

		#region Methods

		protected override void DisposeCore()
		{
			var device = _couplerExtension.Device;
			if (device != null)
			{
				device.PropertyChanged -= OnDevice_PropertyChanged;
			}

			Devices = null;

			_couplerExtension = null;

			base.DisposeCore();
		}

		#endregion
	}
}
